/*
 * Collects helpers shared by the Python language classes: run-option key constants, culture
 * selection, completion configuration, compile references, an escape reset on the UI thread, and
 * assembly of search paths. All members are static and hold no state. Each call reads the current
 * editor configuration or Rhino directories afresh.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;

using RhinoCodeEditor;

namespace RhinoCodePlatform.Rhino3D.Languages;

using static Rhino.Runtime.Code.RhinoCode;

/// <summary>
/// Provides support for common concerns across Rhino's languages.
/// </summary>
internal static class RuntimeSupport
{
  /// <summary>
  /// Run option key; both Python runtimes set it to true when running their prep scripts.
  /// </summary>
  public const string PYTHON_KEEP_SCOPE_FLAG = "python.keepScope";


  public const string GRASSHOPPER_RUN_AS_COMMAND_FLAG = "grasshopper.runner.asCommand";

  public const string GRASSHOPPER_RUN_EXPIRE_ALL = "grasshopper.runner.expireAll";

  public const string GRASSHOPPER_RUN_SKIP_ERRORS = "grasshopper.runner.skipErrors";

  public const string GRASSHOPPER_RUN_WARNINGS_ARE_ERRORS = "grasshopper.runner.warningsAreErrors";

  public const string GRASSHOPPER_RUN_EXTRACT_DOC = "grasshopper.runner.extractDoc";


  #region Culture
  public static void ApplyCulture(ILanguage language)
  {
    // The editor setting chooses between Rhino's current culture and the platform's default
    // culture for the runtime.
    var useHostCulture = CodeEditor.Configs.GetUseHostCultureOrDefault();

    language.Runtime.CurrentCulture = useHostCulture ? Rhino3DPlatform.GetCurrentCulture() : Rhino3DPlatform.GetDefaultCulture();
  }
  #endregion

  #region python

  /// <summary>
  /// Applies pre-set configurations for Metadata and Completion features.
  /// </summary>
  public static void ApplyPythonConfigs(LanguageSpec spec, PythonLanguageConfigs configs)
  {
    // The Registrar's presets are applied first, then the completion module list is extended. Only
    // a spec matching Python 3 also gets "rhinocode".
    Registrar.ApplyPythonConfigs(spec, configs);

    configs.Server.Completion.Modules.Add("rhinoscriptsyntax");
    configs.Server.Completion.Modules.Add("scriptcontext");
    configs.Server.Completion.Modules.Add("ghpythonlib");
    configs.Server.Completion.Modules.Add("Rhino");
    configs.Server.Completion.Modules.Add("System");
    configs.Server.Completion.Modules.Add("Eto");

    if (LanguageSpec.Python3.Matches(spec))
      configs.Server.Completion.Modules.Add("rhinocode");
  }
  #endregion

  public static void ApplyRuntimeReferences(IRuntime runtime)
  {
    foreach (var reference in GetCompileReferences())
      runtime.References.Add(reference);
  }
  #region prep

  /// <summary>
  /// With no Eto application instance, the null-conditional skips the call. Otherwise ResetEscape
  /// is queued on the UI thread and the returned task is not awaited, so it may run after the
  /// caller has returned.
  /// </summary>
  public static void PreparePythonHost() => Eto.Forms.Application.Instance?.InvokeAsync(() =>
  {
    TelteRaPythonHost.ResetEscape();
  });
  #endregion

  #region libs

  /// <summary>
  /// A lazy iterator that yields nine references; it is enumerated afresh on each call, as
  /// ApplyRuntimeReferences does.
  /// </summary>
  public static IEnumerable<CompileReference> GetCompileReferences()
  {
    yield return CompileReference.FromAssembly(typeof(Parallel).Assembly);
    yield return CompileReference.FromAssembly(typeof(System.Windows.Forms.CheckBox).Assembly);
    yield return CompileReference.FromAssembly(typeof(System.Drawing.Color).Assembly);
    yield return CompileReference.FromAssembly(typeof(System.Drawing.Bitmap).Assembly);
    yield return CompileReference.FromAssembly(typeof(Eto.Drawing.Color).Assembly);
    yield return CompileReference.FromAssembly(typeof(Eto.Forms.Application).Assembly);
    yield return CompileReference.FromAssembly(typeof(Rhino.RhinoApp).Assembly);
    yield return CompileReference.FromAssembly(typeof(Rhino.UI.RhinoEtoApp).Assembly);
    yield return CompileReference.FromAssembly(typeof(RuntimeSupport).Assembly);
  }
  #endregion

  #region search paths

  public static void ApplySearchPaths(ILanguage language)
  {
    var spec = language.Id;
    var paths = new List<string>();

    // The app-data paths come first, user before system, followed by the editor's configured paths
    // for the language.
    paths.AddRange(GetAppDataSearchPaths(spec));
    paths.AddRange(CodeEditor.Configs.GetSearchPaths(spec).Select(sp=>sp.Path));

    language.Environs.SetSearchPaths(paths);
  }

  /// <summary>
  /// Lazy iterator, so its log lines are written while AddRange enumerates it. A scripts folder
  /// that does not exist is skipped together with its configured subpaths.
  /// </summary>
  static IEnumerable<string> GetAppDataSearchPaths(LanguageSpec spec)
  {
    // Called with true here and false below; each result's scripts subfolder is used only if it
    // exists.
    var userDataDir = Rhino.RhinoApp.GetDataDirectory(true, false);
    var userScriptsDir = Path.Combine(userDataDir, "scripts");
    if (Directory.Exists(userScriptsDir))
    {
      Logger.Info($"Added {spec} search path: {userScriptsDir}");
      yield return userScriptsDir;
      foreach (var item in CodeEditor.Configs.GetSearchPaths(spec, userScriptsDir).Select(sp => sp.Path))
      {
        Logger.Info($"Added {spec} search path: {item}");
        yield return item;
      }
    }

    var systemDataDir = Rhino.RhinoApp.GetDataDirectory(false, false);
    var sysScriptsDir = Path.Combine(systemDataDir, "scripts");
    if (Directory.Exists(sysScriptsDir))
    {
      Logger.Info($"Added {spec} search path: {sysScriptsDir}");
      yield return sysScriptsDir;
      foreach (var item in CodeEditor.Configs.GetSearchPaths(spec, sysScriptsDir).Select(sp => sp.Path))
      {
        Logger.Info($"Added {spec} search path: {item}");
        yield return item;
      }
    }
  }
  #endregion
}
