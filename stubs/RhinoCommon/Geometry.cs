// Stand-in for the host's geometry (RhinoCommon): a 3D point; not the real host.
using System;
using System.Globalization;

namespace Rhino.Geometry;

/// <summary>A point in 3D.</summary>
public struct Point3d(double x, double y, double z)
{
  /// <summary>Coordinates.</summary>
  public double X { get; set; } = x;
  /// <inheritdoc cref="X"/>
  public double Y { get; set; } = y;
  /// <inheritdoc cref="X"/>
  public double Z { get; set; } = z;

  /// <summary>Coordinate 0 (X), 1 (Y) or 2 (Z).</summary>
  public double this[int index]
  {
    readonly get => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new IndexOutOfRangeException() };
    set
    {
      switch (index)
      {
        case 0: X = value; break;
        case 1: Y = value; break;
        case 2: Z = value; break;
        default: throw new IndexOutOfRangeException();
      }
    }
  }

  /// <summary>"x,y,z" in the invariant culture.</summary>
  public override readonly string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
}
