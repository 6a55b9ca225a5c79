// Stand-in for the scripting framework's shared Python language and code bases; not the real framework.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages;

#region language
/// <summary>Python language: makes its codes and loads its runtime; the engine itself is the subclass's.</summary>
public abstract class PythonLanguage<TCode> : Language where TCode : Code
{
  readonly string m_name;
  readonly List<string> m_added = [];

  private protected PythonLanguage(string name, string taxon, string version) : base(new LanguageSpec(taxon, version), LanguageCapabilities.Execution.EditableWith(EditorKind.Text))
  {
    m_name = name;
  }

  /// <summary>A new code with the language's header as text.</summary>
  public abstract TCode CreateCode();

  /// <summary>A new code holding <paramref name="text"/>.</summary>
  public TCode CreateCode(string text)
  {
    var code = CreateCode();
    code.Text = text;
    return code;
  }

  protected override Code CreateCodeFromText(string text) => CreateCode(text);

  /// <summary>Names the runtime folder from the engine's language version.</summary>
  protected virtual string CreateRuntimeId(int major, int minor, int patch) => $"py{major}{minor}";

  /// <summary>Runs after the engine started, before the paths are put on <c>sys.path</c>.</summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs) { }

  /// <summary>Settings of the language and its language server, as <see cref="InitRuntime"/> left them.</summary>
  public PythonLanguageConfigs Configs { get; } = new();

  /// <summary>Runs once the packages and search paths are on <c>sys.path</c>.</summary>
  protected virtual void OnRuntimeReady() { }

  /// <summary>Starts the engine; returns its language version.</summary>
  private protected abstract (int, int, int) StartEngine();

  /// <summary>Locking <paramref name="added"/>, replaces the paths it lists on <c>sys.path</c> with those of <paramref name="paths"/> not there yet.</summary>
  private protected abstract void UpdatePaths(List<string> added, IEnumerable<string> paths);

  void UpdatePaths() => UpdatePaths(m_added, Runtime.Packages.Concat(Environs.SearchPaths).Distinct());

  protected internal override void Load()
  {
    Status.Report(0.1, $"Starting {m_name}");
    var (major, minor, patch) = StartEngine();
    Runtime.SetDirectory(CreateRuntimeId(major, minor, patch));

    Status.Report(0.4, $"Preparing {m_name} runtime");
    InitRuntime(Configs);

    Status.Report(0.8, $"Setting {m_name} search paths");
    UpdatePaths();
    Environs.SearchPathsChanged += (_, _) => UpdatePaths();

    OnRuntimeReady();
    Status.Complete();
  }
}
#endregion

#region code
/// <summary>Python code: its text runs in a <typeparamref name="TScope"/> of the language's engine.</summary>
public abstract class PythonCode<TScope> : Code where TScope : class
{
  /// <summary>Run option: when true the scope is kept across runs.</summary>
  public const string KeepScopeOption = "python.keepScope";

  readonly bool m_keepScope;
  TScope m_scope;

  /// <summary>True between the begin and the end of a run group.</summary>
  protected bool m_inRunGroup;

  private protected PythonCode(ILanguage lang, string header, bool keepScope) : base(lang, header)
  {
    m_keepScope = keepScope;
  }

  #region engine
  /// <summary>The engine's lock, held while a scope is used; null when there is none.</summary>
  private protected virtual IDisposable Lock() => null;
  private protected abstract TScope NewScope();
  /// <summary>Releases a scope that is no longer used.</summary>
  private protected virtual void Free(TScope scope) { }
  private protected abstract void SetVariable(TScope scope, string name, object value);
  /// <summary>The variable's value; null when not set.</summary>
  private protected abstract object GetVariable(TScope scope, string name);
  private protected abstract void Exec(TScope scope, string code);
  /// <summary>The message of an error raised by the text; null for other errors.</summary>
  private protected abstract string ErrorMessage(Exception ex);
  #endregion

  #region run groups
  /// <summary>Begins <paramref name="group"/>: its runs share one scope until the returned object is disposed.</summary>
  public IDisposable EnterRunGroup(RunGroup group)
  {
    m_inRunGroup = true;
    BeginRunGroup(group);
    return new OnDispose(() => { try { EndRunGroup(group); } finally { m_inRunGroup = false; } });
  }

  /// <summary>Creates the group's scope (kept one when there is one).</summary>
  protected virtual void BeginRunGroup(RunGroup group)
  {
    using var l = Lock();
    m_scope ??= NewScope();
  }

  /// <summary>Drops the group's scope unless scopes are kept.</summary>
  protected virtual void EndRunGroup(RunGroup group)
  {
    if (!m_keepScope)
      DropScope();
  }
  #endregion

  #region run
  /// <summary>Runs before the text, with the run's scope (under the engine's lock, if any).</summary>
  protected virtual void BeginRun(RunContext context, object scope) { }

  /// <summary>Runs after the text (also when it failed), with the run's scope (under the engine's lock, if any).</summary>
  protected virtual void EndRun(RunContext context, object scope) { }

  /// <summary>The kept (or current group's) scope; null when none.</summary>
  protected object GetScope() => m_scope;

  /// <summary>Runs <paramref name="code"/> in <paramref name="scope"/>.</summary>
  protected void RunInScope(object scope, string code)
  {
    using var l = Lock();
    Exec((TScope)scope, code);
  }

  protected override void Execute(RunContext context)
  {
    var keep = context.Options.TryGetValue(KeepScopeOption, out var k) ? k is true : m_keepScope;
    using var culture = RunSupport.ApplyCulture(Language);
    using var l = Lock();
    if (!keep && !m_inRunGroup)
      DropScope();
    var scope = m_scope ?? NewScope();
    if (keep || m_inRunGroup)
      m_scope = scope;
    try
    {
      foreach (var input in context.Inputs)
        SetVariable(scope, input.Key, input.Value);
      BeginRun(context, scope);
      try { Exec(scope, Text); }
      finally { EndRun(context, scope); }
      foreach (var name in context.Outputs.Names)
        context.Outputs.Set(name, GetVariable(scope, name));
    }
    catch (Exception ex)
    {
      if (ErrorMessage(ex) is not { } message)
        throw;
      throw new InvalidOperationException(message, ex);
    }
    finally
    {
      if (scope != m_scope)
        Free(scope);
    }
  }
  #endregion

  void DropScope()
  {
    if (m_scope is null)
      return;
    using var l = Lock();
    Free(m_scope);
    m_scope = null;
  }
}
#endregion

/// <summary>Runs an action once, when disposed.</summary>
sealed class OnDispose(Action action) : IDisposable
{
  Action m_action = action;
  public void Dispose() { m_action?.Invoke(); m_action = null; }
}

/// <summary>Helpers the language runtimes share.</summary>
static class RunSupport
{
  /// <summary>Runs on this thread with the language runtime's culture until disposed.</summary>
  public static IDisposable ApplyCulture(ILanguage language)
  {
    var thread = Thread.CurrentThread;
    var culture = thread.CurrentCulture;
    thread.CurrentCulture = language.Runtime.CurrentCulture ?? culture;
    return new OnDispose(() => thread.CurrentCulture = culture);
  }
}
