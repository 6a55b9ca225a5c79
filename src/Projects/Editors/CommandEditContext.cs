/*
 * Builds the property panel for a Rhino command in a project: icon, name, command kind, help URL
 * and an exclude switch. Controls start from the editable command. Each name, kind or URL change
 * recomputes the panel Result from the name and URL validators and raises OnEdited. ApplyEdits
 * writes the control values back only when the name is valid and the command's language can
 * execute. Checking Exclude disables the icon, name and kind controls, but not the help URL box.
 */
using System;
using System.Linq;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodePlatform.Projects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Projects.Editors;

/// <inheritdoc />
internal sealed class CommandEditContext : BaseEditContext<Rhino3DCommandEditable>
{
  private readonly TableLayout _layout;
  private readonly CheckBox _exclude;
  private readonly SVGSelector _svgSelector;
  private readonly NameBox _nameBox;
  private readonly DropDown _kindSelector;
  private readonly HelpUrlBox _helpUrlBox;
  /// <summary>
  /// Set once in the constructor; when true, ApplyEdits writes nothing back.
  /// </summary>
  private readonly bool _unsupported;

  public CommandEditContext(Rhino3DProject project, Rhino3DCommandEditable command) : base(command)
  {
    _exclude = new CheckBox { Text = Localization.LocalizeString("Exclude", 16), Checked = command.IsExcluded };
    _svgSelector = new SVGSelector { Svgs = command.Image };
    _nameBox = new NameBox(project, command);
    _kindSelector = new DropDown();
    _kindSelector.Items.Add(Localization.LocalizeString("Normal", 17), "normal");
    _kindSelector.Items.Add(Localization.LocalizeString("Hidden", 18), "hidden");
    _kindSelector.Items.Add(Localization.LocalizeString("Transparent", 21), "transparent");
    _kindSelector.Items.Add(Localization.LocalizeString("Transparent & Hidden", 22), "transparent&hidden");
    // Kind is a flag set: Transparent plus Hidden has its own key, and any other combination shows
    // as normal.
    _kindSelector.SelectedKey = command.Kind switch
    {
      Rhino3DCommandKind.Hidden => "hidden",
      Rhino3DCommandKind.Transparent => "transparent",
      Rhino3DCommandKind.Transparent | Rhino3DCommandKind.Hidden => "transparent&hidden",
      _ => "normal"
    };
    // Only the light entry of the help URL set is shown; a missing URL leaves the box empty.
    _helpUrlBox = new HelpUrlBox { Text = command.HelpURL?.Light?.ToString() ?? string.Empty };
    // Only a code of an executable language can become a command.
    _unsupported = !(RhinoCode.Languages.TryGetCapabilities(command.LanguageSpec, out var caps) && caps.CanExecute);

    _layout = new TableLayout { Spacing = new Eto.Drawing.Size(4, 4) };
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Icon", 30) }, _svgSelector));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Name", 32) }, _nameBox));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Kind", 33) }, _kindSelector));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Help URL", 34) }, _helpUrlBox));
    // The null first cell leaves the label column empty so the checkbox lines up with the other
    // controls.
    _layout.Rows.Add(new TableRow(null, _exclude));

    _exclude.CheckedChanged += OnExcludeChanged;
    _nameBox.TextChanged += OnCommandEdited;
    _kindSelector.SelectedIndexChanged += OnCommandEdited;
    _helpUrlBox.TextChanged += OnCommandEdited;
    // Applies the disabled state at once if the command starts out excluded.
    SetExcludeState();
  }

  /// <inheritdoc />
  public override Control GetWidget() { return _layout; }

  /// <inheritdoc />
  public override void ApplyEdits()
  {
    // Name validity and language support gate every write. The help URL result is not checked
    // here: a text that ToUri cannot convert just leaves HelpURL unchanged.
    if (_nameBox.Result.Success && !_unsupported)
    {
      string title = _nameBox.Text;
      Rhino3DCommandKind kind = Rhino3DCommandKind.Normal;
      // A null or unknown key keeps the Normal default.
      switch (_kindSelector.SelectedKey)
      {
        case "normal": kind = Rhino3DCommandKind.Normal; break;
        case "hidden": kind = Rhino3DCommandKind.Hidden; break;
        case "transparent": kind = Rhino3DCommandKind.Transparent; break;
        case "transparent&hidden": kind = Rhino3DCommandKind.Transparent | Rhino3DCommandKind.Hidden; break;
      }

      Uri? helpUrl = _helpUrlBox.Text.ToUri();
      if (helpUrl is not null)
        m_code.HelpURL = new UriSet(helpUrl, helpUrl);

      m_code.Title = title;
      m_code.Image = _svgSelector.Svgs;
      m_code.Kind = kind;
      // Exclusion counts only from an enabled checkbox whose nullable Checked is exactly true.
      m_code.IsExcluded = _exclude.Enabled && _exclude.Checked == true;
      m_code.OnEdited();
    }
  }

  /// <inheritdoc />
  protected override void Dispose(bool disposing)
  {
    if (disposing)
      _layout.Dispose();
    base.Dispose(disposing);
  }

  private void OnExcludeChanged(object sender, EventArgs e)
  {
    SetExcludeState();
  }

  private void SetExcludeState()
  {
    // Checked is bool?, so an indeterminate box counts as not excluded and keeps the controls
    // enabled.
    var state = _exclude.Checked != true;
    _svgSelector.Enabled = state;
    _nameBox.Enabled = state;
    _kindSelector.Enabled = state;
  }

  private void OnCommandEdited(object? sender, EventArgs args)
  {
    // The name error takes priority over a URL error; only one message is reported.
    if (_nameBox.Result.Success)
    {
      if (_helpUrlBox.Result.Success)
        Result = Result.Ok;
      else
        Result = Result.Fail(_helpUrlBox.Result.Message);
    }
    else
    {
      Result = Result.Fail(_nameBox.Result.Message);
    }

    // Raised on failure too, so listeners see the new Result.
    OnEdited();
  }

  #region inner types

  private sealed class NameBox : ValidatedTextBox
  {
    /// <summary>
    /// Titles of the project's other codes, taken as a snapshot in the constructor.
    /// </summary>
    private readonly string[] _invalids = [];

    public NameBox(Rhino3DProject project, Rhino3DProjectCode code)
    {
      Text = code.Title;
      ToolTip = Localization.LocalizeString("Enter Rhino command name", 13);
      // The edited code is left out by Id, so its own current title does not clash with itself.
      // Codes added later are not seen.
      _invalids = project.GetCodes()
                         .Where(c => c.Id != code.Id)
                         .Select(c => c.Title)
                         .ToArray();
    }

    /// <summary>
    /// Failure is reported by throwing. The checks run in order (empty, Rhino command-name rules,
    /// then duplicates), so the first failing one decides the message. Contains uses case-sensitive
    /// equality, so "Foo" does not clash with "foo".
    /// </summary>
    public override void Validate()
    {
      if (string.IsNullOrEmpty(Text))
        throw new Exception(Localization.LocalizeString("Command name is required", 3));

      Rhino3DCommand.ValidateCommandName(Text);

      if (_invalids.Contains(Text))
        throw new Exception(Localization.LocalizeString("Command with same name already exists", 14));
    }
  }

  private sealed class HelpUrlBox : ValidatedUrlBox
  {
  }
  #endregion
}
