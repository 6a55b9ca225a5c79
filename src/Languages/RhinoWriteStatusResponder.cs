/*
 * Writes each language load and status update to the Rhino command line with a percentage, instead
 * of using a meter. Complete load reports are skipped. Status changes are always printed,
 * including on completion.
 */
using Rhino;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Languages;

public sealed class RhinoWriteStatusResponder : ProgressStatusResponder
{
  private static readonly string s_message = Localization.LocalizeString("Initializing Scripting Languages", 9);

  public override void LoadProgressChanged(LanguageLoadProgressReport report)
  {
    if (report.IsComplete) return;

    int progressInt = System.Convert.ToInt32(report.Value * 100);
    string msg = RhinoProgressBarLanguageLoadReporter.GetLoadReportMessage(report);
    RhinoApp.WriteLine($"{msg} ({progressInt}%)");
  }

  public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
  {
    string msg = language.Status.Progress.Message;
    int progressInt = System.Convert.ToInt32(language.Status.Progress.Value * 100);
    RhinoApp.WriteLine($"{s_message} ({progressInt}%): {msg}");
  }
}
