// Stand-in for the scripting framework's language registry and specifiers (Rhino.Runtime.Code.Languages); not the real framework.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages;

#region specifiers

/// <summary>Tells which language a file or text is in.</summary>
public interface ILanguageSpecifier
{
  LanguageSpec Spec { get; }
}

/// <summary>Specifies a language by file extension (without the dot).</summary>
public sealed class StorageExtensionLanguageSpecifier(string title, string extension, LanguageSpec spec) : ILanguageSpecifier
{
  public string Title { get; } = title;
  public string Extension { get; } = extension.TrimStart('.');
  public LanguageSpec Spec { get; } = spec;

  public static IEnumerable<ILanguageSpecifier> Python3Specifiers { get; } = new ILanguageSpecifier[]
  {
    new StorageExtensionLanguageSpecifier("Python 3 (*.py)", "py", LanguageSpec.Python3),
    new TextLineLanguageSpecifier(new Regex(@"^\s*#!\s*python\s*3\b"), LanguageSpec.Python3)
  };

  public static IEnumerable<ILanguageSpecifier> Python2Specifiers { get; } = new ILanguageSpecifier[]
  {
    new StorageExtensionLanguageSpecifier("IronPython 2 (*.py)", "py", LanguageSpec.Python2),
    new TextLineLanguageSpecifier(new Regex(@"^\s*#!\s*python\s*2\b"), LanguageSpec.Python2)
  };

  public static IEnumerable<ILanguageSpecifier> CSharpSpecifiers { get; } = new ILanguageSpecifier[]
  {
    new StorageExtensionLanguageSpecifier("C# (*.cs)", "cs", LanguageSpec.CSharp)
  };

  public static IEnumerable<ILanguageSpecifier> MarkdownSpecifiers { get; } = new ILanguageSpecifier[]
  {
    new StorageExtensionLanguageSpecifier("Markdown (*.md)", "md", LanguageSpec.Markdown)
  };

  internal bool Matches(string extension) => string.Equals(Extension, extension, StringComparison.OrdinalIgnoreCase);
}

/// <summary>Specifies a language by a line of its text matching <see cref="Regex"/>.</summary>
public sealed class TextLineLanguageSpecifier(Regex regex, LanguageSpec spec) : ILanguageSpecifier
{
  public Regex Regex { get; } = regex;
  public LanguageSpec Spec { get; } = spec;
}

#endregion

#region load reports

/// <summary>Load progress of one language: started (value 0) and completed (<see cref="IsComplete"/>).</summary>
public sealed class LanguageLoadProgressReport(LanguageSpec spec, double value, bool isComplete)
{
  public LanguageSpec Spec { get; } = spec;
  public double Value { get; } = value;
  public bool IsComplete { get; } = isComplete;
}

/// <summary>Base of responders that wait for languages, synchronously or not.</summary>
public abstract class ProgressStatusResponder : IProgressWaitStateResponder, IProgressWaitStateResponderAsync
{
  public abstract void LoadProgressChanged(LanguageLoadProgressReport report);
  public abstract void StatusChanged(ILanguage language, ProgressChangedEventArgs args);

  Task IProgressWaitStateResponderAsync.LoadProgressChangedAsync(LanguageLoadProgressReport report)
  {
    LoadProgressChanged(report);
    return Task.CompletedTask;
  }

  Task IProgressWaitStateResponderAsync.StatusChangedAsync(ILanguage language, ProgressChangedEventArgs args)
  {
    StatusChanged(language, args);
    return Task.CompletedTask;
  }
}

#endregion

/// <summary>
/// Registered languages. A language is created by its factory and loaded (<see cref="Language.Load"/>) lazily,
/// once, on the thread that first asks for it; other threads asking meanwhile wait for that load.
/// </summary>
public sealed class LanguageRegistry
{
  /// <summary>Receives load reports of the languages a query loads.</summary>
  public interface ILanguageLoadReporter
  {
    void LoadProgressChanged(LanguageLoadProgressReport report);
  }

