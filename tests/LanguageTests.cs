/*
 * Checks that the plug-in registers and starts its scripting languages and that each behaves as
 * the host needs: Python 3 and IronPython with prepared helper modules, C# with preprocessor
 * guards, Grasshopper definitions, text formats that can be created but never run, the host's own
 * Python entry point, templates, escape handling, point coercion and progress reporting. ByName
 * runs the tests in method-name order, so the A-prefixed tests run first and A1 can still see
 * languages waiting to load before A2 starts them. Run is the shared helper: it builds a
 * RunContext with one optional input and named outputs preset to null, which the script fills.
 */
using System;
using System.IO;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.PythonNet;
using RhinoCodeEditor;
using RhinoCodePlatform.Rhino3D;
using RhinoCodePlatform.Rhino3D.Languages;
using RhinoCodePlatform.Rhino3D.Languages.GH1.RunGroups;
using RhinoCodePlatform.Themes;
using Xunit;

namespace Tests;

/// <summary>
/// In name order: the first tests see IronPython, C# and Markdown load for the first time.
/// </summary>
[Collection("host"), TestCaseOrderer("Tests.ByName", "Tests")]
public sealed class LanguageTests
{
  /// <summary>
  /// Gets the newest registered version of the spec, which may load it on first use.
  /// </summary>
  static ILanguage Latest(LanguageSpec spec) => RhinoCode.Languages.QueryLatest(spec);

  static RunContext Run(ILanguage language, string text, string inputName = null, object input = null, params string[] outputs)
  {
    var context = new RunContext();
    if (inputName is not null)
      context.Inputs.Set(inputName, input);
    // Outputs must be declared before running; only names set here are read back afterwards.
    foreach (var name in outputs)
      context.Outputs.Set(name, null);
    language.CreateCode(text).Run(context);
    return context;
  }

  [Fact]
  public void A1_Scripting_and_editing_register_every_language_lazily()
  {
    Assert.IsType<Rhino3DTheme>(CodeEditor.ActiveTheme);
    // Capabilities are known for every registered spec without loading the language.
    foreach (var spec in new[] { "text", "json", "yaml", "gitdotfile" }.Select(n => new LanguageSpec($"teltera.rhinocode.{n}", "1"))
      .Concat([LanguageSpec.Python3, LanguageSpec.Python2, LanguageSpec.CSharp, new LanguageSpec("teltera.gh1.grasshopper", "1"), LanguageSpec.Markdown]))
      Assert.True(RhinoCode.Languages.TryGetCapabilities(spec, out _), spec.ToString());

    // Non-empty results mean IronPython and Markdown have not loaded yet, which holds only because
    // this test runs first.
    Assert.NotEmpty(RhinoCode.Languages.QueryAwaiting(LanguageSpec.Python2));
    Assert.NotEmpty(RhinoCode.Languages.QueryAwaiting(LanguageSpec.Markdown));
  }

  [Fact]
  public void A2_Languages_start_once_with_progress_on_the_console_or_the_status_bar()
  {
    // Console reporting is on for this one call and switched off again so later captures are not
    // affected.
    RhinoCode.ReportProgressToConsole = true;
    var lines = HostFixture.Capture(() => Registrar.StartScriptingLanguages(LanguageSpec.Python2));
    RhinoCode.ReportProgressToConsole = false;
    Assert.Contains("Loading IronPython 2 (0%)", lines);
    Assert.Contains("Initializing Scripting Languages (100%)", lines);
    Assert.True(Registrar.IsScriptingLanguageStarted(LanguageSpec.Python2));
    // A language that has already started prints nothing when started again.
    Assert.Empty(HostFixture.Capture(() => Registrar.StartScriptingLanguages(LanguageSpec.Python2)));

    // The async start reports through the status-bar meter instead of the console.
    var meter = HostFixture.Capture(() => Registrar.StartScriptingLanguagesAsync(LanguageSpec.CSharp).Wait());
    Assert.Contains("[progress] show 0..100 Initializing Scripting Languages", meter);
    Assert.Contains("Loading CSharp 9", meter);
    Assert.True(Registrar.IsScriptingLanguageStarted(LanguageSpec.CSharp));

    // An explicit reporter shows the meter while loading and hides it as its last step.
    var loaded = HostFixture.Capture(() => RhinoCode.Languages.QueryLatest(LanguageSpec.Markdown, new RhinoProgressBarLanguageLoadReporter()));
    Assert.Contains("[progress] show 0..100 Loading", loaded);
    Assert.EndsWith("[progress] hide", loaded.Trim());
  }

