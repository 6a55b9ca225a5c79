/*
 * Wraps a Rhino display viewport for the code platform and uses its name as the title.
 */
namespace RhinoCodePlatform.Rhino3D.Models;

using Rhino.Display;
using Rhino.Runtime.Code.Platform;

internal class Rhino3DViewport : DocumentViewport
{
  public RhinoViewport Viewport { get; }

  public Rhino3DViewport(RhinoViewport viewport)
  {
    Viewport = viewport;
  }

  public override string Title => Viewport.Name;
}
