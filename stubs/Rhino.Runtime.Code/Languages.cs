// Stand-in for the scripting framework's language model (Rhino.Runtime.Code); not the real framework.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages;

#region spec

/// <summary>Language identity: taxon <c>developer.product.family</c> and version; <c>*</c> matches any part.</summary>
public sealed class LanguageSpec : IEquatable<LanguageSpec>
{
  public LanguageSpec(string taxon, string version)
  {
    Taxon = new LanguageTaxon(taxon);
    Version = new LanguageVersion(version);
  }

  public static LanguageSpec Python3 { get; } = new("*.*.python", "3");
  public static LanguageSpec Python2 { get; } = new("*.*.python", "2");
  public static LanguageSpec CSharp { get; } = new("*.*.csharp", "*");
  public static LanguageSpec Markdown { get; } = new("*.*.markdown", "*");

  public LanguageTaxon Taxon { get; }
  public LanguageVersion Version { get; }

  /// <summary>True when taxon parts and the version components given on both sides agree (wildcards match anything).</summary>
  public bool Matches(LanguageSpec other) => other is not null && Taxon.Matches(other.Taxon) && Version.Matches(other.Version);

  public bool Equals(LanguageSpec other) => other is not null && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);
  public override bool Equals(object obj) => Equals(obj as LanguageSpec);
  public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());
  public override string ToString() => $"{Taxon}@{Version}";
}

/// <summary>The <c>developer.product.family</c> part of a spec; missing leading parts are <c>*</c>.</summary>
public sealed class LanguageTaxon
{
  public LanguageTaxon(string taxon)
  {
    var parts = (taxon ?? "*").Split('.').ToList();
    while (parts.Count < 3) parts.Insert(0, "*");
    Developer = parts[0];
    Product = parts[1];
    Family = string.Join(".", parts.Skip(2));
  }

  public string Developer { get; }
  public string Product { get; }
  public string Family { get; }

  public bool Matches(LanguageTaxon other) =>
    Part(Developer, other.Developer) && Part(Product, other.Product) && Part(Family, other.Family);

  static bool Part(string a, string b) => a == "*" || b == "*" || string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

  public override string ToString() => $"{Developer}.{Product}.{Family}";
}

/// <summary>Version of a spec; unspecified components (and <c>*</c>) are -1 and match any value.</summary>
public sealed class LanguageVersion : IComparable<LanguageVersion>
{
  readonly string m_text;
  readonly int[] m_parts;

  public LanguageVersion(string version)
  {
    m_text = string.IsNullOrWhiteSpace(version) ? "*" : version.Trim();
    m_parts = m_text.Split('.').Select(p => int.TryParse(p, out int v) ? v : -1).Concat([-1, -1, -1]).Take(3).ToArray();
  }

  public int Major => m_parts[0];
  public int Minor => m_parts[1];
  public int Patch => m_parts[2];

  /// <summary>"3" matches "3.9"; "*" matches everything.</summary>
  public bool Matches(LanguageVersion other) =>
    m_parts.Zip(other.m_parts, (a, b) => a < 0 || b < 0 || a == b).All(ok => ok);

  public int CompareTo(LanguageVersion other) =>
    other is null ? 1 : m_parts.Zip(other.m_parts, (a, b) => a.CompareTo(b)).FirstOrDefault(c => c != 0);

  public override string ToString() => m_text;
}

#endregion

#region capabilities and status

/// <summary>What a language can do: execute, and which editors can edit its text.</summary>
public sealed class LanguageCapabilities
{
  LanguageCapabilities(bool canExecute, EditorKind editors)
  {
    CanExecute = canExecute;
    Editors = editors;
  }

  /// <summary>Executable, no editor yet.</summary>
  public static LanguageCapabilities Execution { get; } = new(true, EditorKind.None);
  /// <summary>Not executable, edited as text.</summary>
  public static LanguageCapabilities NonExecutableText { get; } = new(false, EditorKind.Text);

  public bool CanExecute { get; }
  public EditorKind Editors { get; }

  /// <summary>Returns a new value that is also editable with <paramref name="editor"/>.</summary>
  public LanguageCapabilities EditableWith(EditorKind editor) => new(CanExecute, Editors | editor);
}

/// <summary>Progress value (0..1) and message of a language's status.</summary>
public readonly struct LanguageProgress(double value, string message)
{
  public double Value { get; } = value;
  public string Message { get; } = message;
}

/// <summary>Raised when a language status changes.</summary>
public sealed class ProgressChangedEventArgs(LanguageProgress progress) : EventArgs
{
  public LanguageProgress Progress { get; } = progress;
}

/// <summary>Load status of a language.</summary>
public sealed class LanguageStatus
{
  public bool IsComplete { get; private set; }
  public LanguageProgress Progress { get; private set; }

  public event EventHandler<ProgressChangedEventArgs> Changed;

  public void Report(double value, string message) => Set(false, value, message);
  public void Complete(string message = null) => Set(true, 1, message ?? "Complete");

  void Set(bool complete, double value, string message)
  {
    IsComplete = complete;
    Progress = new LanguageProgress(value, message);
    Changed?.Invoke(this, new ProgressChangedEventArgs(Progress));
  }
}

#endregion

#region language

/// <summary>A scripting language known to the framework.</summary>
public interface ILanguage
{
  LanguageSpec Id { get; }
  LanguageCapabilities Capabilities { get; }
  LanguageStatus Status { get; }
  IRuntime Runtime { get; }
  IEnvirons Environs { get; }
  Code CreateCode(string text);
}

