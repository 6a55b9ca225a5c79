/*
 * Checks the editor side of the platform: the assembly libraries offered to the code editor and
 * the help links they resolve, the property panels that edit project commands and components, and
 * the file storage site that asks the user for paths. All tests share the "host" collection
 * fixture, so the host is started once and the plug-in is loaded for editing before any test runs.
 * Storage answers are passed through RhinoApp.RunScript before the call that shows the dialog, and
 * printed output is read back with HostFixture.Capture.
 */
using System;
using System.IO;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Rhino3D;
using RhinoCodePlatform.Rhino3D.Projects;
using RhinoCodePlatform.Rhino3D.Storages;
using Xunit;

namespace Tests;

[Collection("host")]
public sealed class EditorTests
{
  /// <summary>
  /// Base addresses of the two help sites; every expected link is built by appending a page name,
  /// so changing either prefix breaks all link assertions.
  /// </summary>
  const string Docs = "https://docs.example/api/rhinocommon/", Gh = "https://docs.example/api/grasshopper/html/";

  /// <summary>
  /// Rebuilt on each access by casting every platform editor library; indices used below are 0–3
  /// for the main RhinoCommon, Grasshopper, GH_IO and Eto assemblies and 4–6 for the
  /// previous-version packages.
  /// </summary>
  static AssemblyEditorLibrary[] Libraries => Rhino3DPlatform.Instance.EditorLibraries.Cast<AssemblyEditorLibrary>().ToArray();

  static string Link(int library, string name)
  {
    // The name doubles as the failure message, so a name the library cannot resolve fails the test
    // here.
    Assert.True(Libraries[library].TryGetUri(name, out var uris), name);
    // Only the light-theme link is returned; null when the library gives none.
    return uris.Light?.ToString();
  }

  [Fact]
  public void Editor_libraries_cover_main_assemblies_then_installed_previous_packages()
  {
    // Main assemblies come first, then the three copied by HostFixture.Install into the run's own
    // NuGet folder, which are the only ones flagged as previous.
    Assert.Equal(["RhinoCommon.dll", "Grasshopper.dll", "GH_IO.dll", "Eto.dll", "RhinoCommon.dll", "Grasshopper.dll", "GH_IO.dll"],
      Libraries.Select(l => Path.GetFileName(l.Location)));
    Assert.Equal([false, false, false, false, true, true, true], Libraries.Select(l => l.IsPrevious));
    Assert.True(Libraries[0].TryGetUri("Rhino.RhinoApp.WriteLine(System.String)", out var uris));
    // The light and dark links differ only by the extra dark flag in the query.
    Assert.Equal((Docs + "rhino.rhinoapp/writeline?plain=true", Docs + "rhino.rhinoapp/writeline?plain=true&dark=true"), (uris.Light.ToString(), uris.Dark.ToString()));
    // Index 5 is the previous-version Grasshopper library, so links resolve through installed
    // packages too.
    Assert.Equal(Gh + "M_Grasshopper_Kernel_GH_Document_NewSolution.htm", Link(5, "Grasshopper.Kernel.GH_Document.NewSolution(System.Boolean)"));
  }

  [Fact]
  public void Help_links_follow_the_docify_and_sandcastle_rules()
  {
    // A constructor maps to a page named after its type; a bare namespace gets no link from this
    // library.
    Assert.Equal(Docs + "rhino.geometry.point3d/point3d?plain=true", Link(0, "Rhino.Geometry.Point3d..ctor(System.Double,System.Double,System.Double)"));
    Assert.Null(Link(0, "Rhino.Geometry"));
    // GH_IO namespaces, by contrast, get an N_ page.
    Assert.Equal(Gh + "N_GH_IO_Serialization.htm", Link(2, "GH_IO.Serialization"));
    Assert.Equal(Gh + "M_GH_IO_Serialization_GH_Chunk_FindChunk.htm", Link(2, "GH_IO.Serialization.GH_Chunk.FindChunk(System.String)"));
    // The second overload of a method gets a _1 suffix on its page name.
    Assert.Equal(Gh + "M_GH_IO_Serialization_GH_Chunk_FindChunk_1.htm", Link(2, "GH_IO.Serialization.GH_Chunk.FindChunk(System.String,System.Int32)"));
    Assert.Equal(Gh + "M_GH_IO_Serialization_GH_Archive__ctor.htm", Link(2, "GH_IO.Serialization.GH_Archive..ctor()"));
    // The '+' of a nested type becomes an underscore in the page name.
    Assert.Equal("https://pages.picoe.ca/docs/api/html/T_Eto_Forms_Button_IHandler.htm", Link(3, "Eto.Forms.Button+IHandler"));
  }

