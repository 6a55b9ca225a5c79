// Stand-in for the host's application settings (RhinoCommon); not the real host.
namespace Rhino.ApplicationSettings;

/// <summary>Appearance settings.</summary>
public static class AppearanceSettings
{
  /// <summary>LCID of the host's interface language (English, 1033).</summary>
  public static int LanguageIdentifier => 1033;
}
