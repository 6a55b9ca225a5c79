/*
 * xUnit tests that drive a live Rhino host through the Rhino3D scripting platform singleton and
 * check its registration, settings, reported facts, compile guards, undo and redraw handling,
 * pause and debug prompts, and a named-pipe script server. The tests share the host process, its
 * active document and the settings file prepared by HostFixture. Ask is the pipe client: it writes
 * one file path as a line and reads back one reply line. A second class, kept in its own
 * collection, closes the host and checks that Python and the pipe server stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using RhinoCodePlatform.Rhino3D;
using RhinoCodePlatform.Rhino3D.Projects;
using Xunit;

namespace Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which matters here because they all share
/// one running host and document.
/// </summary>
[Collection("host")]
public sealed class PlatformTests
{
  static Rhino3DPlatform Platform => Rhino3DPlatform.Instance;

  [Fact]
  public void StartPlatform_applies_settings_registers_once_and_purges()
  {
    Assert.Equal(Path.GetFullPath(HostFixture.CodeRoot), RhinoCode.GetDirectory());
    // The order is asserted too, so registering sites in a different order fails this test.
    Assert.Equal(["teltera.eto.file", "teltera.rhino3d.file", "rhinocode.console.http"], RhinoCode.StorageSites.Select(s => s.Id.Id));
    Assert.Same(Platform, Assert.Single(RhinoCode.Platforms));
    Assert.Same(Rhino3DProjectServer.Instance, Assert.Single(RhinoCode.ProjectServers));

    // Starting again must not register anything twice, so the counts below stay at three sites and
    // one platform.
    Registrar.StartPlatform();
    Registrar.StartScriptEditing();
    Assert.Equal(3, RhinoCode.StorageSites.Count());
    Assert.Single(RhinoCode.Platforms);
    Assert.True(Registrar.IsScriptingStarted());
    // The stale file is purged asynchronously, so the test polls until it disappears.
    HostFixture.WaitUntil(() => !File.Exists(HostFixture.OldFile));
  }

  [Fact]
  public void Python_configs_take_the_log_flag_from_settings_when_present()
  {
    var configs = new PythonLanguageConfigs();
    Registrar.ApplyPythonConfigs(LanguageSpec.Python3, configs);
    Assert.Equal(true, configs["python3.enableLSPLogs"]);

    var python2 = new PythonLanguageConfigs();
    Registrar.ApplyPythonConfigs(LanguageSpec.Python2, python2);
    // Python 2 configs never get the flag, even though the settings file supplies it for Python 3.
    Assert.Null(python2["python3.enableLSPLogs"]);

    // Renaming hides the settings file; the finally block puts it back so later tests in the
    // collection still read it.
    File.Move(HostFixture.SettingsFile, HostFixture.SettingsFile + ".off");
    try
    {
      var absent = new PythonLanguageConfigs();
      Registrar.ApplyPythonConfigs(LanguageSpec.Python3, absent);
      Assert.Null(absent["python3.enableLSPLogs"]);
    }
    finally { File.Move(HostFixture.SettingsFile + ".off", HostFixture.SettingsFile); }
  }

  [Fact]
  public void Platform_facts_reach_the_host()
  {
    Assert.Equal("teltera.rhino3d.rhino", Platform.Id.Id);
    Assert.Equal(["rhp", "gha"], Platform.ReferenceFilters.SelectMany(f => f.Extensions));
    Assert.True(Platform.Options.CanAccessInternet);
    var names = Platform.References.Select(r => Path.GetFileName(r.Location)).ToArray();
    Assert.Contains("RhinoCommon.dll", names);
    Assert.Contains("GH_IO.dll", names);
    Assert.Contains("RhinoCodePlatform.Rhino3D.dll", names);
    Assert.True(Platform.TryGetAssemblyPath("RhinoCommon.dll", out var path) && File.Exists(path));
    Assert.False(Platform.TryGetAssemblyPath("native.so", out _));

    // Standard output and error writes land in one captured stream in call order, giving
    // "out|err|".
    var printed = HostFixture.Capture(() => { Platform.Write("out|"); Platform.WriteError("err|"); });
    Assert.Equal("out|err|", printed);

    PlatfromErrorArgs reported = null;
    Platform.Errored += (s, e) => reported = e;
    // An exception thrown inside a UI-thread callback must surface through the platform's Errored
    // event.
    Application.Instance.AsyncInvoke(() => throw new InvalidOperationException("broken"));
    HostFixture.WaitUntil(() => reported is not null);
    Assert.Equal("broken", reported.Exception.Message);
  }

  [Fact]
  public void Compile_guards_follow_the_running_version()
  {
    var guards = Platform.GetCompileGuards(BuildKind.Release).Select(g => g.Name);
    var v = RhinoApp.Version;
    // Example: on version 9.2, Range(8, 2) yields RHINO_8_OR_GREATER and RHINO_9_OR_GREATER,
    // followed by RHINO_9_2 and then RHINO_9; the order must match exactly.
    Assert.Equal([.. Enumerable.Range(8, v.Major - 7).Select(m => $"RHINO_{m}_OR_GREATER"), $"RHINO_{v.Major}_{v.Minor}", $"RHINO_{v.Major}"], guards);
  }

  [Fact]
  public void Script_run_is_one_undo_step_and_redraw_is_restored()
  {
    var doc = RhinoDoc.ActiveDoc;
    var redraws = doc.Views.RedrawCount;
    var script = "import Rhino\nRhino.RhinoDoc.ActiveDoc.Views.RedrawEnabled = False\n";
    // The script turns redraw off, so the asserts check that the run closes one undo record named
    // after the file, turns redraw back on and redraws exactly once.
    RhinoCode.RunScript(new SourceCode(LanguageSpec.Python3, script, new Uri(Path.Combine(HostFixture.Root, "undo step.py"))), new RunContext());

    var record = doc.UndoRecords.Last();
    Assert.Equal("undo step.py", record.Name);
    Assert.False(record.IsOpen);
    Assert.True(doc.Views.RedrawEnabled);
    Assert.Equal(redraws + 1, doc.Views.RedrawCount);
    Assert.Equal("Perspective", Platform.ActiveDocument.ActiveViewport.Title);
  }

  [Fact]
  public void Pause_returns_at_once_and_ends_on_resume_or_proceed()
  {
    // Pause returns at once; a running command (InCommand above zero) shows the paused state until
    // Resume or the typed Proceed ends it.
    Platform.Pause(new PauseContext("Paused"));
    HostFixture.WaitUntil(() => RhinoApp.InCommand > 0);
    Platform.Resume();
    HostFixture.WaitUntil(() => RhinoApp.InCommand == 0);

    Platform.Pause(new PauseContext("Paused"));
    HostFixture.WaitUntil(() => RhinoApp.InCommand > 0);
    RhinoApp.RunScript("Proceed", false);
    HostFixture.WaitUntil(() => RhinoApp.InCommand == 0);
  }

  [Fact]
  public void Debug_prompt_returns_the_typed_option_or_the_action_proceeded()
  {
    var controls = Platform.CreateDebugControls();
    // The typed option is queued before Pause is called, and Pause returns it as the chosen
    // action.
    RhinoApp.RunScript("StepIn", false);
    Assert.Equal(DebugAction.StepIn, controls.Pause());

    // Proceed typed before any action is supplied is ignored and the prompt repeats.
    RhinoApp.RunScript("Proceed", false);
    // Pause blocks, so it runs on another task while Proceed, called from a third task, ends it
    // with StepOver.
    var paused = Task.Run(controls.Pause);
    HostFixture.WaitUntil(() => RhinoApp.InCommand > 0);
    Task.Run(() => controls.Proceed(DebugAction.StepOver)).Wait();
    Assert.Equal(DebugAction.StepOver, paused.Result);
  }

  [Fact]
  public void Script_server_runs_the_named_file_and_answers()
  {
    var marker = Path.Combine(HostFixture.Root, "served.txt");
    var good = Path.Combine(HostFixture.Root, "served.py");
    File.WriteAllText(good, $"open(r'{marker}', 'w').write('served')\n");
    var bad = Path.Combine(HostFixture.Root, "failing.py");
    File.WriteAllText(bad, "raise ValueError('nope')\n");

    var answer = Ask(good);
    Assert.Equal("ok", answer);
    Assert.Equal("served", File.ReadAllText(marker));
    Assert.StartsWith("error: ", Ask(bad));
    Assert.Contains("nope", Ask(bad));
  }

  /// <summary>
  /// Example: platform id "teltera.rhino3d.rhino" and process 1234 give the pipe
  /// "teltera.rhino3d.rhino-1234". Connect throws TimeoutException when no server answers within
  /// timeout milliseconds. AutoFlush sends the path line before the reply is read.
  /// </summary>
  internal static string Ask(string path, int timeout = 5000)
  {
    using var client = new NamedPipeClientStream(".", $"{Rhino3DPlatform.Instance.Id.Id}-{Process.GetCurrentProcess().Id}", PipeDirection.InOut);
    client.Connect(timeout);
    new StreamWriter(client) { AutoFlush = true }.WriteLine(path);
    return new StreamReader(client).ReadLine();
  }
}

[Collection("shutdown")]
public sealed class ShutdownTests
{
  [Fact]
  public void Closing_the_host_shuts_python_down_and_stops_the_server()
  {
    // Querying the language loads Python 3, so the engine is initialized before the host closes.
    RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
    Assert.True(Python.Runtime.PythonEngine.IsInitialized);
    RhinoHost.Close();
    Assert.False(Python.Runtime.PythonEngine.IsInitialized);
    // With the server stopped, connecting times out after 300 ms.
    Assert.Throws<TimeoutException>(() => PlatformTests.Ask("any.py", 300));
  }
}