  [Fact]
  public void A3_Python3_runs_prepared_and_switches_scriptcontext_for_grasshopper()
  {
    var python = Latest(LanguageSpec.Python3);
    var site = python.Runtime.Packages.Single(p => p.EndsWith("site-rhinopython"));
    Assert.Contains("escape_test", File.ReadAllText(Path.Combine(site, "scriptcontext.py")));
    // HostFixture set search paths [Root/abs, "lib"]; the result puts the user scripts folder
    // first, resolves the relative "lib" against it and keeps the absolute path as given.
    Assert.Equal([HostFixture.UserScripts, Path.Combine(HostFixture.UserScripts, "lib"), Path.Combine(HostFixture.Root, "abs")], python.Environs.SearchPaths);
    // 1033 is the en-US locale identifier.
    Assert.Equal(1033, python.Runtime.CurrentCulture.LCID);
    var configs = (PythonLanguageConfigs)python.GetType().GetProperty("Configs").GetValue(python);
    // Expected true given the settings file HostFixture writes before the host starts.
    Assert.Equal(true, configs["python3.enableLSPLogs"]);
    Assert.Contains("rhinocode", configs.Server.Completion.Modules);

    // With a = 2 the script sets b = 6; scriptcontext.id is 1 outside Grasshopper.
    var run = Run(python, "import scriptcontext, ghpythonlib\nb = a * 3\nsc = scriptcontext.id\n", "a", 2, "b", "sc");
    Assert.Equal(6, Convert.ToInt32(run.Outputs["b"]));
    Assert.Equal(1, Convert.ToInt32(run.Outputs["sc"]));

    const string read = "import scriptcontext\nsc = scriptcontext.id\nd = scriptcontext.doc\n";
    // An input named ghdoc switches scriptcontext to id 2 and makes its doc the input's value;
    // without it the id is 1 and doc is the active document.
    run = Run(python, read, "ghdoc", "proxy", "sc", "d");
    Assert.Equal((2, "proxy"), (Convert.ToInt32(run.Outputs["sc"]), run.Outputs["d"]));
    run = Run(python, read, null, null, "sc", "d");
    Assert.Equal((1, RhinoDoc.ActiveDoc), (Convert.ToInt32(run.Outputs["sc"]), run.Outputs["d"]));

    var code = (CPythonCode)python.CreateCode(read);
    var context = new RunContext();
    context.Outputs.Set("sc", null);
    context.Outputs.Set("d", null);
    // A run group that implements IGrasshopperRunGroup switches too, taking doc from
    // ProxyDocument.
    using (code.EnterRunGroup(new GrasshopperGroup()))
      code.Run(context);
    Assert.Equal((2, "group doc"), (Convert.ToInt32(context.Outputs["sc"]), context.Outputs["d"]));
    // Once the group is left, the next plain run is back to id 1.
    Assert.Equal(1, Convert.ToInt32(Run(python, read, null, null, "sc").Outputs["sc"]));
  }

  /// <summary>
  /// Smallest run group that carries a proxy document.
  /// </summary>
  sealed class GrasshopperGroup() : RunGroup("solution"), IGrasshopperRunGroup
  {
    public object ProxyDocument => "group doc";
  }

  [Fact]
  public void A4_IronPython_runs_with_both_helper_files_replaced_and_escape_reset()
  {
    // The shebang line alone selects IronPython, version 2.
    Assert.True(RhinoCode.Languages.TryGetLanguageSpec("old.py", "#! python 2\nprint(1)", out var spec));
    Assert.Equal(LanguageSpec.Python2.Taxon.Family, spec.Taxon.Family);
    Assert.Equal(2, spec.Version.Major);

    var python2 = Latest(spec);
    var site = python2.Runtime.Packages.Single(p => p.EndsWith("site-rhinopython"));
    Assert.Contains("escape_test", File.ReadAllText(Path.Combine(site, "scriptcontext.py")));
    Assert.Contains("coerce3dpoint", File.ReadAllText(Path.Combine(site, "rhinocompat.py")));

    // Escape pressed before the run is not seen by escape_test inside it, so the run's output is
    // False.
    RhinoHost.PressEscape();
    var run = Run(python2, "import scriptcontext, rhinocompat\np = rhinocompat.coerce3dpoint([1, 2])\nesc = scriptcontext.escape_test(False)\n", null, null, "p", "esc");
    Assert.Equal(new Point3d(1, 2, 0), run.Outputs["p"]);
    Assert.Equal(false, run.Outputs["esc"]);
  }

  [Fact]
  public void A5_CSharp_compiles_with_platform_references_and_guards()
  {
    // The guard symbol is defined, so the guarded line compiles and prints the major version, 8.
    const string text = "#if RHINO_8_OR_GREATER\nSystem.Console.WriteLine(\"guarded \" + Rhino.RhinoApp.Version.Major);\n#endif\n";
    var printed = HostFixture.Capture(() => RhinoCode.RunScript(new SourceCode(LanguageSpec.CSharp, text), new RunContext()));
    Assert.Contains("guarded 8", printed);
  }

