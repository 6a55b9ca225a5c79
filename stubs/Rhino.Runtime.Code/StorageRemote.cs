// Stand-in for the scripting framework's remote storage (Rhino.Runtime.Code.Storage.Remote); not the real framework.
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Storage.Remote;

/// <summary>Storages that a host's HTTP console serves; no dialog context in this stand-in.</summary>
public sealed class ConsoleHttpStorageSite(Host host) : IStorageSite
{
  public Host Host { get; } = host;
  public StorageSiteIdentity Id { get; } = new("HTTP Console", "rhinocode.console.http");
  public bool CanOpen<T>() => false;
  public IStorageSiteContext Open<T>(T parent, StorageSiteTheme theme) => null;
}
