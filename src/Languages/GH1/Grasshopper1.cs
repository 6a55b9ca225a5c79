using System.Collections.Generic;
using System.Text;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D.Languages.GH1;

/// <summary>
/// Grasshopper 1 as a language: the text of a code is a definition, and running it solves the definition.
/// </summary>
public sealed class Grasshopper1 : Language
{
  public Grasshopper1()
    : base(new LanguageSpec("teltera.gh1.grasshopper", "1"), GrasshopperLoader.Grasshopper1Capabilities)
  { }

  /// <summary>
  /// Compile references of the Grasshopper and GH_IO assemblies.
  /// </summary>
  public static IEnumerable<CompileReference> GetGrasshopperReferences()
  {
    yield return CompileReference.FromAssembly(typeof(GH_Document).Assembly);
    yield return CompileReference.FromAssembly(typeof(GH_Archive).Assembly);
  }

  /// <summary>
  /// Converters of Grasshopper values; none are needed by the definitions this language runs.
  /// </summary>
  public static IEnumerable<IParamValueConverter> GetConverters() => [];

  protected override void Load() => Status.Complete();

  protected override Code CreateCodeFromText(string text) => new Grasshopper1Code(this, text);

  sealed class Grasshopper1Code(ILanguage language, string text) : Code(language, text)
  {
    protected override void Execute(RunContext context)
    {
      var archive = new GH_Archive();
      // An XML archive is text; anything else is taken for a binary one.
      if (Text.TrimStart().StartsWith("<"))
        archive.Deserialize_Xml(Text);
      else
        archive.Deserialize_Binary(Encoding.UTF8.GetBytes(Text));

      var document = new GH_Document();
      document.Read(archive.GetRootNode);
      document.NewSolution(IsSet(context, RuntimeSupport.GRASSHOPPER_RUN_EXPIRE_ALL));
      RhinoCode.Logger.Info($"Solved {document.ObjectCount} objects of {Title}");

      if (IsSet(context, RuntimeSupport.GRASSHOPPER_RUN_EXTRACT_DOC))
        context.Outputs.Set("document", document);
    }

    static bool IsSet(RunContext context, string option) => context.Options.TryGetValue(option, out var value) && value is true;
  }
}