  [Fact]
  public void A6_Grasshopper_definition_is_recognised_and_solved()
  {
    // A minimal definition object chunk with a fresh GUID and the given name.
    static string Object(int i, string name) =>
      $"<chunk name=\"Object\" index=\"{i}\"><items><item name=\"GUID\">{Guid.NewGuid()}</item></items><chunks><chunk name=\"Container\"><items><item name=\"Name\">{name}</item></items></chunk></chunks></chunk>";
    var ghx = "<Archive name=\"Root\">\n<chunks><chunk name=\"Definition\"><chunks><chunk name=\"DefinitionObjects\"><chunks>"
      + Object(0, "Slider") + Object(1, "Panel") + "</chunks></chunk></chunks></chunk></chunks></Archive>";

    Assert.True(RhinoCode.Languages.TryGetLanguageSpec("definition.ghx", ghx, out var spec));
    // The definition is recognised from its content even without an extension.
    Assert.True(RhinoCode.Languages.TryGetLanguageSpec("definition", ghx, out var byText));
    Assert.Equal("teltera.gh1.grasshopper@1", byText.ToString());

    // With extractDoc set, the solved document is returned in the "document" output.
    var context = new RunContext { Options = { ["grasshopper.runner.extractDoc"] = true } };
    RhinoCode.RunScript(new SourceCode(spec, ghx), context);
    Assert.Equal(["Slider", "Panel"], Assert.IsType<GH_Document>(context.Outputs["document"]).Objects.Select(o => o.Name));

    // Text that is not this XML form is rejected, and the message points to .gh files.
    var binary = Assert.Throws<NotSupportedException>(() => RhinoCode.RunScript(new SourceCode(spec, "\u0001\u0002GH"), new RunContext()));
    Assert.Contains(".gh", binary.Message);
  }

  [Fact]
  public void A7_Text_documents_are_recognised_and_created_but_never_run()
  {
    foreach (var (file, expected) in new[] { ("notes.md", "teltera.markdig.markdown@0"), ("notes.txt", "teltera.rhinocode.text@1"),
      ("data.json", "teltera.rhinocode.json@1"), ("data.yml", "teltera.rhinocode.yaml@1"), (".gitignore", "teltera.rhinocode.gitdotfile@1") })
    {
      // Each format is recognised from the file name; the created code keeps its text, and running
      // it throws.
      Assert.True(RhinoCode.Languages.TryGetLanguageSpec(file, "# text", out var spec), file);
      Assert.Equal(expected, spec.ToString());
      var code = new SourceCode(spec, "# text").CreateCode();
      Assert.Equal("# text", code.Text);
      Assert.Throws<NotSupportedException>(() => code.Run(new RunContext()));
    }
  }

  [Fact]
  public void A8_Host_runs_Python3_through_its_own_api()
  {
    // The space in the path checks that the raw string reaches Python intact.
    var marker = Path.Combine(HostFixture.Root, "host api.txt");
    var script = new Python3Script();
    // The host entry point returns true on success and shows, then hides, the progress meter.
    var meter = HostFixture.Capture(() => Assert.True(script.ExecuteScript($"open(r'{marker}', 'w').write('ran')")));
    Assert.Equal("ran", File.ReadAllText(marker));
    Assert.Contains("[progress] show 0..100", meter);
    Assert.Contains("[progress] hide", meter);

    var paths = script.SearchPaths;
    // An appended path becomes visible in sys.path of the latest Python 3; the old paths are
    // restored so later tests see the same setup.
    script.SearchPaths = [.. paths, HostFixture.Root];
    Assert.Equal(true, Run(Latest(LanguageSpec.Python3), $"import sys\nfound = r'{HostFixture.Root}' in sys.path\n", null, null, "found").Outputs["found"]);
    script.SearchPaths = paths;

    // A script that raises returns false, and its error is written to the logger's log file.
    Assert.False(script.ExecuteScript("raise ValueError('bad host script')"));
    Assert.Contains("bad host script", File.ReadAllText(RhinoCode.Logger.LogFile));
  }

  [Fact]
  public void A9_Templates_and_examples_give_new_untitled_codes_in_order()
  {
    // A template's folder is the second-to-last URI segment, unescaped.
    static string Folder(SourceCode s) => Uri.UnescapeDataString(s.Uri.Segments[s.Uri.Segments.Length - 2]).TrimEnd('/');
    var templates = EditorSupport.GetTemplatesLibrary().ToArray();
    Assert.Equal(["Python 3", "IronPython 2", "CSharp"], templates.Select(Folder));
    Assert.Equal(["Python 3", "Python 3", "Python 3", "CSharp", "CSharp", "CSharp"], EditorSupport.GetExamplesLibrary().Select(Folder));

    // Each CreateCode call on the CSharp template gives a new id, titled with the default title
    // plus ".cs".
    var first = templates[2].CreateCode();
    var second = templates[2].CreateCode();
    Assert.NotEqual(first.Id, second.Id);
    Assert.Equal(Code.DefaultTitle + ".cs", first.Title);
  }

