/*
 * Adapts the PythonScript base to the latest registered Python 3 language. Only script execution
 * and search-path access work; every other member throws NotSupportedException. ExecuteScript
 * wraps the text as Python 3 source and runs it through RhinoCode. Its run context restores
 * packages and shows that progress on the status bar. Failures are logged and returned as false
 * rather than thrown. Search paths are read from and written to the environment of the language
 * instance captured at construction.
 */
using System.Linq;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodePlatform.Rhino3D.Languages;

public sealed class Python3Script : PythonScript
{
  /// <summary>
  /// Queried once in the constructor. GetSearchPaths and SetSearchPaths both work through its
  /// Environs.
  /// </summary>
  private readonly ILanguage _python3;

  public Python3Script()
  {
    _python3 = RhinoCode.Languages.QueryLatest(LanguageSpec.Python3);
  }

  public override PythonCompiledCode Compile(string script)
  {
    throw new System.NotSupportedException();
  }

  public override object EvaluateExpression(string statements, string expression)
  {
    throw new System.NotSupportedException();
  }

  public override bool ExecuteFile(string path)
  {
    throw new System.NotSupportedException();
  }

  public override bool ExecuteFileInScope(string path)
  {
    throw new System.NotSupportedException();
  }

  public override bool ExecuteScript(string script)
  {
    // The context turns on package restore and sends its progress to
    // RhinoProgressBarRestoreReporter, which drives the status-bar meter.
    var runCtx = new RunContext(withRestart:true) 
                 {
                   RestorePackages = true,
                   ProgressReporter = new RhinoProgressBarRestoreReporter()
                 };

    try
    {
      // Any exception from the run lands in the catch below, so true means only that RunScript
      // returned without throwing.
      RhinoCode.RunScript(new SourceCode(LanguageSpec.Python3, script), runCtx);
      return true;
    }
    catch (System.Exception e)
    {
      // The full exception text goes to the RhinoCode logger; the caller sees only false.
      RhinoCode.Logger.Error($"Error running RhinoCommon Python 3 script | {e}");
    }

    return false;
  }
  
  public override string GetStackTraceFromException(System.Exception ex)
  {
    throw new System.NotSupportedException();
  }

  public override object CreateTextEditorControl(string script, System.Action<string> helpcallback)
  {
    throw new System.NotSupportedException();
  }

  public override bool ContainsVariable(string name)
  {
    throw new System.NotSupportedException();
  }

  public override System.Collections.Generic.IEnumerable<string> GetVariableNames()
  {
    throw new System.NotSupportedException();
  }

  public override object GetVariable(string name)
  {
    throw new System.NotSupportedException();
  }

  public override void SetVariable(string name, object value)
  {
    throw new System.NotSupportedException();
  }

  public override void RemoveVariable(string name)
  {
    throw new System.NotSupportedException();
  }

  protected override string[] GetSearchPaths()
  {
    // ToArray takes a snapshot, so changing the returned array does not change the language's
    // paths; use SetSearchPaths for that.
    return _python3.Environs.SearchPaths.ToArray();
  }

  protected override void SetSearchPaths(string[] paths)
  {
    _python3.Environs.SetSearchPaths(paths);
  }
}
