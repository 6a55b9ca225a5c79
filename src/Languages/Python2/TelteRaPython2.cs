/*
 * Registers IronPython 2 as a language for the code platform and prepares its runtime. InitRuntime
 * applies the shared Python configs and culture, installs two embedded site packages, and
 * overwrites selected files in the first package with embedded replacements. OnRuntimeReady sets
 * the search paths and runs an embedded prep script with the keep-scope option set. The code
 * objects it creates are TelteRaPython2Code instances bound to this language.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;

namespace RhinoCodePlatform.Rhino3D.Languages.Python2;

[SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification = "Use only on windows.")]
[SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "Required by Rhino Render's APIs")]
internal sealed class TelteRaPython2 : IronPython<TelteRaPython2Code>
{
  #region runtime
  #region CreateCode

  public TelteRaPython2() : base("IronPython", "teltera.ironpython.python")
  {
    RuntimeSupport.PreparePythonHost();
  }

  public override TelteRaPython2Code CreateCode()
  {
    return new TelteRaPython2Code(this);
  }

  /// <summary>
  /// Builds the runtime id from the Python version and Rhino's major version. Major 2 and minor 7
  /// give "py27-rh" followed by the running Rhino's major number; patch is ignored.
  /// </summary>
  protected override string CreateRuntimeId(int major, int minor, int patch)
  {
    return string.Format("py{0}{1}-rh{2}", major, minor, Rhino.RhinoApp.Version.Major);
  }
  #endregion

  protected override void InitRuntime(PythonLanguageConfigs configs)
  {
    var assembly = typeof(TelteRaPython2).Assembly;

    RuntimeSupport.ApplyPythonConfigs(Id, configs);
    RuntimeSupport.ApplyCulture(this);

    var path = Runtime
      .AddPackage(new RuntimePackage("site-rhinopython", assembly, "site-rhinopython.zip"));
    // Patching uses the path returned by AddPackage and runs right after this package is added,
    // before the second package.
    ApplyRhinoPythonFixes(path);

    Runtime
      .AddPackage(new RuntimePackage("site-rhinoghpython", assembly, "site-rhinoghpython.zip"));
  }

  protected override void OnRuntimeReady()
  {
    base.OnRuntimeReady();

    RuntimeSupport.ApplySearchPaths(this);

    _prepCode = CreateCode(ResourceSupport.GetEmbeddedSource("mcneelpy2_prep.py"));
    _prepCode.ResetEscapeOnBegin = false;
    _prepCode.Run(new RunContext {  Options = { [RuntimeSupport.PYTHON_KEEP_SCOPE_FLAG] = true } });
  }

  static readonly string[] s_overrides =
  [
    "rhinocompat.py",
    "scriptcontext.py"
  ];

  /// <summary>
  /// Only files already present in the package are replaced; missing ones are skipped rather than
  /// created. A failure reading the resource or writing a file is logged, and the loop moves on to
  /// the next name.
  /// </summary>
  static void ApplyRhinoPythonFixes(string path)
  {
    foreach (var o in s_overrides)
    {
      var f = Path.Combine(path, o);
      if (File.Exists(f))
        try
        {
          File.WriteAllText(f, ResourceSupport.GetEmbeddedSource(o));
        }
        catch (System.Exception ex)
        {
          RhinoCode.Logger.Error($"Error patching {o} | {ex}");
        }
    }
  }

  TelteRaPython2Code _prepCode;
  #endregion
}
