// Stand-in for the host's per-plug-in settings (RhinoCommon), read from a plain file; not the real host.
using System;
using System.Collections.Generic;
using System.IO;

namespace Rhino;

/// <summary>A plug-in's settings: <c>Key=Value</c> lines of <c>user/settings/&lt;id&gt;.txt</c> in the data folder.</summary>
public sealed class PersistentSettings
{
  readonly Dictionary<string, string> m_values = new();

  /// <summary>The settings of a plug-in; null when it has none.</summary>
  public static PersistentSettings FromPlugInId(Guid pluginId)
  {
    var file = Path.Combine(RhinoApp.GetDataDirectory(true, false), "settings", pluginId + ".txt");
    if (!File.Exists(file)) return null;
    var settings = new PersistentSettings();
    foreach (var line in File.ReadAllLines(file))
      if (line.IndexOf('=') is var i and > 0)
        settings.m_values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
    return settings;
  }

  /// <summary>A boolean setting, or <paramref name="defaultValue"/> when absent or not a boolean.</summary>
  public bool GetBool(string key, bool defaultValue) =>
    m_values.TryGetValue(key, out var text) && bool.TryParse(text, out var value) ? value : defaultValue;

  /// <summary>A string setting, or <paramref name="defaultValue"/> when absent.</summary>
  public string GetString(string key, string defaultValue) =>
    m_values.TryGetValue(key, out var text) ? text : defaultValue;
}
