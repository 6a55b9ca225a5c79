/*
 * Loads files embedded in this assembly as manifest resources named "<assembly
 * name>.Languages.Resources.<name>". It returns text for scripts and a PNG bitmap from the Icons
 * subfolder for icons.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

using Rhino.Runtime.Code;

namespace RhinoCodePlatform.Rhino3D.Languages;

internal static class ResourceSupport
{
  #region source embedding

  static readonly Assembly s_assembly = typeof(RuntimeSupport).Assembly;

  public static string GetEmbeddedSource(string name)
  {
    var itemName = $"{s_assembly.GetName().Name}.Languages.Resources.{name}";
    using var itemStream = s_assembly.GetManifestResourceStream(itemName);
    var reader = new StreamReader(itemStream);
    return reader.ReadToEnd();
  }

  public static Bitmap GetIcon(string name)
  {
    // A null or empty name returns null without a lookup. Any failure while loading is logged and
    // also returns null, so callers must expect null.
    if (string.IsNullOrEmpty(name))
      return null;


    var assemblyName = s_assembly.GetName().Name;
    try
    {
      using var itemStream = s_assembly.GetManifestResourceStream($"{assemblyName}.Languages.Resources.Icons.{name}.png");
      // The decoded image is copied into a new Bitmap before it and the stream are closed.
      using var image = Image.FromStream(itemStream);
      return new Bitmap(image);
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error reading resource \"{name}\" from assembly {assemblyName} | {ex}");
      return null;
    }
  }
  #endregion
}
