// Stand-in for the scripting framework's codes, sources and results (Rhino.Runtime.Code); not the real framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code;

#region code

/// <summary>A piece of text in a language that can run.</summary>
public abstract class Code
{
  protected Code(ILanguage language, string text)
  {
    Language = language ?? throw new ArgumentNullException(nameof(language));
    Text = text ?? string.Empty;
  }

  /// <summary>Title a new code starts with.</summary>
  public static string DefaultTitle { get; } = "Untitled";

  public Guid Id { get; internal set; } = Guid.NewGuid();
  public string Title { get; set; } = DefaultTitle;
  public string Text { get; set; }
  public ILanguage Language { get; }
  public LanguageSpec LanguageSpec => Language.Id;

  /// <summary>
  /// Runs the code: restores packages when asked, then executes inside the active document's context of the
  /// first registered platform (when there is one). Non-executable languages throw <see cref="NotSupportedException"/>.
  /// </summary>
  public void Run(RunContext context)
  {
    context ??= new RunContext();
    if (!Language.Capabilities.CanExecute)
      throw new NotSupportedException($"{LanguageSpec} is not an executable language; \"{Title}\" can not run");

    var platform = RhinoCode.Platforms.FirstOrDefault();
    if (context.RestorePackages)
      RestorePackages(context, platform);

    var document = platform?.ActiveDocument;
    if (document is null)
    {
      Execute(context);
      return;
    }

    var id = new ContextIdentity(Title);
    bool begun = document.TryBeginContext(id, out var state);
    try { Execute(context); }
    finally
    {
      if (begun)
        document.TryEndContext(id, state);
    }
  }

  protected abstract void Execute(RunContext context);

  /// <summary>Package restore stand-in: nothing is downloaded, progress and completion are reported.</summary>
  void RestorePackages(RunContext context, Platform.IPlatform platform)
  {
    if (platform is not null && !platform.Options.CanAccessInternet)
    {
      RhinoCode.Logger.Warn($"Package restore skipped for \"{Title}\": internet access is not allowed");
      return;
    }

    Report(context.ProgressReporter, new ProgressReport($"Restoring packages of {Title}", 0));
    Report(context.ProgressReporter, new ProgressReport($"Restored packages of {Title}", 1, true));
  }

  static void Report(ContextProgressReporter reporter, ProgressReport report)
  {
    if (reporter is not null && !reporter.IsSilent(report))
      reporter.Report(report);
  }
}

#endregion

#region sources

/// <summary>Source text of a language spec, optionally at a URI.</summary>
public class SourceCode
{
  public SourceCode(LanguageSpec spec, string text, Uri uri = null)
  {
    LanguageSpec = spec ?? throw new ArgumentNullException(nameof(spec));
    Text = text ?? string.Empty;
    Uri = uri;
    Title = uri is null
      ? Code.DefaultTitle
      : Uri.UnescapeDataString(Path.GetFileName(uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString));
  }

  public LanguageSpec LanguageSpec { get; }
  public string Text { get; }
  public Uri Uri { get; }
  /// <summary>File name of <see cref="Uri"/>, or <see cref="Code.DefaultTitle"/>.</summary>
  public string Title { get; }

  /// <summary>Creates a code through the latest language matching <see cref="LanguageSpec"/>.</summary>
  public virtual Code CreateCode()
  {
    var language = RhinoCode.Languages.QueryLatest(LanguageSpec)
      ?? throw new InvalidOperationException($"No language is available for {LanguageSpec}");
    var code = language.CreateCode(Text);
    if (Uri is not null)
      code.Title = Title;
    return code;
  }

  protected static Code ResetCodeId(Code code, Guid id)
  {
    code.Id = id;
    return code;
  }
}

/// <summary>Ordered sources under a root URI.</summary>
public class SourceLibrary(Uri root, bool isReadOnly) : IEnumerable<SourceCode>
{
  readonly List<SourceCode> m_sources = new();

  public Uri Root { get; } = root;
  public bool IsReadOnly { get; } = isReadOnly;

  public void Add(SourceCode source) => m_sources.Add(source ?? throw new ArgumentNullException(nameof(source)));

  public IEnumerator<SourceCode> GetEnumerator() => m_sources.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

#endregion

/// <summary>Outcome of a validation: success, or failure with a message.</summary>
public sealed class Result
{
  Result(bool success, string message)
  {
    Success = success;
    Message = message;
  }

  public static Result Ok { get; } = new(true, null);
  public static Result Fail(string message) => new(false, message);

  public bool Success { get; }
  public string Message { get; }
}
