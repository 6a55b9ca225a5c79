/*
 * Adapts Rhino to the scripting runtime's platform contract. It exposes Rhino's identity, culture,
 * output, active document, compile references, editor libraries and preprocessor guards, and
 * forwards Rhino application events to the base platform. A single instance is built by Create,
 * which starts status initialization in the constructor, marks the instance loaded, then
 * subscribes static handlers that all route to that instance. Script pauses appear as a Rhino
 * command-line option prompt, and Resume answers it by scripting its Proceed option. Editor
 * libraries and compile guards are held in static fields, computed once, then shared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodePlatform.Rhino3D.Models;
using RhinoCodePlatform.Rhino3D.Projects;
using DiagSeverity = Rhino.Runtime.Code.Diagnostics.DiagnosticSeverity;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides access to Rhino3D information.
  /// </summary>
  public class Rhino3DPlatform : Platform
  {
    #region members

    private static EditorLibrary[] s_libraries = null;
    private static CompileGuard[] s_compileguards = null;

    private bool _pausing = false;

    #endregion

    #region properties

    /// <inheritdoc cref="Rhino3DProjectServer.Instance"/>
    public Rhino3DProjectServer ProjectServer => Rhino3DProjectServer.Instance;
    /// <inheritdoc cref="Platform.Id"/>
    public override PlatformIdentity Id { get; } =
      new PlatformIdentity("Rhinoceros 3D", "Rhino3D", Localization.LocalizeString("Rhinoceros 3D platform", 20),
        "rhino3d", "teltera.rhino3d.rhino", RhinoApp.Version);
    /// <inheritdoc cref="Platform.ReferenceFilters"/>
    public override IEnumerable<IStorageExtensionFilter> ReferenceFilters { get; }
      = new IStorageExtensionFilter[]
      {
        new StorageExtensionFilter("Rhino Plugin Assembly (*.rhp)", "rhp"),
        new StorageExtensionFilter("Grasshopper Plugin Assembly (*.gha)", "gha")
      };

    #endregion

    #region statics



    /// <summary>
    /// Returns the default culture.
    /// </summary>
    public static CultureInfo GetDefaultCulture() => CultureInfo.InvariantCulture;
    /// <summary>
    /// Returns the culture of the language selected in Rhino.
    /// </summary>
    public static CultureInfo GetCurrentCulture() =>
      CultureInfo.GetCultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);

    /// <summary>
    /// The host Rhinocode instance is attached to.
    /// </summary>
    public static Host InstanceHost { get; } = new Host("Rhino3D", (HostVersion)RhinoApp.Version);

    /// <summary>
    /// The Rhino 3D platform instance.
    /// </summary>
    public static Rhino3DPlatform Instance { get; private set; } = null;

    /// <summary>
    /// Create a new Rhino platform instance and hooks into Rhino events.
    /// This explicitly adds values to the registry and hooks into events.
    /// </summary>
    /// <returns>Returns if the platform is created.</returns>
    public static bool Create()
    {
      // Repeated calls keep the first instance and report success without subscribing the events
      // again.
      if (Instance is not null)
        return true;

      try
      {
        // If the constructor throws, the assignment never happens and Instance stays null, so a
        // later call may try again.
        Instance = new Rhino3DPlatform();
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Error creating Rhino3D platform | {ex}");
        return false;
      }

      try
      {
        // OnLoaded runs now and again from the Initialized handler once Rhino finishes starting.
        // If any subscription fails, the instance stays set but its status ends with a fatal
        // R3D001 diagnostic, and later calls return true because Instance is no longer null.
        Instance.OnLoaded();
        RhinoApp.Initialized += OnRhinoAppInitialized;
        RhinoApp.Idle += OnRhinoAppIdle;
        RhinoApp.Closing += OnRhinoAppClosing;
        HostUtils.OnExceptionReport += OnRhinoErrorOccured;
      }
      catch (Exception ex)
      {
        RhinoApp.WriteLine($"Error initializing Rhino3D platform | {ex}");
        Instance.Status.EndInit("Error initializing Rhino3D platform",
          new Diagnostic("R3D001", DiagSeverity.Fatal, ex.Message));
        return false;
      }

      RhinoCode.Logger.Info($"Rhino3D Initialized on {RhinoCode.TargetOS} - {RhinoCode.TargetRuntime}");
      return true;
    }

    #endregion

    #region constructor

    private Rhino3DPlatform() => Status.BeginInit();

    #endregion

    /// <inheritdoc cref="Platform.Options"/>
    public override PlatformOptions Options => new()
    {
      CanAccessInternet = RhinoApp.IsInternetAccessAllowed
    };
    /// <inheritdoc cref="Platform.Write"/>
    public override void Write(string text) => RhinoApp.Write(text);
    /// <inheritdoc cref="Platform.WriteError"/>
    public override void WriteError(string text) => RhinoApp.Write(text);
    /// <inheritdoc cref="Platform.Pause"/>
    public override void Pause(PauseContext context)
    {
      // The flag keeps the prompt loop alive; InvokeAsync queues the prompt on the UI thread, so
      // Pause returns without waiting for the user.
      _pausing = true;
      Eto.Forms.Application.Instance.InvokeAsync(() =>
      {
        using var go = new GetOption();
        go.EnableTransparentCommands(false);
        go.SetCommandPrompt(context.Message);
        int proceed = go.AddOption("Proceed", "P", true);

        // The flag is checked only after each Get returns, so clearing it alone does not close an
        // open prompt; Resume also scripts Proceed for that.
        while (_pausing)
        {
          var r = go.Get();

          if (r == Rhino.Input.GetResult.Option)
          {
            int index = go.Option().Index;

            if (proceed == index)
              return;
          }

        }
      });
    }
    /// <inheritdoc cref="Platform.Resume"/>
    public override void Resume()
    {
      // Proceed is only scripted while a pause is active and Rhino is in a command, where it
      // selects the prompt's Proceed option and ends the loop.
      if (_pausing && 0 < RhinoApp.InCommand)
        RhinoApp.RunScript("Proceed", false);

      _pausing = false;
    }

    /// <inheritdoc cref="Platform.ActiveDocument"/>
    public override IPlatformDocument ActiveDocument
    {
      get
      {
        if (RhinoDoc.ActiveDoc is null)
          return null;

        // A new wrapper is built on each read; the result is null when Rhino has no active
        // document.
        return new Rhino3DDocument(RhinoDoc.ActiveDoc);
      }
    }

    /// <inheritdoc cref="Platform.CreateDebugControls"/>
    public override IDebugControls CreateDebugControls() => new Rhino3DDebugControls();

    /// <inheritdoc cref="Platform.References"/>
    public override IEnumerable<CompileReference> References
    {
      get
      {
        // Runtime-support references come first, then Grasshopper ones, produced lazily as the
        // sequence is enumerated.
        foreach (var r in Languages.RuntimeSupport.GetCompileReferences())
          yield return r;

        foreach (var r in Languages.GH1.Grasshopper1.GetGrasshopperReferences())
          yield return r;
      }
    }
    /// <inheritdoc cref="Platform.EditorLibraries"/>
    public override IEnumerable<EditorLibrary> EditorLibraries
    {
      get
      {
        // Loaded once per process and shared by every instance.
        s_libraries ??= EditorLibraryLoader.GetEditorLibraries().ToArray();
        return s_libraries;
      }
    }
    /// <inheritdoc cref="Platform.Converters"/>
    public override IEnumerable<IParamValueConverter> Converters => [];
    /// <inheritdoc cref="Platform.GetCompileGuards"/>
    public override IEnumerable<CompileGuard> GetCompileGuards(BuildKind buildKind)
    {
      // The cached array ignores buildKind, so every build kind receives the same guards.
      s_compileguards ??= GetCompileGuardValues();
      return s_compileguards;

      static CompileGuard[] GetCompileGuardValues()
      {
        List<CompileGuard> compileGuards = new();

        int majorV = RhinoApp.Version.Major;
        // Adds one guard per major version from 8 up to the running one; for a running version 9.2
        // the range yields 8 and 9, giving RHINO_8_OR_GREATER and RHINO_9_OR_GREATER, followed
        // below by RHINO_9_2 and RHINO_9.
        foreach (int version in Enumerable.Range(8, RhinoApp.Version.Major + 1 - 8))
        {
          compileGuards.Add(
            new CompileGuard($"RHINO_{version}_OR_GREATER", true));
        }

        compileGuards.Add(
          new CompileGuard($"RHINO_{majorV}_{RhinoApp.Version.Minor}", true));

        compileGuards.Add(
          new CompileGuard($"RHINO_{majorV}", true));

        return compileGuards.ToArray();
      }
    }
    /// <inheritdoc cref="Platform.TryGetAssemblyPath"/>
    public override bool TryGetAssemblyPath(string name, out string path)
    {
      // Looks first beside this assembly, then falls back to Rhino's executable directory; path
      // holds the last candidate even when false is returned.
      var directory = Path.GetDirectoryName(typeof(Rhino3DPlatform).Assembly.Location);
      path = Path.Combine(directory, name);

      if (File.Exists(path))
        return true;

      return TryGetNativeAssemblyPath(name, out path);
    }



    #region events

    static void OnRhinoAppInitialized(object sender, EventArgs e)
    {
      Instance.OnLoaded();
    }

    static void OnRhinoAppIdle(object sender, EventArgs e)
    {
      Instance.OnIdle();
    }

    static void OnRhinoAppClosing(object sender, EventArgs e)
    {
      Instance.OnUnloaded();
    }

    static void OnRhinoErrorOccured(string source, Exception ex)
    {
      // Reports with a blank source are dropped; only the exact source DisplayConduit gets its own
      // category, and every other source is General.
      if (string.IsNullOrWhiteSpace(source)) return;

      PlatfromErrorSource type = PlatfromErrorSource.General;
      if (source == "DisplayConduit")
        type = PlatfromErrorSource.DisplayConduit;

      Instance.OnErrored(new PlatfromErrorArgs(source, type, ex));
    }

    #endregion

    #region private methods

    static bool TryGetNativeAssemblyPath(string name, out string path)
    {
      DirectoryInfo dir = RhinoApp.GetExecutableDirectory();
      path = Path.Combine(dir.FullName, name);

      return File.Exists(path);
    }

    #endregion
  }
}
