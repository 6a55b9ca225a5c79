using System;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// A code of a <see cref="Rhino3DProject"/>, as its edit contexts read and write it.
/// </summary>
public abstract class Rhino3DProjectCode
{
  protected Rhino3DProjectCode(LanguageSpec languageSpec, string title)
  {
    LanguageSpec = languageSpec;
    Title = title;
  }

  public Guid Id { get; } = Guid.NewGuid();
  public string Title { get; set; }
  public UriSet Image { get; set; }
  public LanguageSpec LanguageSpec { get; }

  /// <summary>
  /// Raised once an edit context has written its edits into this code.
  /// </summary>
  public event EventHandler Edited;

  public void OnEdited() => Edited?.Invoke(this, EventArgs.Empty);
}
