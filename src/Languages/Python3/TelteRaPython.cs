/*
 * Registers CPython 3, run through Python.NET, as a language for the code platform, following the
 * same setup as the IronPython 2 runtime. InitRuntime applies configs and culture, then installs
 * two embedded site packages, with one file in the first package replaced. OnRuntimeReady sets the
 * search paths and runs an embedded prep script as a TelteRaPythonCode with the keep-scope option
 * set.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.PythonNet;

namespace RhinoCodePlatform.Rhino3D.Languages.Python3;

[SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification = "Use only on windows.")]
[SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "Required by Rhino Render's APIs")]
internal sealed class TelteRaPython : CPython<TelteRaPythonCode>
{
  #region runtime
  #region CreateCode

  public TelteRaPython() : base("Python", "teltera.pythonnet.python")
  {
    RuntimeSupport.PreparePythonHost();
  }
  public override TelteRaPythonCode CreateCode()
  {
    return new TelteRaPythonCode(this);
  }

  protected override string CreateRuntimeId(int major, int minor, int patch)
  {
    // Uses the same id scheme as the IronPython runtime: major 3 and minor N give "py3N-rh" plus
    // Rhino's major version, and patch is unused.
    return string.Format("py{0}{1}-rh{2}", major, minor, Rhino.RhinoApp.Version.Major);
  }
  #endregion

  protected override void InitRuntime(PythonLanguageConfigs configs)
  {
    var assembly = typeof(TelteRaPython).Assembly;

    RuntimeSupport.ApplyPythonConfigs(Id, configs);
    RuntimeSupport.ApplyCulture(this);

    var path = Runtime.AddPackage(new RuntimePackage("site-rhinopython", assembly, "site-rhinopython.zip"));
    ApplyRhinoPythonFixes(path);

    Runtime.AddPackage(new RuntimePackage("site-rhinoghpython", assembly, "site-rhinoghpython.zip"));
  }

  protected override void OnRuntimeReady()
  {
    base.OnRuntimeReady();

    RuntimeSupport.ApplySearchPaths(this);

    _prepCode = CreateCode(ResourceSupport.GetEmbeddedSource("mcneelpy3_prep.py"));
    // With this false, TelteRaPythonCode's BeginRun and BeginRunGroup skip
    // TelteRaPythonHost.ResetEscape during the prep run.
    _prepCode.ResetEscapeOnBegin = false;
    _prepCode.Run(new RunContext() { Options = { [RuntimeSupport.PYTHON_KEEP_SCOPE_FLAG] = true } });
  }

  /// <summary>
  /// Only scriptcontext.py is replaced here; the IronPython 2 runtime also replaces rhinocompat.py.
  /// </summary>
  static readonly string[] s_overrides =
  [
    "scriptcontext.py"
  ];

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

  TelteRaPythonCode _prepCode;
  #endregion
}
