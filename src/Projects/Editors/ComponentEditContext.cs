/*
 * Builds the property panel for a Grasshopper script component in a Rhino project: icon, name,
 * nickname, description, sub-category, exposure level and an exclude switch. Exclusion is not
 * separate state but the Excluded exposure value: it is read from ScriptExposure when the panel
 * opens and written back into it on apply. Text and selection changes recompute Result from the
 * name and nickname validators and raise OnEdited. ApplyEdits writes everything back unless the
 * component's language cannot execute. The sub-category combo offers the component's own
 * sub-category plus those of the supplied scripts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1;
using Rhino.Runtime.Code;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Projects.Editors;

/// <inheritdoc />
internal sealed class ComponentEditContext : BaseEditContext<Rhino3DComponentEditable>
{
  private readonly TableLayout _layout;
  private readonly CheckBox _exclude;
  private readonly SVGSelector _svgSelector;
  private readonly NameBox _nameBox;
  private readonly NickNameBox _nickNameBox;
  private readonly DescriptionBox _descriptionBox;
  private readonly SubCategoryBox _subcategoryBox;
  private readonly DropDown _exposureSelector;
  private readonly bool _unsupported;

  public ComponentEditContext(Rhino3DComponentEditable component, IEnumerable<IScriptArchive> scripts) : base(component)
  {
    // Exclude comes from the exposure value itself, so an excluded component opens with the box
    // checked.
    _exclude = new CheckBox { Text = Localization.LocalizeString("Exclude", 16), Checked = component.ScriptExposure == ScriptExposure.Excluded };
    _svgSelector = new SVGSelector { Svgs = component.Image };
    _nameBox = new NameBox(component);
    _nickNameBox = new NickNameBox(component);
    _descriptionBox = new DescriptionBox(component);
    _subcategoryBox = new SubCategoryBox(component, scripts);
    _exposureSelector = new DropDown();
    // Each key is both the item's value and the string passed for localization.
    foreach (var key in new[] { "Level1", "Level2", "Level3", "Level4", "Legacy" })
      _exposureSelector.Items.Add(Localization.LocalizeString(key, 35), key);
    // Unrestricted appears as Legacy. Level1, Excluded and any other value fall to Level1.
    _exposureSelector.SelectedKey = component.ScriptExposure switch
    {
      ScriptExposure.Level2 => "Level2",
      ScriptExposure.Level3 => "Level3",
      ScriptExposure.Level4 => "Level4",
      ScriptExposure.Unrestricted => "Legacy",
      _ => "Level1"
    };
    // Only a code of an executable language can become a component.
    _unsupported = !(RhinoCode.Languages.TryGetCapabilities(component.LanguageSpec, out var caps) && caps.CanExecute);

    _layout = new TableLayout { Spacing = new Eto.Drawing.Size(4, 4) };
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Icon", 30) }, _svgSelector));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Name", 32) }, _nameBox));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Nickname", 36) }, _nickNameBox));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Description", 37) }, _descriptionBox));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Sub-category", 38) }, _subcategoryBox));
    _layout.Rows.Add(new TableRow(new Label { Text = Localization.LocalizeString("Exposure", 39) }, _exposureSelector));
    _layout.Rows.Add(new TableRow(null, _exclude));

    _exclude.CheckedChanged += OnExcludeChanged;
    _nameBox.TextChanged += OnCommandEdited;
    _nickNameBox.TextChanged += OnCommandEdited;
    _descriptionBox.TextChanged += OnCommandEdited;
    _subcategoryBox.TextChanged += OnCommandEdited;
    _exposureSelector.SelectedIndexChanged += OnCommandEdited;
    SetExcludeState();
  }

  /// <inheritdoc />
  public override Control GetWidget() { return _layout; }

  /// <inheritdoc />
  public override void ApplyEdits()
  {
    // Only language support gates the write; Result is not consulted here.
    if (_unsupported)
      return;

    m_code.Title = _nameBox.Text;
    m_code.Nickname = _nickNameBox.Text;
    m_code.Description = _descriptionBox.Text;
    m_code.SubCategory = _subcategoryBox.Text;

    ScriptExposure exposure = ScriptExposure.Level1;
    // Level1, a null selection or an unknown key keep the Level1 default.
    switch (_exposureSelector.SelectedKey)
    {
      case "Level2": exposure = ScriptExposure.Level2; break;
      case "Level3": exposure = ScriptExposure.Level3; break;
      case "Level4": exposure = ScriptExposure.Level4; break;
      case "Legacy": exposure = ScriptExposure.Unrestricted; break;
    }

    // Exclusion replaces whichever level is selected, so the stored exposure holds no level while
    // excluded.
    if (_exclude.Enabled && _exclude.Checked == true)
      exposure = ScriptExposure.Excluded;

    m_code.ScriptExposure = exposure;

    m_code.Image = _svgSelector.Svgs;
    m_code.OnEdited();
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
    // Checked is bool?, so only an explicit true disables the controls.
    var state = _exclude.Checked != true;
    _svgSelector.Enabled = state;
    _nameBox.Enabled = state;
    _nickNameBox.Enabled = state;
    _descriptionBox.Enabled = state;
    _subcategoryBox.Enabled = state;
    _exposureSelector.Enabled = state;

    // While excluded, the selection is reset to Level1. Unchecking later therefore leaves Level1
    // selected, not the earlier level.
    if (_exclude.Checked == true)
      _exposureSelector.SelectedKey = "Level1";

    // Keeps an enabled selector from showing no selection.
    if (_exposureSelector.Enabled && _exposureSelector.SelectedIndex < 0)
      _exposureSelector.SelectedKey = "Level1";

  }

  private void OnCommandEdited(object? sender, EventArgs args)
  {
    // The name is checked first, then the nickname. Description and sub-category never fail.
    if (!_nameBox.Result.Success)
      Result = Result.Fail(_nameBox.Result.Message);
    else if (!_nickNameBox.Result.Success)
      Result = Result.Fail(_nickNameBox.Result.Message);
    else
      Result = Result.Ok;

    OnEdited();
  }

  #region inner types

  private sealed class NameBox : ValidatedTextBox
  {
    public NameBox(Rhino3DComponentEditable component)
    {
      Text = component.Title;
      ToolTip = Localization.LocalizeString("Enter script component name", 24);
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(Text))
        throw new Exception(Localization.LocalizeString("Component name is required", 25));
    }
  }

  private sealed class NickNameBox : ValidatedTextBox
  {
    public NickNameBox(Rhino3DComponentEditable component)
    {
      Text = component.Nickname;
      ToolTip = Localization.LocalizeString("Enter script component nickname", 26);
    }

    public override void Validate()
    {
      if (string.IsNullOrEmpty(Text))
        throw new Exception(Localization.LocalizeString("Component nickname is required", 27));
    }
  }

  private sealed class DescriptionBox : ValidatedTextBox
  {
    public DescriptionBox(Rhino3DComponentEditable component)
    {
      Text = component.Description;
      ToolTip = Localization.LocalizeString("Enter script component description", 28);
      // A taller box for the description. Validate accepts any text, including empty.
      Height = 50;
    }

    public override void Validate()
    { }
  }

  private sealed class SubCategoryBox : ValidatedComboBox
  {
    public SubCategoryBox(Rhino3DComponentEditable component, IEnumerable<IScriptArchive> scripts)
    {
      // The set drops duplicates, so a sub-category shared by several scripts is listed once. The
      // component's own value goes in first.
      var subcats = new HashSet<string>() { component.SubCategory };
      try
      {
        // If enumerating the scripts fails, the error is logged and the items gathered so far are
        // kept.
        foreach (var script in scripts)
          subcats.Add(script.SubCategory);
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error reading available sub-categories | {e}");
      }

      // HashSet<string> compares case-sensitively by default, so "Mesh" and "mesh" appear as two
      // items.
      Items.AddRange(subcats.Select(sc => new ListItem() {Text = sc}));
      // Selects the first item in the set's enumeration order.
      SelectedIndex = 0;
      ToolTip = Localization.LocalizeString("Enter script component sub-category", 29);
    }

    protected override void Validate()
    { }
  }
  #endregion
}
