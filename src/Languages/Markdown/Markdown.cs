/*
 * Treats Markdown as a language whose text is edited but not run: loading completes at once, and
 * every code made from its text throws NotSupportedException when executed.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D.Languages.Markdown;

/// <summary>
/// Markdown documents: text that is edited and never run.
/// </summary>
public sealed class Markdown : Language
{
  public Markdown()
    : base(new LanguageSpec("teltera.markdig.markdown", "0"), LanguageCapabilities.NonExecutableText)
  { }

  protected override void Load() => Status.Complete();

  protected override Code CreateCodeFromText(string text) => new MarkdownCode(this, text);

  sealed class MarkdownCode(ILanguage language, string text) : Code(language, text)
  {
    /// <summary>
    /// Code.Run checks CanExecute and throws before calling Execute, so this throw is reached only
    /// when Execute is called some other way.
    /// </summary>
    protected override void Execute(RunContext context) =>
      throw new System.NotSupportedException($"{Title} is a Markdown document and can not run");
  }
}