  sealed class Entry(LanguageSpec spec, ILanguageSpecifier[] specifiers, LanguageCapabilities caps, Func<ILanguage> factory)
  {
    public readonly LanguageSpec Spec = spec;
    public readonly ILanguageSpecifier[] Specifiers = specifiers;
    public readonly LanguageCapabilities Capabilities = caps;
    public readonly Func<ILanguage> Factory = factory;
    public ILanguage Language;
    public bool Loading, Loaded, Failed;
  }

  readonly List<Entry> m_entries = new();

  #region registration

  /// <summary>Registers an executable language, editable as text. False when the spec is already registered.</summary>
  public bool Register(LanguageSpec spec, IEnumerable<ILanguageSpecifier> specifiers, Func<ILanguage> factory) =>
    Register(spec, specifiers, LanguageCapabilities.Execution.EditableWith(EditorKind.Text), factory);

  /// <summary>Registers a language. False when the spec is already registered.</summary>
  public bool Register(LanguageSpec spec, IEnumerable<ILanguageSpecifier> specifiers, LanguageCapabilities caps, Func<ILanguage> factory)
  {
    lock (m_entries)
    {
      if (m_entries.Any(e => e.Spec.Equals(spec)))
        return false;
      m_entries.Add(new Entry(spec, (specifiers ?? []).ToArray(), caps, factory));
      return true;
    }
  }

  public void RegisterPlainText() => RegisterText("text", "Plain Text", "txt");
  public void RegisterJson() => RegisterText("json", "JSON", "json");
  public void RegisterYaml() => RegisterText("yaml", "YAML", "yaml", "yml");
  public void RegisterGitDotFile() => RegisterText("gitdotfile", "Git File", "gitignore", "gitattributes", "gitmodules");

  void RegisterText(string family, string title, params string[] extensions)
  {
    var spec = new LanguageSpec($"teltera.rhinocode.{family}", "1");
    Register(spec, extensions.Select(x => new StorageExtensionLanguageSpecifier($"{title} (*.{x})", x, spec)),
      LanguageCapabilities.NonExecutableText, () => new TextLanguage(spec));
  }

  /// <summary>Capabilities a language was registered with (known before it loads).</summary>
  public bool TryGetCapabilities(LanguageSpec spec, out LanguageCapabilities caps)
  {
    caps = Matching(spec).FirstOrDefault()?.Capabilities;
    return caps is not null;
  }

  #endregion

  #region queries

  /// <summary>Specs of the registered languages matching <paramref name="spec"/> that are not loaded yet.</summary>
  public IEnumerable<LanguageSpec> QueryAwaiting(LanguageSpec spec) =>
    Matching(spec).Where(e => !e.Loaded).Select(e => e.Spec).ToArray();

  /// <summary>The highest-version language matching <paramref name="spec"/>, loaded; null when none.</summary>
  public ILanguage QueryLatest(LanguageSpec spec) => QueryLatest(spec, null);

  /// <inheritdoc cref="QueryLatest(LanguageSpec)"/>
  /// <param name="reporter">Receives the load reports (and status changes as reports) if the language loads now.</param>
  public ILanguage QueryLatest(LanguageSpec spec, ILanguageLoadReporter reporter)
  {
    foreach (var entry in Matching(spec).OrderByDescending(e => e.Spec.Version))
    {
      var language = Load(entry, reporter is null ? null : reporter.LoadProgressChanged,
        reporter is null ? null : (l, a) => reporter.LoadProgressChanged(new(entry.Spec, a.Progress.Value, false)));
      if (language is not null)
        return language;
    }
    return null;
  }

  /// <summary>Loads every language matching <paramref name="spec"/> that is not loaded yet, reporting to <paramref name="responder"/>.</summary>
  public void WaitStatusComplete(LanguageSpec spec, IProgressWaitStateResponder responder)
  {
    foreach (var entry in Matching(spec).Where(e => !e.Loaded))
      Load(entry, responder.LoadProgressChanged, responder.StatusChanged);
  }

