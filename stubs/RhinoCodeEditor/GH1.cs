// Stand-in for the node editor (version 1) platform part (RhinoCodePlatform.GH1); not the real platform part.
namespace RhinoCodePlatform.GH1;

/// <summary>Names the node editor's version 1 language.</summary>
public static class Grasshopper1Spec
{
  /// <summary>Language taxon (any developer).</summary>
  public const string Taxon = "*.gh1.grasshopper";
  /// <summary>Language version.</summary>
  public const string Version = "1";
}
