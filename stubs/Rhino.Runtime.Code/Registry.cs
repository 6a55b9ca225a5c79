// Stand-in for the scripting framework's registries (Rhino.Runtime.Code.Registry); not the real framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Registry;

/// <summary>Registered items, unique by a key, in registration order (thread-safe).</summary>
public abstract class RegistryBase<T>(Func<T, object> key) : IEnumerable<T>
{
  readonly List<T> m_items = new();

  /// <summary>Adds the item; false when an item with the same key is already there.</summary>
  protected bool Add(T item)
  {
    lock (m_items)
    {
      if (m_items.Any(i => Equals(key(i), key(item))))
        return false;
      m_items.Add(item);
      return true;
    }
  }

  public IEnumerator<T> GetEnumerator()
  {
    lock (m_items)
      return m_items.ToList().GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Registered platforms; the first one is where codes run.</summary>
public sealed class PlatformRegistry() : RegistryBase<IPlatform>(p => p)
{
  /// <summary>Adds the platform; false when it is already registered.</summary>
  public bool Register(IPlatform platform) => Add(platform);
}

/// <summary>Registered storage sites, unique by <see cref="StorageSiteIdentity.Id"/>.</summary>
public sealed class StorageSiteRegistry() : RegistryBase<IStorageSite>(s => s.Id.Id)
{
  /// <summary>Adds the site; false when a site with the same id is already there.</summary>
  public bool TryRegister(IStorageSite site) => Add(site);
}
