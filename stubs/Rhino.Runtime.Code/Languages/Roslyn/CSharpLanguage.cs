// Stand-in for the scripting framework's C# language on Roslyn; not the real framework.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.Roslyn;

/// <summary>C# 9 language (id <c>taxon@9</c>): codes are top-level statements compiled with Roslyn.</summary>
public class CSharpLanguage : Language
{
  readonly string m_name;

  /// <summary>C# language named <paramref name="name"/> with id <c>taxon@9</c>.</summary>
  public CSharpLanguage(string name, string taxon) : base(new LanguageSpec(taxon, "9"), LanguageCapabilities.Execution.EditableWith(EditorKind.Text))
  {
    m_name = name;
  }

  protected override Code CreateCodeFromText(string text) => new CSharpCode(this, text);

  /// <summary>Runs once at load: add references to <see cref="Language.Runtime"/>, set its culture.</summary>
  protected virtual void InitRuntime() { }

  protected internal override void Load()
  {
    Status.Report(0.5, $"Preparing {m_name} runtime");
    InitRuntime();
    Status.Complete();
  }
}

/// <summary>
/// C# code: compiled as C# 9 top-level statements against the framework, the runtime's and the platforms'
/// references, with the platforms' release compile guards that are on as symbols; then its entry point runs.
/// </summary>
public class CSharpCode(ILanguage language, string text) : Code(language, text)
{
  static readonly string[] s_framework = ["mscorlib.dll", "System.dll", "System.Core.dll", "Microsoft.CSharp.dll", "Facades/netstandard.dll", "Facades/System.Runtime.dll"];
  string m_compiled;
  MethodInfo m_entry;

  protected override void Execute(RunContext context)
  {
    var entry = Compile();
    using var culture = RunSupport.ApplyCulture(Language);
    try
    {
      entry.Invoke(null, entry.GetParameters().Length == 0 ? null : [Array.Empty<string>()]);
    }
    catch (TargetInvocationException ex) when (ex.InnerException is not null)
    {
      ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
    }
  }

  /// <summary>Compiles the text (once per text and symbol set) and returns its entry point.</summary>
  MethodInfo Compile()
  {
    var platforms = RhinoCode.Platforms.ToList();
    var symbols = platforms.SelectMany(p => p.GetCompileGuards(BuildKind.Release)).Where(g => g.Value).Select(g => g.Name).Distinct().ToArray();
    var key = string.Join(";", symbols) + "\n" + Text;
    if (m_compiled == key)
      return m_entry;

    var fw = Path.GetDirectoryName(typeof(object).Assembly.Location);
    var refs = s_framework.Select(f => Path.Combine(fw, f))
      .Concat(Language.Runtime.References.Select(r => r.Location))
      .Concat(platforms.SelectMany(p => p.References).Select(r => r.Location))
      .Where(File.Exists)
      .GroupBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase)
      .Select(g => MetadataReference.CreateFromFile(g.First()));

    var tree = CSharpSyntaxTree.ParseText(Text, new CSharpParseOptions(Microsoft.CodeAnalysis.CSharp.LanguageVersion.CSharp9, preprocessorSymbols: symbols));
    var compilation = CSharpCompilation.Create("csharp_" + Guid.NewGuid().ToString("N"), [tree], refs,
      new CSharpCompilationOptions(OutputKind.ConsoleApplication));
    using var image = new MemoryStream();
    var result = compilation.Emit(image);
    if (!result.Success)
      throw new InvalidOperationException("C# compile errors:" + Environment.NewLine +
        string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));

    m_entry = Assembly.Load(image.ToArray()).EntryPoint;
    m_compiled = key;
    return m_entry;
  }
}