/// <summary>Base of the languages; the registry calls <see cref="Load"/> once, on first use.</summary>
public abstract class Language : ILanguage
{
  protected Language(LanguageSpec id, LanguageCapabilities caps)
  {
    Id = id ?? throw new ArgumentNullException(nameof(id));
    Capabilities = caps ?? LanguageCapabilities.Execution;
    Runtime = new LanguageRuntime(id);
  }

  public LanguageSpec Id { get; }
  public LanguageCapabilities Capabilities { get; }
  public LanguageStatus Status { get; } = new();
  public LanguageRuntime Runtime { get; }
  public LanguageEnvirons Environs { get; } = new();

  IRuntime ILanguage.Runtime => Runtime;
  IEnvirons ILanguage.Environs => Environs;
  Code ILanguage.CreateCode(string text) => CreateCodeFromText(text);

  protected abstract Code CreateCodeFromText(string text);

  /// <summary>Called once by the registry on the caller's thread; reports through <see cref="Status"/> and ends with <c>Status.Complete()</c>.</summary>
  protected internal abstract void Load();

  public virtual void Shutdown() { }
}

#endregion

#region runtime and environs

/// <summary>Runtime side of a language: references, culture, folder and packages.</summary>
public interface IRuntime
{
  /// <summary>Compile references; a second reference with the same location is ignored.</summary>
  ICollection<CompileReference> References { get; }
  CultureInfo CurrentCulture { get; set; }
  string Directory { get; }
  IList<string> Packages { get; }
  /// <summary>Unpacks the package's zip resource into <c>Directory/site-packages/name</c> and returns that folder.</summary>
  string AddPackage(RuntimePackage package);
}

public sealed class LanguageRuntime : IRuntime
{
  string m_directory;

  internal LanguageRuntime(LanguageSpec id) => m_directory = id.ToString().Replace('*', '_');

  public ICollection<CompileReference> References { get; } = new ReferenceCollection();
  public CultureInfo CurrentCulture { get; set; } = CultureInfo.CurrentCulture;
  /// <summary>The runtime folder, <c>RhinoCode.GetDirectory()/runtimes/&lt;runtime id&gt;</c>.</summary>
  public string Directory => Path.Combine(RhinoCode.GetDirectory(), "runtimes", m_directory);
  public IList<string> Packages { get; } = new List<string>();

  /// <summary>Sets the runtime folder: a runtime id (kept under <c>RhinoCode.GetDirectory()/runtimes</c>) or an absolute path.</summary>
  internal void SetDirectory(string path) => m_directory = path;

  public string AddPackage(RuntimePackage package)
  {
    var assembly = package.Assembly;
    var resource = assembly.GetManifestResourceNames()
      .FirstOrDefault(n => n == package.Resource || n.EndsWith("." + package.Resource, StringComparison.Ordinal))
      ?? throw new FileNotFoundException($"Package resource '{package.Resource}' is not in {assembly.GetName().Name}");

    var target = Path.Combine(Directory, "site-packages", package.Name);
    if (System.IO.Directory.Exists(target))
      System.IO.Directory.Delete(target, true);
    System.IO.Directory.CreateDirectory(target);

    using (var stream = assembly.GetManifestResourceStream(resource))
    using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
      zip.ExtractToDirectory(target);

    if (!Packages.Contains(target))
      Packages.Add(target);
    return target;
  }

  sealed class ReferenceCollection : Collection<CompileReference>
  {
    protected override void InsertItem(int index, CompileReference item)
    {
      if (item is not null && !this.Any(r => string.Equals(r.Location, item.Location, StringComparison.OrdinalIgnoreCase)))
        base.InsertItem(index, item);
    }
  }
}

/// <summary>Environment of a language: its search paths.</summary>
public interface IEnvirons
{
  IEnumerable<string> SearchPaths { get; }
  void SetSearchPaths(IEnumerable<string> paths);
  event EventHandler SearchPathsChanged;
}

public sealed class LanguageEnvirons : IEnvirons
{
  string[] m_paths = [];

  public IEnumerable<string> SearchPaths => m_paths;
  public event EventHandler SearchPathsChanged;

  /// <summary>Replaces the search paths (empty and repeated entries dropped) and raises <see cref="SearchPathsChanged"/>.</summary>
  public void SetSearchPaths(IEnumerable<string> paths)
  {
    m_paths = (paths ?? []).Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToArray();
    SearchPathsChanged?.Invoke(this, EventArgs.Empty);
  }
}

/// <summary>A zip embedded in <see cref="Assembly"/> under a name ending with <see cref="Resource"/>.</summary>
public sealed class RuntimePackage(string name, Assembly assembly, string resource)
{
  public string Name { get; } = name;
  public Assembly Assembly { get; } = assembly;
  public string Resource { get; } = resource;
}

/// <summary>Configuration handed to a Python language while its runtime starts.</summary>
public sealed class PythonLanguageConfigs
{
  readonly Dictionary<string, object> m_values = new();

  /// <summary>A setting by key; null when not set.</summary>
  public object this[string key]
  {
    get => m_values.TryGetValue(key, out var value) ? value : null;
    set => m_values[key] = value;
  }

  public ServerConfigs Server { get; } = new();

  public sealed class ServerConfigs
  {
    public CompletionConfigs Completion { get; } = new();
  }

  public sealed class CompletionConfigs
  {
    /// <summary>Modules the completion server preloads.</summary>
    public ICollection<string> Modules { get; } = new List<string>();
  }
}

#endregion
