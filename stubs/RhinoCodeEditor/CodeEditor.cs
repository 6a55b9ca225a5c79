// Stand-in for the script editor's entry (RhinoCodeEditor): theme and settings kept in memory; not the real editor.
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Languages;
using IOPath = System.IO.Path;

namespace RhinoCodeEditor;

/// <summary>The editor's global state.</summary>
public static class CodeEditor
{
  /// <summary>Theme the editor draws with; the host sets its own.</summary>
  public static EditorTheme ActiveTheme { get; set; }

  /// <summary>Settings as the editor's settings page would set them.</summary>
  public static EditorConfigs Configs { get; } = new();
}

/// <summary>An editor colour theme.</summary>
public abstract class EditorTheme
{
  public abstract string Name { get; }
}

/// <summary>A search path entry of the editor settings.</summary>
public sealed class SearchPath(string path)
{
  public string Path { get; } = path;
}

/// <summary>Editor settings: host culture and per-language search paths.</summary>
public sealed class EditorConfigs
{
  private readonly object m_lock = new();
  private readonly List<(LanguageSpec Spec, string[] Paths)> m_searchPaths = [];
  private bool m_useHostCulture = true;

  /// <summary>Whether runtimes use the host's culture (default true).</summary>
  public bool GetUseHostCultureOrDefault() => m_useHostCulture;
  public void SetUseHostCulture(bool value) => m_useHostCulture = value;

  /// <summary>Sets the search paths of a language spec; relative ones are kept relative.</summary>
  public void SetSearchPaths(LanguageSpec spec, IEnumerable<string> paths)
  {
    lock (m_lock)
    {
      m_searchPaths.RemoveAll(e => e.Spec.Equals(spec));
      m_searchPaths.Add((spec, paths.ToArray()));
    }
  }

  /// <summary>Absolute search paths set for specs matching <paramref name="spec"/>.</summary>
  public IEnumerable<SearchPath> GetSearchPaths(LanguageSpec spec) =>
    Find(spec).Where(IOPath.IsPathRooted).Select(p => new SearchPath(p));

  /// <summary>Relative search paths set for specs matching <paramref name="spec"/>, resolved against <paramref name="root"/>.</summary>
  public IEnumerable<SearchPath> GetSearchPaths(LanguageSpec spec, string root) =>
    Find(spec).Where(p => !IOPath.IsPathRooted(p)).Select(p => new SearchPath(IOPath.GetFullPath(IOPath.Combine(root, p))));

  private string[] Find(LanguageSpec spec)
  {
    lock (m_lock)
      return m_searchPaths.Where(e => e.Spec.Matches(spec)).SelectMany(e => e.Paths).ToArray();
  }
}
