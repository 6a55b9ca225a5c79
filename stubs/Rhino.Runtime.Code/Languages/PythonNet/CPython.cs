// Stand-in for the scripting framework's Python 3 language base on Python.NET; not the real framework.
using System;
using System.Collections.Generic;
using System.Linq;

using Python.Runtime;

using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Languages.PythonNet;

/// <summary>
/// Python 3 language on Python.NET (the interpreter named by the <c>PYTHONNET_PYDLL</c> setting).
/// The engine is started once per process and may then be used from any thread under <see cref="Py.GIL"/>.
/// </summary>
public abstract class CPython<TCode> : Language where TCode : CPythonCode
{
  readonly string m_name;
  readonly List<string> m_added = [];

  /// <summary>Python 3 language named <paramref name="name"/> with id <c>taxon@3</c>.</summary>
  protected CPython(string name, string taxon) : base(new LanguageSpec(taxon, "3"), LanguageCapabilities.Execution.EditableWith(EditorKind.Text))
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

  /// <summary>Names the runtime folder from the interpreter version.</summary>
  protected virtual string CreateRuntimeId(int major, int minor, int patch) => $"py{major}{minor}";

  /// <summary>Runs after the engine started, before the paths are put on <c>sys.path</c>.</summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs) { }

  /// <summary>Runs once the packages and search paths are on <c>sys.path</c>.</summary>
  protected virtual void OnRuntimeReady() { }

  protected internal override void Load()
  {
    Status.Report(0.1, $"Starting {m_name}");
    PythonNetEngine.Start();

    string id;
    using (Py.GIL())
    {
      using var v = Py.Import("sys").GetAttr("version_info");
      id = CreateRuntimeId(v[0].As<int>(), v[1].As<int>(), v[2].As<int>());
    }
    Runtime.SetDirectory(id);

    Status.Report(0.4, $"Preparing {m_name} runtime");
    InitRuntime(new PythonLanguageConfigs());

    Status.Report(0.8, $"Setting {m_name} search paths");
    UpdatePaths();
    Environs.SearchPathsChanged += (_, _) => UpdatePaths();

    OnRuntimeReady();
    Status.Complete();
  }

  /// <summary>Stops the engine.</summary>
  public override void Shutdown() => PythonNetEngine.Stop();

  /// <summary>Replaces the paths this language added to <c>sys.path</c> with the packages and search paths.</summary>
  void UpdatePaths()
  {
    if (!PythonEngine.IsInitialized)
      return;
    using var gil = Py.GIL();
    using var path = Py.Import("sys").GetAttr("path");
    var current = path.As<string[]>().ToList();
    lock (m_added)
    {
      foreach (var p in m_added)
        if (current.IndexOf(p) is int i and >= 0) { path.InvokeMethod("pop", new PyInt(i)); current.RemoveAt(i); }
      m_added.Clear();
      foreach (var p in Runtime.Packages.Concat(Environs.SearchPaths).Distinct())
        if (!current.Contains(p)) { path.InvokeMethod("append", new PyString(p)); current.Add(p); m_added.Add(p); }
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
