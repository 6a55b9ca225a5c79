// Stand-in for the scripting framework's local file storage (Rhino.Runtime.Code.Storage.Local); not the real framework.
using System;
using System.IO;

namespace Rhino.Runtime.Code.Storage.Local;

/// <summary>Storages in local files; subclasses provide the id and the dialogs.</summary>
public abstract class FileStorageSite : IStorageSite
{
  public abstract StorageSiteIdentity Id { get; }
  public virtual bool CanOpen<T>() => false;
  public virtual IStorageSiteContext Open<T>(T parent, StorageSiteTheme theme) => null;

  /// <summary>The existing file at <paramref name="uri"/>.</summary>
  public IStorage Load(Uri uri)
  {
    var storage = new FileStorage(uri);
    if (!File.Exists(storage.Path))
      throw new FileNotFoundException($"No file at {storage.Path}", storage.Path);
    return storage;
  }

  /// <summary>The file at <paramref name="uri"/> to write to (its folder is created).</summary>
  public IStorage Store(Uri uri)
  {
    var storage = new FileStorage(uri);
    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(storage.Path));
    return storage;
  }
}

/// <summary>A local file.</summary>
public sealed class FileStorage : IStorage
{
  internal FileStorage(Uri uri)
  {
    if (uri is null || !uri.IsAbsoluteUri || !uri.IsFile)
      throw new ArgumentException($"Not a file URI: {uri}", nameof(uri));
    Uri = uri;
    Path = uri.LocalPath;
  }

  public Uri Uri { get; }
  public string Path { get; }
  public string Title => System.IO.Path.GetFileName(Path);

  public string ReadText() => File.ReadAllText(Path);
  public void WriteText(string text) => File.WriteAllText(Path, text);
}