  /// <summary>
  /// Each edit panel is a TableLayout with a label in cell 0 and the editing control in cell 1;
  /// rows are addressed by index, so reordering rows breaks these casts.
  /// </summary>
  static Control Cell(IEditContext context, int row) => ((TableLayout)context.GetWidget()).Rows[row].Cells[1].Control;

  [Fact]
  public void Command_edits_are_validated_and_applied()
  {
    var project = new Rhino3DProject();
    // Starting as Hidden proves that the kind drop-down shows the command's current kind.
    var command = new Rhino3DCommandEditable(LanguageSpec.Python3, "Second") { Kind = Rhino3DCommandKind.Hidden };
    project.Add(new Rhino3DCommandEditable(LanguageSpec.Python3, "First"));
    project.Add(command);
    using var context = Rhino3DProjectServer.Instance.CreateEditContext(project, command);
    // Rows 1–4 are name, kind, help link and exclude.
    var (name, kind, help, exclude) = ((TextBox)Cell(context, 1), (DropDown)Cell(context, 2), (TextBox)Cell(context, 3), (CheckBox)Cell(context, 4));
    int edited = 0;
    // Counting Edited events shows that applying several field changes raises a single event.
    command.Edited += (s, e) => edited++;
    Assert.Equal("hidden", kind.SelectedKey);

    // "First" is already taken by the other command in the project.
    name.Text = "First";
    Assert.Equal("Command with same name already exists", context.Result.Message);
    // A leading digit, a space and an empty name each fail validation.
    foreach (var bad in new[] { "1st", "Two words", "" })
    {
      name.Text = bad;
      Assert.False(context.Result.Success, bad);
    }
    name.Text = "Renamed";
    help.Text = "not a url";
    Assert.False(context.Result.Success);
    help.Text = "https://example.com/help";
    Assert.True(context.Result.Success);
    // Combined kinds are keyed with '&' and applied as the matching flag combination.
    kind.SelectedKey = "transparent&hidden";
    context.ApplyEdits();
    Assert.Equal(("Renamed", Rhino3DCommandKind.Transparent | Rhino3DCommandKind.Hidden, "https://example.com/help", false, 1),
      (command.Title, command.Kind, command.HelpURL.Light.ToString(), command.IsExcluded, edited));

    // Excluding a command disables its name and kind fields.
    exclude.Checked = true;
    Assert.False(name.Enabled || kind.Enabled);
    context.ApplyEdits();
    Assert.True(command.IsExcluded);
  }

  [Fact]
  public void Code_of_a_language_that_cannot_run_is_not_edited()
  {
    var project = new Rhino3DProject();
    var notes = new Rhino3DCommandEditable(LanguageSpec.Markdown, "Notes");
    project.Add(notes);
    using var context = Rhino3DProjectServer.Instance.CreateEditContext(project, notes);
    ((TextBox)Cell(context, 1)).Text = "Renamed";
    context.ApplyEdits();
    Assert.Equal("Notes", notes.Title);
  }

