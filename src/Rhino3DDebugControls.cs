/*
 * Lets a paused debug session be resumed from Rhino's command line. Pause shows a step-action
 * prompt on the UI thread and blocks until an option is picked, while Proceed lets other code
 * answer that prompt by storing an action and scripting the prompt's Proceed option, which then
 * returns the stored action.
 */
using System;
using Eto.Forms;
using Rhino;
using Rhino.Input.Custom;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D;

sealed class Rhino3DDebugControls : DebugControls
{
  private readonly object _actionLock = new object();
  private DebugAction? _action;

  public override DebugAction Pause()
  {
    // Cleared first so that a Proceed typed before any action is supplied is ignored and the
    // prompt keeps waiting.
    lock (_actionLock)
      _action = null;

    var action = Application.Instance.Invoke
      (() => AskForOptionsOnRhinoPrompt());

    lock (_actionLock)
      _action = action;

    return _action.Value;
  }

  public override void Proceed(DebugAction action)
  {
    _action = action;
    // The scripted Proceed selects the open prompt's Proceed option, which returns the action just
    // stored.
    RhinoApp.RunScript("Proceed", false);
  }

  DebugAction AskForOptionsOnRhinoPrompt()
  {
    RhinoApp.Wait();
    using var go = new GetOption();
    go.EnableTransparentCommands(false);
    go.SetCommandPrompt(Localization.LocalizeString("Select Action", 543));
    int proceed = go.AddOption("Proceed", "P", true);
    int Continue = go.AddOption(Localization.LocalizeString("Continue", 544));
    int stepIn = go.AddOption(Localization.LocalizeString("StepIn", 546));
    int stepOver = go.AddOption(Localization.LocalizeString("StepOver", 545));
    int stepOut = go.AddOption(Localization.LocalizeString("StepOut", 547));
    int runToEnd = go.AddOption(Localization.LocalizeCommandOptionName("RunToEnd", 12));
    int stop = go.AddOption(Localization.LocalizeString("Stop", 548));

    // Results other than an option, such as a cancel, are ignored and the prompt is shown again.
    for (;;)
    {
      var res = go.Get();

      if (res == Rhino.Input.GetResult.Option)
      {
        int index = go.Option().Index;

        if (proceed == index)
        {
          if (!_action.HasValue) continue;
          return _action.Value;
        }
        else if (Continue == index)
          return DebugAction.Continue;
        else if (stepIn == index)
          return DebugAction.StepIn;
        else if (stepOver == index)
          return DebugAction.StepOver;
        else if (stepOut == index)
          return DebugAction.StepOut;
        else if (runToEnd == index)
          return DebugAction.RunToEnd;
        else if (stop == index)
          return DebugAction.Stop;
      }
    }
  }
}
