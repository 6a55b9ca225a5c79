using System;
using System.Linq;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Projects;

/// <summary>
/// Rules of host command names.
/// </summary>
public static class Rhino3DCommand
{
  /// <summary>
  /// Throws unless the name starts with a letter and holds only letters, digits and underscores.
  /// </summary>
  public static void ValidateCommandName(string name)
  {
    if (string.IsNullOrEmpty(name) || !char.IsLetter(name[0]) || !name.All(c => char.IsLetterOrDigit(c) || c == '_'))
      throw new Exception(Localization.LocalizeString("Command name must start with a letter and contain only letters, digits and underscores", 15));
  }
}
