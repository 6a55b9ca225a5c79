// Stand-in for the scripting framework's Python 3 code base on Python.NET; not the real framework.
using System;

using Python.Runtime;

namespace Rhino.Runtime.Code.Languages.PythonNet;

/// <summary>
/// Python 3 code: its text runs in a <see cref="PyModule"/> scope under the engine's lock, from any thread.
/// </summary>
public abstract class CPythonCode : PythonCode<PyModule>
{
  /// <summary>
  /// A code whose text starts as <paramref name="header"/>; <paramref name="keepScope"/> is the default of
  /// the <c>python.keepScope</c> run option (used when a run does not set it).
  /// </summary>
  protected CPythonCode(ILanguage lang, string header, bool keepScope) : base(lang, header, keepScope) { }

  /// <summary>Takes the engine's lock (reentrant).</summary>
  protected IDisposable GIL() => Py.GIL();

  private protected override IDisposable Lock() => GIL();
  private protected override PyModule NewScope() => Py.CreateScope("__main__");
  private protected override void Free(PyModule scope) => scope.Dispose();
  private protected override void SetVariable(PyModule scope, string name, object value) => scope.Set(name, value);
  private protected override object GetVariable(PyModule scope, string name) => scope.Contains(name) ? ToClr(scope.Get(name)) : null;
  private protected override void Exec(PyModule scope, string code) => scope.Exec(code);
  private protected override string ErrorMessage(Exception ex) =>
    ex is not PythonException p ? null : p.Traceback is null ? $"{p.Type.Name}: {p.Message}" : p.Format();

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
