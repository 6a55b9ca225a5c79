using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundations for instantiating Grasshopper language(s).
  /// </summary>
  static class GrasshopperLoader
  {
    /// <summary>
    /// Spec for all GH language providers.
    /// </summary>
    private static readonly LanguageSpec s_ghSpec = new LanguageSpec("*.gh1.grasshopper", "1");

    #region Grasshopper 1

    /// <summary>
    /// Returns language specifiers defining Grasshopper in Rhino.
    /// </summary>
    public static IEnumerable<ILanguageSpecifier> Grasshopper1Specifiers
      { get; } = new ILanguageSpecifier[]
      {
        new StorageExtensionLanguageSpecifier("Grasshopper Binary (*.gh)", "gh", s_ghSpec),
        new StorageExtensionLanguageSpecifier("Grasshopper XML (*.ghx)", "ghx", s_ghSpec),
        new TextLineLanguageSpecifier(new Regex("Archive name=\"Root\""), s_ghSpec)
      };

    /// <summary>
    /// Returns language capabilities for GH1.
    /// </summary>
    public static LanguageCapabilities Grasshopper1Capabilities
      { get; } = LanguageCapabilities.Execution.EditableWith(EditorKind.Text);

    /// <summary>
    /// Returns language for GH1.
    /// </summary>
    public static ILanguage StartGrasshopper1Language() => new Languages.GH1.Grasshopper1();

    /// <summary>
    /// Gets an enumeration of all converters which could be used by Grasshopper1.
    /// </summary>
    public static IEnumerable<IParamValueConverter> GetConverters() => Languages.GH1.Grasshopper1.GetConverters();

    #endregion
  }
}
