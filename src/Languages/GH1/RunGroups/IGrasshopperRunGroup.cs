namespace RhinoCodePlatform.Rhino3D.Languages.GH1.RunGroups;

/// <summary>
/// A run group of a Grasshopper solution; the Grasshopper side hands such groups to the codes it runs.
/// </summary>
public interface IGrasshopperRunGroup
{
  /// <summary>
  /// The document scripts see as <c>ghdoc</c> while the group runs.
  /// </summary>
  object ProxyDocument { get; }
}
