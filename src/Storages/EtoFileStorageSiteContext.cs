using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodePlatform.Rhino3D.Storages
{
  /// <summary>
  /// Provides the foundations for opening dialogs to persist storage into files in local drives.
  /// </summary>
  public sealed class EtoFileStorageSiteContext : StorageSiteContext<Control>
  {
    readonly EtoFileStorageSite _site;

    public EtoFileStorageSiteContext(EtoFileStorageSite site, Control parent) : base(parent)
    {
      _site = site;
    }

    /// <summary>
    /// The last filter is held weakly, so a filter no longer referenced elsewhere is not kept
    /// alive; it then reads back as null.
    /// </summary>
    private static WeakReference<IStorageFilter> s_lastUsedFilter = new WeakReference<IStorageFilter>(null);
    /// <summary>
    /// One folder is shared by all load and save dialogs in the process, so saving changes where
    /// the next open starts.
    /// </summary>
    private static Uri s_lastDirectoryUri = null;

    private static IStorageFilter GetLastUsedFilter()
    {
      if (s_lastUsedFilter.TryGetTarget(out var sf))
        return sf;
      return null;
    }

    private static void SetLastUsedFilter(IStorageFilter filter)
    {
      s_lastUsedFilter = new WeakReference<IStorageFilter>(filter);
    }

    private static void SetLastUsedLoadUri(OpenFileDialog dialog)
    {
      try
      {
        // An empty or invalid file name makes this throw; the exception is swallowed so
        // remembering the folder never fails the load.
        s_lastDirectoryUri = new Uri(System.IO.Path.GetDirectoryName(dialog.FileName));
      }
      catch { }
    }
    private static void ApplyLastUsedLoadUri(OpenFileDialog dialog)
    {
      try
      {
        var uri = s_lastDirectoryUri;
        // On first use nothing is stored and the dialog keeps its own default folder.
        if (uri != null)
          dialog.Directory = uri;
      }
      catch { }
    }
    private static void SetLastUsedStoreUri(SaveFileDialog dialog)
    {
      try
      {
        s_lastDirectoryUri = new Uri(System.IO.Path.GetDirectoryName(dialog.FileName));
      }
      catch { }
    }
    private static void ApplyLastUsedStoreUri(SaveFileDialog dialog)
    {
      try
      {
        var uri = s_lastDirectoryUri;
        if (uri != null)
          dialog.Directory = uri;
      }
      catch { }
    }


    /// <summary>
    /// Loads (aka opens) a storage from a file.
    /// </summary>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IStorage Load(string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = false
      };
      ApplyLastUsedLoadUri(dialog);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedLoadUri(dialog);
        // The dialog result is turned into a URI and handed to the site, which owns loading.
        return _site.Load(new Uri(dialog.FileName));
      }
      return null;
    }

    /// <summary>
    /// Opens a single storage file specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filter">Filter to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IStorage Load(IStorageFilter filter, string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = false
      };
      ApplyLastUsedLoadUri(dialog);
      EtoFileStorageSiteFilter.SetFilter(dialog, filter);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedLoadUri(dialog);
        return _site.Load(new Uri(dialog.FileName));
      }
      return null;
    }

    /// <summary>
    /// Opens a single storage file specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filters">Filters to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IStorage Load(IEnumerable<IStorageFilter> filters, string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = false
      };
      ApplyLastUsedLoadUri(dialog);
      // The last used filter is offered as the default only if it is still alive.
      EtoFileStorageSiteFilter.SetFilters(dialog, filters, GetLastUsedFilter());
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        // Only filters this site created carry a storage filter to remember; others leave the
        // remembered one unchanged.
        if (dialog.CurrentFilter is EtoFileStorageSiteFilter ff)
          SetLastUsedFilter(ff.StorageFilter);

        SetLastUsedLoadUri(dialog);
        return _site.Load(new Uri(dialog.FileName));
      }
      return null;
    }


    /// <summary>
    /// Opens multiple storage file(s) specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IEnumerable<IStorage> LoadMany(string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = true
      };
      ApplyLastUsedLoadUri(dialog);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedLoadUri(dialog);
        // The body runs only when enumerated, so the dialog is not shown until the caller iterates
        // the result.
        foreach (string f in dialog.Filenames)
          yield return _site.Load(new Uri(f));
      }
    }

    /// <summary>
    /// Opens multiple storage file(s) specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filter">Filter to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IEnumerable<IStorage> LoadMany(IStorageFilter filter, string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = true
      };
      ApplyLastUsedLoadUri(dialog);
      EtoFileStorageSiteFilter.SetFilter(dialog, filter);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedLoadUri(dialog);
        foreach (string f in dialog.Filenames)
          yield return _site.Load(new Uri(f));
      }
    }

    /// <summary>
    /// Opens multiple storage file(s) specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filters">Filters to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the load file dialog.</param>
    public override IEnumerable<IStorage> LoadMany(IEnumerable<IStorageFilter> filters, string prompt)
    {
      var dialog = new OpenFileDialog
      {
        Title = prompt,
        MultiSelect = true
      };
      ApplyLastUsedLoadUri(dialog);
      EtoFileStorageSiteFilter.SetFilters(dialog, filters, GetLastUsedFilter());
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        if (dialog.CurrentFilter is EtoFileStorageSiteFilter ff)
          SetLastUsedFilter(ff.StorageFilter);

        SetLastUsedLoadUri(dialog);
        foreach (string f in dialog.Filenames)
          yield return _site.Load(new Uri(f));
      }
    }


    private sealed class FileStorageSaveDialog : SaveFileDialog
    {
      public FileStorageSaveDialog()
        : base()
      { }

      /// <summary>
      /// Sets title for the dialog. This can be useful to provide a name suggestion for the file.
      /// </summary>
      /// <param name="title">Title to suggest as file name.</param>
      public void SetTitle(string title)
      {
        if (string.IsNullOrEmpty(title))
          return;

        // NOTE: FileName seems to be the only way of assigning an initial Title. It's a trick.
        FileName = title;
      }
    }

    /// <summary>
    /// Returns storage from a file specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="prompt">(optional) Instruction to use in the save file dialog.</param>
    /// <param name="title">Title to start the file dialog with.</param>
    public override IStorage Store(string prompt, string title)
    {
      var dialog = new FileStorageSaveDialog
      {
        Title = prompt
      };
      dialog.SetTitle(title);
      ApplyLastUsedStoreUri(dialog);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedStoreUri(dialog);
        return _site.Store(new Uri(dialog.FileName));
      }
      return null;
    }

    /// <summary>
    /// Returns storage from a file specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filter">Filter to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the save file dialog.</param>
    /// <param name="title">Title to start the file dialog with.</param>
    public override IStorage Store(IStorageFilter filter, string prompt, string title)
    {
      var dialog = new FileStorageSaveDialog
      {
        Title = prompt
      };
      dialog.SetTitle(title);
      ApplyLastUsedStoreUri(dialog);
      // The check runs after the dialog is built but before it is shown, so a read-only filter
      // throws without any dialog appearing.
      if (filter.IsReadOnly)
        throw new Exception("Storage filter is ReadOnly");

      EtoFileStorageSiteFilter.SetFilter(dialog, filter);
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        SetLastUsedStoreUri(dialog);
        return _site.Store(new Uri(dialog.FileName));
      }
      return null;
    }

    /// <summary>
    /// Returns storage from a file specified by the result acquired from a file dialog.
    /// </summary>
    /// <param name="filters">Filters to use as default.</param>
    /// <param name="prompt">(optional) Instruction to use in the save file dialog.</param>
    /// <param name="title">Title to start the file dialog with.</param>
    public override IStorage Store(IEnumerable<IStorageFilter> filters, string prompt, string title)
    {
      var dialog = new FileStorageSaveDialog
      {
        Title = prompt
      };
      dialog.SetTitle(title);
      ApplyLastUsedStoreUri(dialog);
      // Read-only filters are dropped so the user cannot pick a format that cannot be written.
      EtoFileStorageSiteFilter.SetFilters(dialog, filters.Where(sf => !sf.IsReadOnly), GetLastUsedFilter());
      if (DialogResult.Ok == dialog.ShowDialog(m_parent))
      {
        if (dialog.CurrentFilter is EtoFileStorageSiteFilter ff)
          SetLastUsedFilter(ff.StorageFilter);

        SetLastUsedStoreUri(dialog);
        return _site.Store(new Uri(dialog.FileName));
      }
      return null;
    }


    /// <summary>
    /// Returns path to one specific folder, received as the result of a select-folder dialog.
    /// </summary>
    public override Uri GetPath(string prompt)
    {
      var dlg = new SelectFolderDialog
      {
        Title = prompt
      };
      if (dlg.ShowDialog(m_parent) == DialogResult.Ok)
      {
        // Cancelling, an unset folder, or a path that does not convert to a URI all return null.
        if (dlg.Directory is string directory)
        {
          if (directory.ToUri() is Uri uri)
            return uri;
        }
      }
      return null;
    }
  }
}
