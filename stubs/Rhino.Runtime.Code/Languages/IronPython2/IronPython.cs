// Stand-in for the scripting framework's IronPython language base; not the real framework.
using System.Collections.Generic;
using System.Linq;

using Microsoft.Scripting.Hosting;

namespace Rhino.Runtime.Code.Languages.IronPython2;

/// <summary>
/// IronPython language (id <c>taxon@2</c>) on the IronPython 3.4 engine, the nearest one served:
/// Python-2-only syntax does not parse.
/// </summary>
public abstract class IronPython<TCode> : PythonLanguage<TCode>, IIronPythonEngine where TCode : IronPythonCode
{
  ScriptEngine m_engine;
  ScriptEngine IIronPythonEngine.Engine => m_engine;

  /// <summary>IronPython language named <paramref name="name"/> with id <c>taxon@2</c>.</summary>
  protected IronPython(string name, string taxon) : base(name, taxon, "2") { }

  /// <summary>Names the runtime folder from the engine's language version.</summary>
  protected override string CreateRuntimeId(int major, int minor, int patch) => $"ipy{major}{minor}";

  /// <summary>Stops the engine.</summary>
  public override void Shutdown() => m_engine?.Runtime.Shutdown();

  private protected override (int, int, int) StartEngine()
  {
    m_engine = global::IronPython.Hosting.Python.CreateEngine();
    var v = m_engine.LanguageVersion;
    return (v.Major, v.Minor, v.Build);
  }

  private protected override void UpdatePaths(List<string> added, IEnumerable<string> wanted)
  {
    lock (added)
    {
      var paths = m_engine.GetSearchPaths().Except(added).ToList();
      added.Clear();
      added.AddRange(wanted.Except(paths));
      m_engine.SetSearchPaths(paths.Concat(added).ToList());
    }
  }
}

/// <summary>Gives the codes their language's engine.</summary>
interface IIronPythonEngine
{
  ScriptEngine Engine { get; }
}
