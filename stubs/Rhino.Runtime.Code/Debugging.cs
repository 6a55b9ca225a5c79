// Stand-in for the scripting framework's debug controls (Rhino.Runtime.Code.Execution.Debugging); not the real framework.
namespace Rhino.Runtime.Code.Execution.Debugging;

/// <summary>What a paused debug session does next.</summary>
public enum DebugAction { Continue, StepIn, StepOver, StepOut, RunToEnd, Stop }

/// <summary>Asks the user what a paused script does next.</summary>
public interface IDebugControls
{
  /// <summary>Waits for the next action.</summary>
  DebugAction Pause();
  /// <summary>Supplies the action a waiting <see cref="Pause"/> returns.</summary>
  void Proceed(DebugAction action);
}

public abstract class DebugControls : IDebugControls
{
  public abstract DebugAction Pause();
  public abstract void Proceed(DebugAction action);
}
