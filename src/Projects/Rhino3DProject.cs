using System.Collections.Generic;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// A project of commands and components.
/// </summary>
public sealed class Rhino3DProject
{
  readonly List<Rhino3DProjectCode> _codes = new();

  public void Add(Rhino3DProjectCode code) => _codes.Add(code);

  public IEnumerable<Rhino3DProjectCode> GetCodes() => _codes;
}
