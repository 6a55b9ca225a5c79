/*
 * Static helpers for a Python host: escape-key tracking and turning number sequences into a
 * Point3d. The static constructor subscribes to Rhino's escape event on first use of the type. The
 * handler only latches a flag; callers poll it through EscapePressed, optionally clearing it, or
 * clear it with ResetEscape. Coercion accepts a non-string enumerable of two or three
 * number-convertible items and returns a boxed Point3d, or null otherwise.
 */
using System;
using System.Collections;
using System.Globalization;

using Rhino;

using Rhino.Input;
using Rhino.Geometry;

namespace RhinoCodePlatform.Rhino3D.Languages;

public sealed class TelteRaPythonHost
{
  static TelteRaPythonHost()
  {
    RhinoApp.EscapeKeyPressed += OnEscapeKey;
  }

  private static void OnEscapeKey(object? sender, EventArgs e)
  {
    // If anyone has done a RhinoGet, do not expect escape key notification
    if (!m_bEscapePressed && !RhinoGet.InGet(RhinoDoc.ActiveDoc))
      m_bEscapePressed = true;
  }

  /// <summary>
  /// Set only by the escape handler and cleared only by ResetEscape; once set it stays set until
  /// cleared.
  /// </summary>
  private static bool m_bEscapePressed;

  public static void ResetEscape()
  {
    m_bEscapePressed = false;
  }

  public static bool EscapePressed(bool reset)
  {
    // Lets pending events, such as the escape notification, be processed before the flag is read.
    RhinoApp.Wait();
    bool rc = m_bEscapePressed;
    if(reset)
      ResetEscape();
    return rc;
  }

  /// <summary>
  /// Handles the coercion of iterables to point3d.
  /// </summary>
  public static object? Coerce3dPointFromEnumerables(object point)
  {
    // A string is an IEnumerable of char, so it is rejected before any iteration.
    if (point is string) return null;
    if (point is IEnumerable enumerable)
      return Enumerable(enumerable);
    return null;
  }

  private static object? Enumerable(IEnumerable point)
  {
    int index = 0;
    Point3d pt = new Point3d();

    foreach (object o in point)
    {
      // A fourth element makes the whole sequence invalid, so only two or three items form a
      // point.
      if (index > 2)
      {
        index = -1;
        break;
      }

      // Boxed doubles and ints are unboxed directly. Other types fall back to an invariant-culture
      // conversion, so the string "1.5" reads as 1.5 in any locale.
      if (o is double)
        pt[index] = (double)o;
      else if (o is int)
        pt[index] = (int)o;
      else
      {
        if (TryConvertToDouble(o, out double val))
          pt[index] = val;
        else
        {
          index = -1;
          break;
        }
      }
      index++;
    }
    // Example: [1, 2] gives (1, 2, 0) with Z left at zero. [1], an empty sequence and the -1
    // failure cases give null.
    if (index < 2) return null;
    return pt;
  }

  private static bool TryConvertToDouble(object o, out double val)
  {
    try
    {
      val = Convert.ToDouble(o, CultureInfo.InvariantCulture);
      return true;
    }
    catch (InvalidCastException) { val = Double.NaN; return false; }
    catch (FormatException) { val = Double.NaN; return false; }
    catch (OverflowException) { val = Double.NaN; return false; }
  }
}