  [Fact]
  public void Escape_is_reported_once_and_not_while_a_prompt_waits()
  {
    // After a reset, the two presses are reported by one query, and the next query finds nothing.
    TelteRaPythonHost.ResetEscape();
    RhinoHost.PressEscape();
    RhinoHost.PressEscape();
    Assert.True(TelteRaPythonHost.EscapePressed(true));
    Assert.False(TelteRaPythonHost.EscapePressed(false));

    // Pausing puts the host in a command waiting at a prompt; an escape pressed then is not
    // reported after resuming.
    Rhino3DPlatform.Instance.Pause(new Rhino.Runtime.Code.Platform.PauseContext("Waiting"));
    HostFixture.WaitUntil(() => RhinoApp.InCommand > 0);
    RhinoHost.PressEscape();
    Rhino3DPlatform.Instance.Resume();
    HostFixture.WaitUntil(() => RhinoApp.InCommand == 0);
    Assert.False(TelteRaPythonHost.EscapePressed(false));
  }

  [Fact]
  public void Points_are_coerced_from_two_or_three_numbers_only()
  {
    // Two numbers give z = 0; mixed numeric types and numeric strings are accepted.
    Assert.Equal(new Point3d(1, 2, 0), TelteRaPythonHost.Coerce3dPointFromEnumerables(new object[] { 1, 2 }));
    Assert.Equal(new Point3d(1, 2.5, 3), TelteRaPythonHost.Coerce3dPointFromEnumerables(new object[] { 1.0, "2.5", 3L }));
    // A non-numeric item, four items, one item or a plain string each give null.
    Assert.Null(TelteRaPythonHost.Coerce3dPointFromEnumerables(new object[] { 1, "x", 3 }));
    Assert.Null(TelteRaPythonHost.Coerce3dPointFromEnumerables(new[] { 1, 2, 3, 4 }));
    Assert.Null(TelteRaPythonHost.Coerce3dPointFromEnumerables(new[] { 1 }));
    Assert.Null(TelteRaPythonHost.Coerce3dPointFromEnumerables("12"));
  }

  [Fact]
  public void Load_reports_name_the_platform_languages_and_nothing_once_complete()
  {
    static string Message(string taxon, string version, bool complete = false) =>
      RhinoProgressBarLanguageLoadReporter.GetLoadReportMessage(new LanguageLoadProgressReport(new LanguageSpec(taxon, version), 0.5, complete));
    Assert.Equal("Loading Python 3", Message("teltera.pythonnet.python", "3"));
    Assert.Equal("Loading IronPython 2", Message("teltera.ironpython.python", "2"));
    Assert.Equal("Loading CSharp 9", Message("teltera.roslyn.csharp", "9"));
    Assert.Equal("Loading Markdown", Message("teltera.markdig.markdown", "0"));
    Assert.Equal("Loading Grasshopper 1", Message("teltera.gh1.grasshopper", "1"));
    Assert.Equal("Loading other.pythonnet.python@3", Message("other.pythonnet.python", "3"));
    // A completed report yields an empty message.
    Assert.Equal("", Message("teltera.pythonnet.python", "3", true));
  }

  [Fact]
  public void Restore_meter_starts_halfway_creeps_and_resets_on_completion()
  {
    // One reporter is reused so its state across reports is observed.
    var reporter = new RhinoProgressBarRestoreReporter();
    var meter = HostFixture.Capture(() =>
    {
      reporter.Report(new ProgressReport("Fetching"));
      reporter.Report(new ProgressReport(""));
      reporter.Report(new ProgressReport("Done", 1, true));
      reporter.Report(new ProgressReport("Again"));
    });
    // The first report shows the meter with its own label, an empty message moves it to 51 under a
    // fixed label, completion hides it, and a later report shows it again.
    Assert.Equal(["[progress] show 0..100 Fetching", "[progress] 51 Restoring Script Packages", "[progress] hide", "[progress] show 0..100 Again"],
      meter.Split(['\n'], StringSplitOptions.RemoveEmptyEntries));

    RhinoCode.ReportProgressToConsole = true;
    // With console reporting on, the message is printed as a plain line and no meter is shown.
    try { Assert.Equal("Fetching", HostFixture.Capture(() => reporter.Report(new ProgressReport("Fetching"))).Trim()); }
    finally { RhinoCode.ReportProgressToConsole = false; }
  }
}
