using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundations for instantiating Roslyn language(s).
  /// </summary>
  static class RoslynLoader
  {
    /// <summary>
    /// Returns language specifiers defining CSharp in Rhino.
    /// </summary>
    public static IEnumerable<ILanguageSpecifier> CSharpSpecifiers => StorageExtensionLanguageSpecifier.CSharpSpecifiers;

    /// <summary>
    /// Returns language for Language.Name == "CSHARP".
    /// </summary>
    public static ILanguage StartCSharpLanguage() => new Languages.CSharp.TelteRaCSharp();
  }
}
