// Stand-in for the script editor's input controls (RhinoCodeEditor.Controls), built on the real Eto controls.
using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;

namespace RhinoCodeEditor.Controls;

/// <summary>Picks the light and dark SVG icons of a code.</summary>
public class SVGSelector : Panel
{
  /// <summary>The selected icons.</summary>
  public UriSet Svgs { get; set; } = UriSet.Empty;
}

/// <summary>A text box that validates its text on each change, before the change's listeners run.</summary>
public abstract class ValidatedTextBox : TextBox
{
  /// <summary>Outcome of the last validation: Ok, or Fail with the message <see cref="Validate"/> threw.</summary>
  public Result Result { get; private set; } = Result.Ok;

  /// <summary>Throws when <see cref="TextBox.Text"/> is not valid.</summary>
  public abstract void Validate();

  protected override void OnTextChanged(EventArgs e)
  {
    Result = Check(Validate);
    base.OnTextChanged(e);
  }

  /// <summary>Ok when <paramref name="validate"/> returns, else Fail with the message it threw.</summary>
  internal static Result Check(Action validate)
  {
    try { validate(); return Result.Ok; }
    catch (Exception ex) { return Result.Fail(ex.Message); }
  }
}

/// <summary>Accepts empty text or an absolute URL.</summary>
public class ValidatedUrlBox : ValidatedTextBox
{
  public override void Validate()
  {
    if (!string.IsNullOrEmpty(Text) && !Uri.IsWellFormedUriString(Text, UriKind.Absolute))
      throw new Exception($"\"{Text}\" is not an absolute URL");
  }
}

/// <summary>A combo box that validates its text on each change, before the change's listeners run.</summary>
public abstract class ValidatedComboBox : ComboBox
{
  /// <summary>Outcome of the last validation: Ok, or Fail with the message <see cref="Validate"/> threw.</summary>
  public Result Result { get; private set; } = Result.Ok;

  /// <summary>Throws when <see cref="ComboBox.Text"/> is not valid.</summary>
  protected abstract void Validate();

  protected override void OnTextChanged(EventArgs e)
  {
    Result = ValidatedTextBox.Check(Validate);
    base.OnTextChanged(e);
  }
}
