using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Storage.Local;

namespace RhinoCodePlatform.Rhino3D.Storages
{
  /// <summary>
  /// Local files that the host itself names (its documents and data folders); it opens no dialog.
  /// </summary>
  public sealed class RhinoFilesStorageSite : FileStorageSite
  {
    public override StorageSiteIdentity Id { get; } = new StorageSiteIdentity("Rhino Files", "teltera.rhino3d.file");

    public override bool CanOpen<TParent>() => false;

    public override IStorageSiteContext Open<TControl>(TControl parent, StorageSiteTheme theme) => null;
  }
}