  /// <inheritdoc cref="WaitStatusComplete"/>
  public async Task WaitStatusCompleteAsync(LanguageSpec spec, IProgressWaitStateResponderAsync responder)
  {
    foreach (var entry in Matching(spec).Where(e => !e.Loaded))
    {
      var pending = new List<Task>();
      Load(entry, r => pending.Add(responder.LoadProgressChangedAsync(r)), (l, a) => pending.Add(responder.StatusChangedAsync(l, a)));
      await Task.WhenAll(pending);
    }
  }

  /// <summary>
  /// Finds the language of a file: the registered languages whose extension specifiers match; when several
  /// (or none) do, the first whose text-line specifier matches a line of <paramref name="text"/>; else the
  /// highest version among the extension matches. E.g. a <c>.py</c> is python@3 unless a line reads <c>#! python 2</c>.
  /// </summary>
  public bool TryGetLanguageSpec(Uri uri, string text, out LanguageSpec spec) =>
    TryGetLanguageSpec(uri is null ? null : uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString, text, out spec);

  /// <inheritdoc cref="TryGetLanguageSpec(Uri, string, out LanguageSpec)"/>
  public bool TryGetLanguageSpec(string path, string text, out LanguageSpec spec)
  {
    Entry[] entries;
    lock (m_entries) entries = m_entries.ToArray();

    var extension = Path.GetExtension(path ?? string.Empty).TrimStart('.');
    var byExtension = extension.Length == 0 ? [] : entries
      .Where(e => e.Specifiers.OfType<StorageExtensionLanguageSpecifier>().Any(s => s.Matches(extension))).ToArray();

    var lines = (text ?? string.Empty).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
    var byLine = byExtension.Length == 1 ? null : (byExtension.Length > 0 ? byExtension : entries)
      .FirstOrDefault(e => e.Specifiers.OfType<TextLineLanguageSpecifier>().Any(s => lines.Any(s.Regex.IsMatch)));

    spec = (byLine ?? byExtension.OrderByDescending(e => e.Spec.Version).FirstOrDefault())?.Spec;
    return spec is not null;
  }

  #endregion

  Entry[] Matching(LanguageSpec spec)
  {
    lock (m_entries)
      return m_entries.Where(e => spec.Matches(e.Spec)).ToArray();
  }

  /// <summary>Creates and loads the entry's language once; a failed load is logged and gives null.</summary>
  static ILanguage Load(Entry entry, Action<LanguageLoadProgressReport> onLoad, Action<ILanguage, ProgressChangedEventArgs> onStatus)
  {
    lock (entry)
    {
      // Loading is true only on this thread (re-entry during Load): hand back the language being loaded.
      if (entry.Loaded || entry.Loading)
        return entry.Failed ? null : entry.Language;

      entry.Loading = true;
      onLoad?.Invoke(new LanguageLoadProgressReport(entry.Spec, 0, false));
      EventHandler<ProgressChangedEventArgs> handler = null;
      try
      {
        entry.Language = entry.Factory() ?? throw new InvalidOperationException("the factory returned no language");
        if (onStatus is not null)
          entry.Language.Status.Changed += handler = (_, args) => onStatus(entry.Language, args);
        if (entry.Language is Language language)
          language.Load();
        RhinoCode.Logger.Info($"Loaded language {entry.Spec}");
      }
      catch (Exception ex)
      {
        entry.Failed = true;
        RhinoCode.Logger.Error($"Error loading language {entry.Spec} | {ex}");
      }
      finally
      {
        if (handler is not null)
          entry.Language.Status.Changed -= handler;
        entry.Loading = false;
        entry.Loaded = true;
      }

      onLoad?.Invoke(new LanguageLoadProgressReport(entry.Spec, 1, true));
      return entry.Failed ? null : entry.Language;
    }
  }
}

/// <summary>A non-executable text language (plain text, JSON, YAML, git files): codes are created, not run.</summary>
sealed class TextLanguage(LanguageSpec spec) : Language(spec, LanguageCapabilities.NonExecutableText)
{
  protected override Code CreateCodeFromText(string text) => new TextCode(this, text);

  protected internal override void Load() => Status.Complete();

  sealed class TextCode(ILanguage language, string text) : Code(language, text)
  {
    protected override void Execute(RunContext context) =>
      throw new NotSupportedException($"{LanguageSpec} is not an executable language");
  }
}
