using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.Rhino3D.Languages.Python2;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundations for instantiating Python2 language(s).
  /// </summary>
  static class Python2Loader
  {
    /// <summary>
    /// Returns language specifiers defining Python2 in Rhino.
    /// </summary>
    public static IEnumerable<ILanguageSpecifier> Python2Specifiers => StorageExtensionLanguageSpecifier.Python2Specifiers;

    /// <summary>
    /// Returns language for Language.Name == "PYTHON2".
    /// </summary>
    public static ILanguage StartPython2Language() => new Languages.Python2.TelteRaPython2();
  }
}
