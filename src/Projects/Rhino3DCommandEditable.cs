using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// A project code that becomes a host command.
/// </summary>
public sealed class Rhino3DCommandEditable(LanguageSpec languageSpec, string title) : Rhino3DProjectCode(languageSpec, title)
{
  public UriSet HelpURL { get; set; }
  public Rhino3DCommandKind Kind { get; set; } = Rhino3DCommandKind.Normal;
  public bool IsExcluded { get; set; }
}
