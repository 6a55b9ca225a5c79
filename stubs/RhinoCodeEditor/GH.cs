// Stand-in for the node editor's script component parts (RhinoCodePlatform.GH); not the real platform part.
namespace RhinoCodePlatform.GH;

/// <summary>Where a script component shows in the node editor's toolbar.</summary>
public enum ScriptExposure { Unrestricted, Level1, Level2, Level3, Level4, Excluded }

/// <summary>A script component stored in a project archive.</summary>
public interface IScriptArchive
{
  /// <summary>Toolbar sub-category of the component.</summary>
  string SubCategory { get; }
}
