// Stand-in for the host's UI services (RhinoCommon): localization, status bar, main window; not the real host.
using System;
using Eto.Forms;

namespace Rhino.UI;

/// <summary>Localization of UI strings; the stand-in has no translations.</summary>
public static class Localization
{
  /// <summary>Returns <paramref name="english"/>.</summary>
  public static string LocalizeString(string english, int contextId) => english;

  /// <summary>Returns <paramref name="english"/>.</summary>
  public static string LocalizeCommandOptionName(string english, int contextId) => english;
}

/// <summary>The status bar's progress meter; each change is printed as a line.</summary>
public static class StatusBar
{
  static bool s_shown;

  /// <summary>Shows the meter: prints <c>[progress] show lower..upper label</c>.</summary>
  public static void ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
  {
    s_shown = true;
    RhinoApp.WriteLine($"[progress] show {lowerLimit}..{upperLimit} {label}");
  }

  /// <summary>Moves the meter (to <paramref name="position"/>, or by it when not absolute): prints <c>[progress] position label</c>.</summary>
  public static void UpdateProgressMeter(string label, int position, bool absolute) =>
    RhinoApp.WriteLine($"[progress] {(absolute ? "" : "+")}{position} {label}");

  /// <summary>Hides the meter when shown: prints <c>[progress] hide</c>.</summary>
  public static void HideProgressMeter()
  {
    if (!s_shown) return;
    s_shown = false;
    RhinoApp.WriteLine("[progress] hide");
  }
}

/// <summary>The host's Eto application parts.</summary>
public static class RhinoEtoApp
{
  /// <summary>The host's main window (created when the host starts).</summary>
  public static Window MainWindow { get; internal set; }
}
