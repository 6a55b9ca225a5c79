/*
 * Shows language-loading progress on Rhino's status-bar progress meter and builds a readable label
 * for each load report. The constructor opens the meter on a 0 to 100 range with a generic loading
 * message. LoadProgressChanged updates the meter from each report and hides it once a report is
 * complete. GetLoadReportMessage is static and is also used by the other responders in this
 * namespace.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Languages;

public class RhinoProgressBarLanguageLoadReporter : LanguageRegistry.ILanguageLoadReporter
{
  private static readonly string s_message = Localization.LocalizeString("Loading", 10);

  public static string GetLoadReportMessage(LanguageLoadProgressReport report)
  {
    // A complete report has nothing left to label. The reporters here handle completion before
    // asking for text.
    if (report.IsComplete)
      return string.Empty;

    string name = report.Spec.ToString();
    // Friendly names replace the spec text only for this one developer taxon; any other spec keeps
    // its ToString text. Example: a C# spec with major version 12 yields "CSharp 12".
    if (report.Spec.Taxon.Developer == "teltera")
    {
      if (LanguageSpec.Python3.Matches(report.Spec))
        name = "Python 3";
      else if (LanguageSpec.Python2.Matches(report.Spec))
        name = "IronPython 2";
      else if (LanguageSpec.CSharp.Matches(report.Spec))
        name = $"CSharp {report.Spec.Version.Major}";
      else if (LanguageSpec.Markdown.Matches(report.Spec))
        name = "Markdown";
      else if (report.Spec.Taxon.Family == "grasshopper")
        name = $"Grasshopper {report.Spec.Version.Major}";
    }

    return s_message + " " + name;
  }

  public RhinoProgressBarLanguageLoadReporter()
  {
    StatusBar.ShowProgressMeter(0, 100, s_message, true, false);
    // Pumps one UI iteration so the meter is drawn before loading continues.
    Application.Instance.RunIteration();
  }

  public void LoadProgressChanged(LanguageLoadProgressReport report)
  {
    if (report.IsComplete)
    {
      StatusBar.HideProgressMeter();
      return;
    }
    
    // Value is treated as a fraction and scaled to the meter's 0..100 range. For example, 0.375
    // becomes 37.5, which Convert rounds to the even 38.
    int progressInt = System.Convert.ToInt32(report.Value * 100);
    StatusBar.UpdateProgressMeter(GetLoadReportMessage(report), progressInt, true);
    Application.Instance?.RunIteration();
  }
}
