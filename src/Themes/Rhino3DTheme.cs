using RhinoCodeEditor;

namespace RhinoCodePlatform.Themes;

/// <summary>
/// The editor theme of the Rhino 3D platform.
/// </summary>
public sealed class Rhino3DTheme : EditorTheme
{
  public override string Name => "Rhino 3D";
}
