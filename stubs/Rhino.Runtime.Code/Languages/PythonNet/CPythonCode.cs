// Stand-in for the scripting framework's Python 3 code base on Python.NET; not the real framework.
using System;
using System.Threading;

using Python.Runtime;

using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.PythonNet;

/// <summary>
/// Python 3 code: its text runs in a <see cref="PyModule"/> scope under the engine's lock, from any thread.
/// </summary>
public abstract class CPythonCode : Code
{
  /// <summary>Run option: when true the scope is kept across runs.</summary>
  public const string KeepScopeOption = "python.keepScope";

  readonly bool m_keepScope;
  PyModule m_scope;

  /// <summary>True between the begin and the end of a run group.</summary>
  protected bool m_inRunGroup;

  /// <summary>
  /// A code whose text starts as <paramref name="header"/>; <paramref name="keepScope"/> is the default of
  /// the <c>python.keepScope</c> run option (used when a run does not set it).
  /// </summary>
  protected CPythonCode(ILanguage lang, string header, bool keepScope) : base(lang, header)
  {
    m_keepScope = keepScope;
  }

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
    using var gil = GIL();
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
  /// <summary>Runs under the lock before the text, with the run's scope.</summary>
  protected virtual void BeginRun(RunContext context, object scope) { }

  /// <summary>Runs under the lock after the text (also when it failed), with the run's scope.</summary>
  protected virtual void EndRun(RunContext context, object scope) { }

  /// <summary>The kept (or current group's) scope, a <see cref="PyModule"/>; null when none.</summary>
  protected object GetScope() => m_scope;

  /// <summary>Takes the engine's lock (reentrant).</summary>
  protected IDisposable GIL() => Py.GIL();

  /// <summary>Runs <paramref name="code"/> in <paramref name="scope"/>.</summary>
  protected void RunInScope(object scope, string code)
  {
    using var gil = GIL();
    ((PyModule)scope).Exec(code);
  }

  protected override void Execute(RunContext context)
  {
    var keep = context.Options.TryGetValue(KeepScopeOption, out var k) ? k is true : m_keepScope;
    using var culture = RunSupport.ApplyCulture(Language);
    using var gil = GIL();
    if (!keep && !m_inRunGroup)
      DropScope();
    var scope = m_scope ?? NewScope();
    if (keep || m_inRunGroup)
      m_scope = scope;
    try
    {
      foreach (var input in context.Inputs)
        scope.Set(input.Key, input.Value);
      BeginRun(context, scope);
      try { scope.Exec(Text); }
      finally { EndRun(context, scope); }
      foreach (var name in context.Outputs.Names)
        context.Outputs.Set(name, scope.Contains(name) ? ToClr(scope.Get(name)) : null);
    }
    catch (PythonException ex)
    {
      throw new InvalidOperationException(ex.Traceback is null ? $"{ex.Type.Name}: {ex.Message}" : ex.Format(), ex);
    }
    finally
    {
      if (scope != m_scope)
        scope.Dispose();
    }
  }
  #endregion

  static PyModule NewScope() => Py.CreateScope("__main__");

  void DropScope()
  {
    if (m_scope is null)
      return;
    using var gil = GIL();
    m_scope.Dispose();
    m_scope = null;
  }

  /// <summary>Python ints come back as int (or long); others as their .NET value or the Python object.</summary>
  static object ToClr(PyObject value)
  {
    var o = value.AsManagedObject(typeof(object));
    if (o is not PyInt i)
      return o;
    var l = i.ToInt64();
    return l is >= int.MinValue and <= int.MaxValue ? (int)l : (object)l;
  }
}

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
