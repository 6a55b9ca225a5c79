using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.Rhino3D.Languages.Markdown;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundations for instantiating Markdown language(s).
  /// </summary>
  static class MarkdownLoader
  {
    /// <summary>
    /// Returns language specifiers defining Markdown in Rhino.
    /// </summary>
    public static IEnumerable<ILanguageSpecifier> MarkdownSpecifiers => StorageExtensionLanguageSpecifier.MarkdownSpecifiers;

    /// <summary>
    /// Returns language for Language.Name == "MARKDOWN".
    /// </summary>
    public static ILanguage StartMarkdownLanguage() => new Markdown();
  }
}
