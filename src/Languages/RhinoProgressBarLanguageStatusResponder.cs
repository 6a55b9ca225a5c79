/*
 * Drives the status-bar meter for both language loading and later language status changes, reusing
 * the load reporter's label text. A flag records whether the meter is shown. This lets
 * StatusChanged reopen the meter after a completion hid it, without showing it again on every
 * update. A complete report of either kind hides the meter and clears the flag.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Languages;

public sealed class RhinoProgressBarLanguageStatusResponder : ProgressStatusResponder
{
  private static readonly string s_message = Localization.LocalizeString("Initializing Scripting Languages", 9);

  /// <summary>
  /// True between a ShowProgressMeter call and the next hide. EnsureProgressMeter and
  /// HideProgressMeter are its only writers.
  /// </summary>
  private bool _progressMeterIsActive;

  public RhinoProgressBarLanguageStatusResponder()
  {
    EnsureProgressMeter();
  }


  public override void LoadProgressChanged(LanguageLoadProgressReport report)
  {
    if (report.IsComplete)
    {
      // Goes through the private helper, not StatusBar directly, so the flag is cleared and a
      // later status change shows the meter again.
      HideProgressMeter();
      return;
    }

    int progressInt = System.Convert.ToInt32(report.Value * 100);
    StatusBar.UpdateProgressMeter(RhinoProgressBarLanguageLoadReporter.GetLoadReportMessage(report), progressInt, true);
    Application.Instance?.RunIteration();
  }

  public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
  {
    if (language.Status.IsComplete)
    {
      HideProgressMeter();
      return;
    }

    EnsureProgressMeter();

    // Scaled to 0..100 as in LoadProgressChanged, but the label comes from the language's own
    // status message.
    int progressInt = System.Convert.ToInt32(language.Status.Progress.Value * 100);
    StatusBar.UpdateProgressMeter(language.Status.Progress.Message, progressInt, true);
    Application.Instance?.RunIteration();
  }

  private void EnsureProgressMeter()
  {
    if (_progressMeterIsActive)
      return;

    _progressMeterIsActive = true;
    StatusBar.ShowProgressMeter(0, 100, s_message, true, false);
    Application.Instance?.RunIteration();
  }

  private void HideProgressMeter()
  {
    StatusBar.HideProgressMeter();
    _progressMeterIsActive = false;
  }
}
