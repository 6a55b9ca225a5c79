using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Registry;
using Rhino.DocObjects;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Remote;
using Rhino.UI;
using RhinoCodePlatform.Rhino3D.Languages;
using RhinoCodePlatform.Rhino3D.Languages.Python3;
using RhinoCodePlatform.Rhino3D.Models;
using RhinoCodePlatform.Rhino3D.Projects;
using RhinoCodePlatform.Rhino3D.Server;
using RhinoCodePlatform.Rhino3D.Storages;
using RhinoCodePlatform.Themes;
using RhinoCodeEditor;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides functionality to register the scripting platform within Rhino.
  /// </summary>
  public static class Registrar
  {
    #region members

    private static readonly Guid s_rhinocodepluginId = new Guid("c9cba87a-23ce-4f15-a918-97645c05cde7");
    private const string RHINOCODEPLUGIN_OPTION_ROOTPATH = "RootPath";
    private const string RHINOCODEPLUGIN_OPTION_CAPTURE_PYTHON3_SERVER_LOGS = "CapturePython3ServerLogs";
    private const string PYTHON3_LANGSERVER_LOGS_FLAG = "python3.enableLSPLogs";

    private static bool _startedPlatform = false;
    private static bool _registeredStorageSites = false;
    private static bool _registeredLanguages = false;
    private static bool _startedServer = false;

    private static object s_pipeServer;
    private static object s_cpyInstance;

    #endregion

    #region methods
    /// <summary>
    /// Returns if the scripting platform is fully started with languages loaded.
    /// </summary>
    public static bool IsScriptingStarted()
    {
      return _startedPlatform && _registeredLanguages;
    }
    /// <summary>
    /// Returns if a scripting language is fully started and loaded.
    /// </summary>
    public static bool IsScriptingLanguageStarted(Rhino.Runtime.Code.Languages.LanguageSpec spec)
    {
      return IsScriptingStarted()
        && !Rhino.Runtime.Code.RhinoCode.Languages.QueryAwaiting(spec).Any();
    }

    /// <summary>
    /// Start the scripting platform without any scripting languages. The associated python packages are also not started.
    /// However, items like diagnostics, projects, and version information are available.
    /// Additionally, the storage sites are available to access the file system, cached services, and remotes.
    /// </summary>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static void StartPlatform(bool startServer = true)
    {
      // Each step sets its own flag, so repeated calls are cheap and never register anything
      // twice.
      if (_startedPlatform)
        return;

      // Settings run first so a configured root directory is in place before storage sites and the
      // platform use it.
      PrepareFromSettings();
      PrepareStorageSites();

      // When creation fails, nothing is registered and the server is not started.
      if(Rhino3DPlatform.Create())
      {
        RhinoCode.Platforms.Register(Rhino3DPlatform.Instance);
        RhinoCode.ProjectServers.Register(Rhino3DProjectServer.Instance);

        RhinoCode.Logger.Info($"Operating System: {Environment.OSVersion}");

        if (startServer)
          StartScriptServer(Rhino3DPlatform.Instance);

        // Set only when Create succeeds, so a failed creation lets a later call try again.
        _startedPlatform = true;
      }
    }

    /// <summary>
    /// Start the scripting platform and the python packages.
    /// By default, <b>"teltera.pythonnet.python@3"</b> and <b>"teltera.ironpython.python@2"</b> languages are started and can be used.
    /// </summary>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static void StartScripting(bool startServer = true)
    {
      StartPlatform(startServer);
      PrepareLanguages();
    }

    /// <summary>
    /// Start the scripting platform, the python packages and the editing support.
    /// By default, <b>"teltera.pythonnet.python@3"</b> and <b>"teltera.ironpython.python@2"</b> languages are started and can be used.
    ///
    /// Alongside this, it sets the <see cref="CodeEditor.ActiveTheme"/> to <see cref="Rhino3DTheme"/>.
    /// </summary>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static void StartScriptEditing(bool startServer = true)
    {
      StartScripting(startServer);
      CodeEditor.ActiveTheme = new Rhino3DTheme();
    }

    /// <summary>
    /// Start the scripting platform and selected language to scripting.
    /// Requires <see cref="StartScriptEditing"/>.
    /// </summary>
    /// <param name="spec">Language to start.</param>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static void StartScriptingLanguages(LanguageSpec spec, bool startServer = true)
    {
      // Returns early once the platform is up and no load of this language is still awaited.
      if (IsScriptingLanguageStarted(spec))
        return;

      // In console progress mode, status goes to the command line instead of the UI progress bar.
      if(RhinoCode.ReportProgressToConsole)
      {
        StartScriptingLanguages(new RhinoWriteStatusResponder(), spec, startServer);
        return;
      }

      StartScriptEditing(startServer);

      // Waiting runs on the UI thread so the progress bar can be updated. With no Eto application,
      // the wait is skipped.
      Eto.Forms.Application.Instance?.Invoke(() =>
      {
        RhinoCode.Languages.WaitStatusComplete(spec, new RhinoProgressBarLanguageStatusResponder());
        StatusBar.HideProgressMeter();
      });
    }

    /// <summary>
    /// Start the scripting platform and selected language to scripting.
    /// Requires <see cref="StartScriptEditing"/>.
    /// </summary>
    /// <param name="responder">Responder for an UI to response to status messages when evaluated.</param>
    /// <param name="spec">Language to start.</param>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static void StartScriptingLanguages(IProgressWaitStateResponder responder, LanguageSpec spec, bool startServer = true)
    {
      if (IsScriptingLanguageStarted(spec))
        return;

      StartScriptEditing(startServer);
      RhinoCode.Languages.WaitStatusComplete(spec, responder);
    }

    /// <summary>
    /// Start the scripting platform and selected language to scripting.
    /// Requires <see cref="StartScriptEditing"/>.
    /// </summary>
    /// <param name="spec">Language to start.</param>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static Task StartScriptingLanguagesAsync(LanguageSpec spec, bool startServer = true)
    {
      if (IsScriptingLanguageStarted(spec))
        return Task.CompletedTask;

      if(RhinoCode.ReportProgressToConsole)
      {
        return StartScriptingLanguagesAsync(new RhinoWriteStatusResponder(), spec, startServer);
      }

      StartScriptEditing(startServer);

      // With no Eto application, this returns a completed task without waiting for the language.
      return Eto.Forms.Application.Instance?.InvokeAsync(async () =>
      {
        await RhinoCode.Languages.WaitStatusCompleteAsync(spec, new RhinoProgressBarLanguageStatusResponder());
        StatusBar.HideProgressMeter();
      }).Unwrap() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Start the scripting platform and selected language to scripting.
    /// Requires <see cref="StartScriptEditing"/>.
    /// </summary>
    /// <param name="responder">Responder for an UI to response to status messages when evaluated.</param>
    /// <param name="spec">Language to start.</param>
    /// <param name="startServer">Toggle the starting of the script server or not. (Should be true almost all the time)</param>
    public static Task StartScriptingLanguagesAsync(IProgressWaitStateResponderAsync responder, LanguageSpec spec, bool startServer = true)
    {
      if (IsScriptingLanguageStarted(spec))
        return Task.CompletedTask;

      StartScriptEditing(startServer);
      return RhinoCode.Languages.WaitStatusCompleteAsync(spec, responder);
    }

    /// <summary>
    /// Modifies python new <see cref="ILanguage"/> configurations with Rhino 3D settings.
    /// </summary>
    /// <param name="spec">Language spec.</param>
    /// <param name="configs">Configuration options.</param>
    public static void ApplyPythonConfigs(LanguageSpec spec, PythonLanguageConfigs configs)
    {
      // Only Python 3 configs are changed. Other specs leave configs untouched.
      if (LanguageSpec.Python3.Matches(spec))
      {
        // Settings can be null, for example when the plugin's settings are not present. Then the
        // log flag is left as is.
        PersistentSettings settings = PersistentSettings.FromPlugInId(s_rhinocodepluginId);

        if(settings is not null)
          configs[PYTHON3_LANGSERVER_LOGS_FLAG] = settings.GetBool(RHINOCODEPLUGIN_OPTION_CAPTURE_PYTHON3_SERVER_LOGS, false);
      }
    }

    static void StartScriptServer(IPlatform platform)
    {
      if (_startedServer)
        return;

      try
      {
        // Kept in a static field so the Closing handler can stop the same server instance.
        s_pipeServer = new Rhino3DServer(platform);
        (s_pipeServer as Rhino3DServer).Start();
        RhinoApp.Closing += (object s, EventArgs e) =>
        {
          if (s_pipeServer is Rhino3DServer rhino3DServer)
            rhino3DServer.Stop();
        };
        _startedServer = true;
      }
      catch (Exception ex)
      {
        // A failure is reported and not rethrown. _startedServer stays false, so a later call
        // retries.
        RhinoApp.WriteLine($"Error registering rhincode server | {ex}");
      }
    }

    static void PrepareStorageSites()
    {
      if (_registeredStorageSites)
        return;

      RhinoCode.StorageSites.TryRegister(new EtoFileStorageSite());
      RhinoCode.StorageSites.TryRegister(new RhinoFilesStorageSite());
      // The HTTP site is bound to the static host, which exists before the platform instance is
      // created.
      RhinoCode.StorageSites.TryRegister(new ConsoleHttpStorageSite(Rhino3DPlatform.InstanceHost));

      _registeredStorageSites = true;
    }

    static void PrepareLanguages()
    {
      if (_registeredLanguages)
        return;

      // non-executable
      RhinoCode.Languages.RegisterPlainText();
      RhinoCode.Languages.RegisterJson();
      RhinoCode.Languages.RegisterYaml();
      RhinoCode.Languages.RegisterGitDotFile();

      // executable
      RhinoCode.Languages.Register(
        new LanguageSpec("teltera.pythonnet.python", "3"),
        Python3Loader.Python3Specifiers,
        () =>
        {
          // The Python 3 instance is kept so Closing can shut it down. It is only set if the lazy
          // loader actually ran.
          ILanguage python3Lang = Python3Loader.StartPython3Language();
          s_cpyInstance = python3Lang;
          return python3Lang;
        });
      RhinoCode.Languages.Register(
        new LanguageSpec("teltera.ironpython.python", "2"),
        Python2Loader.Python2Specifiers,
        Python2Loader.StartPython2Language);
      RhinoCode.Languages.Register(
        new LanguageSpec("teltera.roslyn.csharp", "9"),
        RoslynLoader.CSharpSpecifiers,
        RoslynLoader.StartCSharpLanguage);

      RhinoCode.Languages.Register(
        new LanguageSpec("teltera.gh1.grasshopper", "1"),
        GrasshopperLoader.Grasshopper1Specifiers,
        GrasshopperLoader.Grasshopper1Capabilities,
        GrasshopperLoader.StartGrasshopper1Language);

      // non-executable but text based
      RhinoCode.Languages.Register(
        new LanguageSpec("teltera.markdig.markdown", "0"),
        MarkdownLoader.MarkdownSpecifiers,
        LanguageCapabilities.NonExecutableText,
        MarkdownLoader.StartMarkdownLanguage);

      // If Python 3 never started, s_cpyInstance is null and shutdown is skipped.
      RhinoApp.Closing += (object s, EventArgs e) =>
      {
        if (s_cpyInstance is TelteRaPython python3Lang)
          python3Lang.Shutdown();
      };
      _registeredLanguages = true;
    }

    static void PrepareFromSettings()
    {
      PersistentSettings settings = PersistentSettings.FromPlugInId(s_rhinocodepluginId);

      if (settings is not null)
      {
        string rootPath = settings.GetString(RHINOCODEPLUGIN_OPTION_ROOTPATH, null);

        // An empty or whitespace setting keeps the default directory.
        if (!string.IsNullOrWhiteSpace(rootPath))
          RhinoCode.SetDirectory(rootPath);
      }

      // Fire-and-forget purge of items older than 60 days. It is not awaited, so startup never
      // waits on it.
      _ = RhinoCode.RunPurgeAsync(TimeSpan.FromDays(60));
    }

    #endregion
  }
}
