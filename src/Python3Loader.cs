using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.Rhino3D.Languages.Python3;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundations for instantiating Python3 language(s).
  /// </summary>
  static class Python3Loader
  {
    /// <summary>
    /// Returns language specifiers defining Python3 in Rhino.
    /// </summary>
    public static IEnumerable<ILanguageSpecifier> Python3Specifiers => StorageExtensionLanguageSpecifier.Python3Specifiers;

    /// <summary>
    /// Returns language for Language.Name == "PYTHON3".
    /// </summary>
    public static ILanguage StartPython3Language() => new TelteRaPython();
  }
}
