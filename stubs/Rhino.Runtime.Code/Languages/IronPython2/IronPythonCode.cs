// Stand-in for the scripting framework's IronPython code base; not the real framework.
using System;

using Microsoft.Scripting.Hosting;

namespace Rhino.Runtime.Code.Languages.IronPython2;

/// <summary>IronPython code: its text runs in a <see cref="ScriptScope"/> of the language's engine.</summary>
public abstract class IronPythonCode : PythonCode<ScriptScope>
{
  /// <summary>
  /// A code whose text starts as <paramref name="header"/>; <paramref name="keepScope"/> is the default of
  /// the <c>python.keepScope</c> run option (used when a run does not set it).
  /// </summary>
  protected IronPythonCode(ILanguage lang, string header, bool keepScope) : base(lang, header, keepScope) { }

  ScriptEngine Engine => ((IIronPythonEngine)Language).Engine;

  private protected override ScriptScope NewScope() => Engine.CreateScope();
  private protected override void SetVariable(ScriptScope scope, string name, object value) => scope.SetVariable(name, value);
  private protected override object GetVariable(ScriptScope scope, string name) => scope.TryGetVariable(name, out object value) ? value : null;
  private protected override void Exec(ScriptScope scope, string code) => Engine.Execute(code, scope);
  private protected override string ErrorMessage(Exception ex) => Engine.GetService<ExceptionOperations>().FormatException(ex);
}
