// Stand-in for the scripting framework's IronPython code base; not the real framework.
using System;

using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.PythonNet;

namespace Rhino.Runtime.Code.Languages.IronPython2;

/// <summary>IronPython code: its text runs in a <see cref="ScriptScope"/> of the language's engine.</summary>
public abstract class IronPythonCode : Code
{
  readonly bool m_keepScope;
  ScriptScope m_scope;

  /// <summary>True between the begin and the end of a run group.</summary>
  protected bool m_inRunGroup;

  /// <summary>
  /// A code whose text starts as <paramref name="header"/>; <paramref name="keepScope"/> is the default of
  /// the <c>python.keepScope</c> run option (used when a run does not set it).
  /// </summary>
  protected IronPythonCode(ILanguage lang, string header, bool keepScope) : base(lang, header)
  {
    m_keepScope = keepScope;
  }

  ScriptEngine Engine => ((IIronPythonEngine)Language).Engine;

  #region run groups
  /// <summary>Begins <paramref name="group"/>: its runs share one scope until the returned object is disposed.</summary>
  public IDisposable EnterRunGroup(RunGroup group)
  {
    m_inRunGroup = true;
    BeginRunGroup(group);
    return new OnDispose(() => { try { EndRunGroup(group); } finally { m_inRunGroup = false; } });
  }

  /// <summary>Creates the group's scope (kept one when there is one).</summary>
  protected virtual void BeginRunGroup(RunGroup group) => m_scope ??= Engine.CreateScope();

  /// <summary>Drops the group's scope unless scopes are kept.</summary>
  protected virtual void EndRunGroup(RunGroup group)
  {
    if (!m_keepScope)
      m_scope = null;
  }
  #endregion

  #region run
  /// <summary>Runs before the text, with the run's scope.</summary>
  protected virtual void BeginRun(RunContext context, object scope) { }

  /// <summary>Runs after the text (also when it failed), with the run's scope.</summary>
  protected virtual void EndRun(RunContext context, object scope) { }

  /// <summary>The kept (or current group's) scope, a <see cref="ScriptScope"/>; null when none.</summary>
  protected object GetScope() => m_scope;

  /// <summary>Runs <paramref name="code"/> in <paramref name="scope"/>.</summary>
  protected void RunInScope(object scope, string code) => Engine.Execute(code, (ScriptScope)scope);

  protected override void Execute(RunContext context)
  {
    var keep = context.Options.TryGetValue(CPythonCode.KeepScopeOption, out var k) ? k is true : m_keepScope;
    using var culture = RunSupport.ApplyCulture(Language);
    var scope = (keep || m_inRunGroup ? m_scope : null) ?? Engine.CreateScope();
    if (keep || m_inRunGroup)
      m_scope = scope;
    else
      m_scope = null;
    try
    {
      foreach (var input in context.Inputs)
        scope.SetVariable(input.Key, input.Value);
      BeginRun(context, scope);
      try { Engine.Execute(Text, scope); }
      finally { EndRun(context, scope); }
      foreach (var name in context.Outputs.Names)
        context.Outputs.Set(name, scope.TryGetVariable(name, out object value) ? value : null);
    }
    catch (Exception ex)
    {
      throw new InvalidOperationException(Engine.GetService<ExceptionOperations>().FormatException(ex), ex);
    }
  }
  #endregion
}
