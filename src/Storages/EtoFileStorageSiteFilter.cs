using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.Rhino3D.Storages
{
  /// <summary>
  /// A file dialog filter that remembers the storage filter it was built from.
  /// </summary>
  public sealed class EtoFileStorageSiteFilter : FileFilter
  {
    public IStorageFilter StorageFilter { get; }

    public EtoFileStorageSiteFilter(IStorageFilter filter)
      : base(filter.Title, filter.Extensions.Select(e => "." + e.TrimStart('.')).ToArray())
    {
      StorageFilter = filter;
    }

    /// <summary>
    /// Offers the filter and makes it the dialog's current one.
    /// </summary>
    public static void SetFilter(FileDialog dialog, IStorageFilter filter)
    {
      var ff = new EtoFileStorageSiteFilter(filter);
      dialog.Filters.Add(ff);
      dialog.CurrentFilter = ff;
    }

    /// <summary>
    /// Offers all filters; the one built from <paramref name="last"/>, when offered, becomes current.
    /// </summary>
    public static void SetFilters(FileDialog dialog, IEnumerable<IStorageFilter> filters, IStorageFilter last)
    {
      foreach (var filter in filters)
      {
        var ff = new EtoFileStorageSiteFilter(filter);
        dialog.Filters.Add(ff);
        if (ReferenceEquals(filter, last))
          dialog.CurrentFilter = ff;
      }
    }
  }
}
