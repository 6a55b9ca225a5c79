// Stand-in for the host's views and viewports (RhinoCommon); nothing is drawn; not the real host.
namespace Rhino.Display;

/// <summary>The views of a document.</summary>
public sealed class ViewTable
{
  /// <summary>The active view.</summary>
  public RhinoView ActiveView { get; } = new();

  /// <summary>Whether redraws are enabled.</summary>
  public bool RedrawEnabled { get; set; } = true;

  /// <summary>Redraws the views; counted in <see cref="RedrawCount"/> (nothing is drawn headless).</summary>
  public void Redraw() => RedrawCount++;

  /// <summary>How many times the views were redrawn.</summary>
  public int RedrawCount { get; private set; }
}

/// <summary>A view of a document.</summary>
public sealed class RhinoView
{
  /// <summary>The view's main viewport.</summary>
  public RhinoViewport MainViewport { get; } = new("Perspective");
}

/// <summary>A viewport of a view.</summary>
public sealed class RhinoViewport
{
  internal RhinoViewport(string name) => Name = name;

  /// <summary>Viewport name.</summary>
  public string Name { get; }
}
