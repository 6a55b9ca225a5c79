using System.Linq;
using Rhino.Runtime.Code.Projects;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.Rhino3D.Projects.Editors;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// Serves the edit contexts of the codes of Rhino 3D projects.
/// </summary>
public sealed class Rhino3DProjectServer : IProjectServer
{
  public static Rhino3DProjectServer Instance { get; } = new();

  Rhino3DProjectServer() { }

  public string Id => "teltera.rhino3d.projects";

  /// <summary>
  /// The edit context of a command or a component of the project; null for any other code.
  /// </summary>
  public IEditContext CreateEditContext(Rhino3DProject project, Rhino3DProjectCode code) => code switch
  {
    Rhino3DCommandEditable command => new CommandEditContext(project, command),
    // The project's components offer the sub-categories already in use.
    Rhino3DComponentEditable component => new ComponentEditContext(component, project.GetCodes().OfType<Rhino3DComponentEditable>()),
    _ => null
  };
}
