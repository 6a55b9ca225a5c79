// Stand-in for the host's command-line input results (RhinoCommon); not the real host.
namespace Rhino.Input;

/// <summary>What a get returned.</summary>
public enum GetResult
{
  /// <summary>The user cancelled (or typed something that is no option).</summary>
  Cancel,
  /// <summary>The user picked an option.</summary>
  Option,
}

/// <summary>Command-line get helpers.</summary>
public static class RhinoGet
{
  /// <summary>True while a get waits for the user.</summary>
  public static bool InGet(RhinoDoc doc) => RhinoApp.InCommand > 0;
}
