using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// A project code that becomes a Grasshopper component.
/// </summary>
public sealed class Rhino3DComponentEditable(LanguageSpec languageSpec, string title) : Rhino3DProjectCode(languageSpec, title), IScriptArchive
{
  public string Nickname { get; set; }
  public string Description { get; set; }
  public string SubCategory { get; set; }
  public ScriptExposure ScriptExposure { get; set; } = ScriptExposure.Level1;
}
