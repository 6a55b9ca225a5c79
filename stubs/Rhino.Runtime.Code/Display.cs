// Stand-in for the scripting framework's display types (Rhino.Runtime.Code.Display); not the real framework.
using System;

namespace Rhino.Runtime.Code.Display;

/// <summary>A link (or image) in a light and a dark theme variant.</summary>
public sealed class UriSet(Uri light, Uri dark)
{
  public static UriSet Empty { get; } = new(null, null);

  public Uri Light { get; } = light;
  public Uri Dark { get; } = dark;
}
