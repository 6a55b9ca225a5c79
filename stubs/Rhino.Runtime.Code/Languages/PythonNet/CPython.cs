// Stand-in for the scripting framework's Python 3 language base on Python.NET; not the real framework.
using System.Collections.Generic;
using System.Linq;

using Python.Runtime;

namespace Rhino.Runtime.Code.Languages.PythonNet;

/// <summary>
/// Python 3 language on Python.NET (the interpreter named by the <c>PYTHONNET_PYDLL</c> setting).
/// The engine is started once per process and may then be used from any thread under <see cref="Py.GIL"/>.
/// </summary>
public abstract class CPython<TCode> : PythonLanguage<TCode> where TCode : CPythonCode
{
  /// <summary>Python 3 language named <paramref name="name"/> with id <c>taxon@3</c>.</summary>
  protected CPython(string name, string taxon) : base(name, taxon, "3") { }

  /// <summary>Stops the engine.</summary>
  public override void Shutdown() => PythonNetEngine.Stop();

  private protected override (int, int, int) StartEngine()
  {
    PythonNetEngine.Start();
    using var gil = Py.GIL();
    using var v = Py.Import("sys").GetAttr("version_info");
    return (v[0].As<int>(), v[1].As<int>(), v[2].As<int>());
  }

  private protected override void UpdatePaths(List<string> added, IEnumerable<string> paths)
  {
    if (!PythonEngine.IsInitialized)
      return;
    using var gil = Py.GIL();
    using var path = Py.Import("sys").GetAttr("path");
    var current = path.As<string[]>().ToList();
    lock (added)
    {
      foreach (var p in added)
        if (current.IndexOf(p) is int i and >= 0) { path.InvokeMethod("pop", new PyInt(i)); current.RemoveAt(i); }
      added.Clear();
      foreach (var p in paths)
        if (!current.Contains(p)) { path.InvokeMethod("append", new PyString(p)); current.Add(p); added.Add(p); }
    }
  }
}

/// <summary>The one Python.NET engine of the process.</summary>
static class PythonNetEngine
{
  static readonly object s_lock = new();

  public static void Start()
  {
    lock (s_lock)
    {
      if (PythonEngine.IsInitialized)
        return;
      PythonEngine.Initialize();
      // Embedded, print is block-buffered on a pipe (and lost at exit): flush each line, as the host's console does.
      PythonEngine.Exec("import sys\nfor s in (sys.stdout, sys.stderr): s.reconfigure(line_buffering=True)");
      // Releases the lock the initializing thread holds, so any thread can take it.
      PythonEngine.BeginAllowThreads();
    }
  }

  public static void Stop()
  {
    lock (s_lock)
      if (PythonEngine.IsInitialized)
        PythonEngine.Shutdown();
  }
}