  [Fact]
  public void Component_edits_offer_sub_categories_and_apply_exposure_or_exclusion()
  {
    var project = new Rhino3DProject();
    var component = new Rhino3DComponentEditable(LanguageSpec.Python3, "Smooth") { Nickname = "S", SubCategory = "Curves", ScriptExposure = ScriptExposure.Level2 };
    project.Add(component);
    // A second component in another sub-category, so the combo box lists both, in order.
    project.Add(new Rhino3DComponentEditable(LanguageSpec.Python3, "Weld") { SubCategory = "Meshes" });
    using var context = Rhino3DProjectServer.Instance.CreateEditContext(project, component);
    var (name, nickname, subcategory, exposure, exclude) =
      ((TextBox)Cell(context, 1), (TextBox)Cell(context, 2), (ComboBox)Cell(context, 4), (DropDown)Cell(context, 5), (CheckBox)Cell(context, 6));
    Assert.Equal(["Curves", "Meshes"], subcategory.Items.Select(i => i.Text));
    Assert.Equal("Level2", exposure.SelectedKey);

    // With both fields empty, the name error is the one reported.
    nickname.Text = "";
    Assert.Equal("Component nickname is required", context.Result.Message);
    name.Text = "";
    Assert.Equal("Component name is required", context.Result.Message);
    (name.Text, nickname.Text, exposure.SelectedKey) = ("Smoother", "Sm", "Legacy");
    context.ApplyEdits();
    Assert.Equal(("Smoother", "Sm", ScriptExposure.Unrestricted), (component.Title, component.Nickname, component.ScriptExposure));

    exclude.Checked = true;
    // Checking exclude resets the exposure drop-down to Level1 and disables it; applying then
    // stores Excluded.
    Assert.Equal("Level1", exposure.SelectedKey);
    Assert.False(exposure.Enabled || name.Enabled);
    context.ApplyEdits();
    Assert.Equal(ScriptExposure.Excluded, component.ScriptExposure);
  }

  [Fact]
  public void Local_drive_gives_what_the_user_picked_and_remembers_the_filter()
  {
    var site = RhinoCode.StorageSites.OfType<EtoFileStorageSite>().Single();
    var context = site.Open(new Panel(), StorageSiteTheme.Light);
    // Only a and b are written; c does not exist yet and is used as the save target.
    var (a, b, c) = (Path.Combine(HostFixture.Root, "a.py"), Path.Combine(HostFixture.Root, "b.txt"), Path.Combine(HostFixture.Root, "c.py"));
    File.WriteAllText(a, "a");
    File.WriteAllText(b, "b");
    var (python, text) = (new StorageExtensionFilter("Python", "py"), new StorageExtensionFilter("Text", "txt"));
    // Passes the answer, then calls show and asserts it returned something; the result is what was
    // printed meanwhile.
    string Pick(string answer, Func<object> show) => HostFixture.Capture(() => { RhinoApp.RunScript(answer, false); Assert.NotNull(show()); });

    // The printed filter list follows the given order and marks the first filter with '*'.
    Assert.Contains("*Python | Text", Pick(a, () => context.Load([python, text], "Open")));
    Assert.Contains("Text | *Python", Pick(b, () => context.Load([text, python], "Open")));
    RhinoApp.RunScript(a, false);
    Assert.Equal(new Uri(a), context.Load(text, "Open").Uri);
    // Several picked paths are passed joined by ';'.
    RhinoApp.RunScript($"{a};{b}", false);
    Assert.Equal([new Uri(a), new Uri(b)], context.LoadMany("Open many").Select(s => s.Uri));
    // An empty answer means nothing was picked, so Load returns null.
    RhinoApp.RunScript("", false);
    Assert.Null(context.Load("Open"));

    RhinoApp.RunScript(c, false);
    Assert.Equal(new Uri(c), context.Store("Save", "c").Uri);
    var locked = new StorageExtensionFilter("Locked", "lck") { IsReadOnly = true };
    // A read-only filter passed on its own makes Store throw.
    Assert.Equal("Storage filter is ReadOnly", Assert.Throws<Exception>(() => context.Store(locked, "Save", "c")).Message);
    // In a list, read-only filters are left out of what the dialog prints.
    Assert.DoesNotContain("Locked", Pick(c, () => context.Store([locked, python], "Save", "c")));

    RhinoApp.RunScript(HostFixture.Root, false);
    Assert.Equal(new Uri(HostFixture.Root), context.GetPath("Folder"));
  }
}
