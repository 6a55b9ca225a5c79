using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodePlatform.Rhino3D.Storages
{
  /// <summary>
  /// Provides the foundations for defining a storage site for IStorage instances living locally.
  /// </summary>
  public sealed class EtoFileStorageSite : FileStorageSite
  {
    public override StorageSiteIdentity Id { get; } = new StorageSiteIdentity("Local Drive", "teltera.eto.file");

    /// <summary>
    /// Only Eto controls can host the dialogs, so any other parent type cannot open this site.
    /// </summary>
    public override bool CanOpen<TParent>() => typeof(Control).IsAssignableFrom(typeof(TParent));

    /// <summary>
    /// Opens storage context that can independently work with FileStorage instances.
    /// The context will appear from within the parent container provided.
    /// </summary>
    /// <typeparam name="TControl">Container type.</typeparam>
    /// <param name="parent">Container where the context should appear.</param>
    public override IStorageSiteContext Open<TControl>(TControl parent, StorageSiteTheme theme)
    {
      // Open returns null for non-control parents, matching CanOpen.
      if (typeof(Control).IsAssignableFrom(typeof(TControl)))
        return new EtoFileStorageSiteContext(this, parent as Control);

      return null;
    }
  }
}
