using System;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// How a project command shows in the host; Hidden and Transparent combine.
/// </summary>
[Flags]
public enum Rhino3DCommandKind
{
  Normal = 0,
  Hidden = 1,
  Transparent = 2
}
