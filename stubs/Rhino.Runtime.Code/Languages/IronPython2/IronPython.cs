// Stand-in for the scripting framework's IronPython language base; not the real framework.
using System.Collections.Generic;
using System.Linq;

using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code.Editing;

namespace Rhino.Runtime.Code.Languages.IronPython2;

/// <summary>
/// IronPython language (id <c>taxon@2</c>) on the IronPython 3.4 engine, the nearest one served:
/// Python-2-only syntax does not parse.
/// </summary>
public abstract class IronPython<TCode> : Language, IIronPythonEngine where TCode : IronPythonCode
{
  readonly string m_name;
  readonly List<string> m_added = [];

  /// <summary>IronPython language named <paramref name="name"/> with id <c>taxon@2</c>.</summary>
  protected IronPython(string name, string taxon) : base(new LanguageSpec(taxon, "2"), LanguageCapabilities.Execution.EditableWith(EditorKind.Text))
  {
    m_name = name;
  }

  ScriptEngine m_engine;
  ScriptEngine IIronPythonEngine.Engine => m_engine;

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
  protected virtual string CreateRuntimeId(int major, int minor, int patch) => $"ipy{major}{minor}";

  /// <summary>Runs after the engine started, before the paths are put on <c>sys.path</c>.</summary>
  protected virtual void InitRuntime(PythonLanguageConfigs configs) { }

  /// <summary>Runs once the packages and search paths are on <c>sys.path</c>.</summary>
  protected virtual void OnRuntimeReady() { }

  protected internal override void Load()
  {
    Status.Report(0.1, $"Starting {m_name}");
    m_engine = global::IronPython.Hosting.Python.CreateEngine();
    var v = m_engine.LanguageVersion;
    Runtime.SetDirectory(CreateRuntimeId(v.Major, v.Minor, v.Build));

    Status.Report(0.4, $"Preparing {m_name} runtime");
    InitRuntime(new PythonLanguageConfigs());

    Status.Report(0.8, $"Setting {m_name} search paths");
    UpdatePaths();
    Environs.SearchPathsChanged += (_, _) => UpdatePaths();

    OnRuntimeReady();
    Status.Complete();
  }

  /// <summary>Stops the engine.</summary>
  public override void Shutdown() => m_engine?.Runtime.Shutdown();

  /// <summary>Replaces the paths this language added to <c>sys.path</c> with the packages and search paths.</summary>
  void UpdatePaths()
  {
    lock (m_added)
    {
      var paths = m_engine.GetSearchPaths().Except(m_added).ToList();
      m_added.Clear();
      m_added.AddRange(Runtime.Packages.Concat(Environs.SearchPaths).Distinct().Except(paths));
      m_engine.SetSearchPaths(paths.Concat(m_added).ToList());
    }
  }
}

/// <summary>Gives the codes their language's engine.</summary>
interface IIronPythonEngine
{
  ScriptEngine Engine { get; }
}
