// Stand-in for the scripting framework's storage model (Rhino.Runtime.Code.Storage); not the real framework.
using System;
using System.Collections.Generic;
using System.IO;

namespace Rhino.Runtime.Code.Storage;

/// <summary>A stored text (e.g. a file) at a URI.</summary>
public interface IStorage
{
  Uri Uri { get; }
  string Title { get; }
  string ReadText();
  void WriteText(string text);
}

/// <summary>Filter offered when picking storages: title, extensions (without dot), read-only.</summary>
public interface IStorageFilter
{
  string Title { get; }
  IEnumerable<string> Extensions { get; }
  bool IsReadOnly { get; }
}

/// <summary>A filter defined by file extensions.</summary>
public interface IStorageExtensionFilter : IStorageFilter { }

public sealed class StorageExtensionFilter(string title, params string[] extensions) : IStorageExtensionFilter
{
  public string Title { get; } = title;
  public IEnumerable<string> Extensions { get; } = extensions;
  public bool IsReadOnly { get; set; }
}

/// <summary>Title and unique id of a storage site.</summary>
public sealed class StorageSiteIdentity(string title, string id)
{
  public string Title { get; } = title;
  public string Id { get; } = id;
}

public enum StorageSiteTheme { Light, Dark }

/// <summary>A place storages are loaded from and stored to.</summary>
public interface IStorageSite
{
  StorageSiteIdentity Id { get; }
  /// <summary>Whether <see cref="Open{T}"/> can show a context in a parent of type <typeparamref name="T"/>.</summary>
  bool CanOpen<T>();
  IStorageSiteContext Open<T>(T parent, StorageSiteTheme theme);
}

/// <summary>The user's way of picking storages of a site (dialogs); each member returns null on cancel.</summary>
public interface IStorageSiteContext
{
  IStorage Load(string prompt);
  IStorage Load(IStorageFilter filter, string prompt);
  IStorage Load(IEnumerable<IStorageFilter> filters, string prompt);
  IEnumerable<IStorage> LoadMany(string prompt);
  IEnumerable<IStorage> LoadMany(IStorageFilter filter, string prompt);
  IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string prompt);
  IStorage Store(string prompt, string title);
  IStorage Store(IStorageFilter filter, string prompt, string title);
  IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string title);
  Uri GetPath(string prompt);
}

/// <summary>A site context shown within a parent of type <typeparamref name="T"/>.</summary>
public abstract class StorageSiteContext<T>(T parent) : IStorageSiteContext
{
  protected readonly T m_parent = parent;

  public abstract IStorage Load(string prompt);
  public abstract IStorage Load(IStorageFilter filter, string prompt);
  public abstract IStorage Load(IEnumerable<IStorageFilter> filters, string prompt);
  public abstract IEnumerable<IStorage> LoadMany(string prompt);
  public abstract IEnumerable<IStorage> LoadMany(IStorageFilter filter, string prompt);
  public abstract IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string prompt);
  public abstract IStorage Store(string prompt, string title);
  public abstract IStorage Store(IStorageFilter filter, string prompt, string title);
  public abstract IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string title);
  public abstract Uri GetPath(string prompt);
}

public static class StorageExtensions
{
  /// <summary>An absolute URI (a rooted path becomes a file URI); null for empty or relative text.</summary>
  public static Uri ToUri(this string text)
  {
    if (string.IsNullOrWhiteSpace(text))
      return null;
    if (Path.IsPathRooted(text))
      return new Uri(Path.GetFullPath(text));
    return Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
  }
}
