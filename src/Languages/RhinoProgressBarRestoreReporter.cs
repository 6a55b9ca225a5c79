/*
 * Reports package-restore progress for a script run, either as command-line text or on a
 * status-bar progress meter. The meter position does not follow the report's value: a counter
 * starts at 50, moves up one per report, is capped at 100 and goes back to 50 on completion. Meter
 * work is passed to the UI thread through Application.Invoke.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Languages;

public sealed class RhinoProgressBarRestoreReporter : ContextProgressReporter
{
  private const int START = 50;
  private const int END = 100;
  private static readonly string s_defaultMessage = Localization.LocalizeString("Restoring Script Packages", 31);
  /// <summary>
  /// Drives both the show-or-update choice and the meter position; START means no meter is shown
  /// yet. Example: the first report shows the meter and moves to 51, the next updates it at 51, and
  /// after about 50 reports it stays at 100.
  /// </summary>
  private int _offset = START;

  public RhinoProgressBarRestoreReporter() : base(false)
  { }

  public override void Report(ProgressReport report)
  {
    if (IsSilent(report))
      return;

    // In console mode only the message is printed; the counter does not move and no meter appears.
    if (RhinoCode.ReportProgressToConsole)
    {
      Rhino.RhinoApp.WriteLine(report.Message);
      return;
    }
    
    // These calls should run in the UI thread.
    Application.Instance?.Invoke(() =>
                       {
                         if (report.IsComplete)
                         {
                           // Resetting before hiding makes the next restore start again with
                           // ShowProgressMeter.
                           _offset = START;
                           StatusBar.HideProgressMeter();
                           return;
                         }
                       
                         // A blank or whitespace message falls back to the localized default text.
                         string message = string.IsNullOrWhiteSpace(report.Message) ? s_defaultMessage : report.Message;
                       
                         if (START == _offset)
                           StatusBar.ShowProgressMeter(0, END, message, true, false);
                         else
                           StatusBar.UpdateProgressMeter(message, _offset, true);
                         Application.Instance.RunIteration();

                         _offset++;
                         // The clamp holds the position at END, so a long restore stays at a full
                         // bar instead of passing the meter range.
                         _offset = _offset >= END ? END : _offset;
                       });
  }
}
