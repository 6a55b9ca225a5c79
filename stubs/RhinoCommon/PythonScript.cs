// Stand-in for the host's Python scripting entry point (RhinoCommon); not the real host.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime;

/// <summary>Compiled Python code.</summary>
public abstract class PythonCompiledCode { }

/// <summary>The host's Python script engine, implemented by a scripting plug-in.</summary>
public abstract class PythonScript
{
  /// <summary>Module search paths (read and written through the engine).</summary>
  public string[] SearchPaths
  {
    get => GetSearchPaths();
    set => SetSearchPaths(value);
  }

  /// <summary>Compiles a script.</summary>
  public abstract PythonCompiledCode Compile(string script);
  /// <summary>Runs statements, then evaluates an expression.</summary>
  public abstract object EvaluateExpression(string statements, string expression);
  /// <summary>Runs a script file.</summary>
  public abstract bool ExecuteFile(string path);
  /// <summary>Runs a script file in this engine's scope.</summary>
  public abstract bool ExecuteFileInScope(string path);
  /// <summary>Runs a script; true on success.</summary>
  public abstract bool ExecuteScript(string script);
  /// <summary>The Python stack trace of an exception.</summary>
  public abstract string GetStackTraceFromException(Exception ex);
  /// <summary>Creates an editor control for a script.</summary>
  public abstract object CreateTextEditorControl(string script, Action<string> helpcallback);
  /// <summary>Whether the scope has a variable.</summary>
  public abstract bool ContainsVariable(string name);
  /// <summary>Variable names of the scope.</summary>
  public abstract IEnumerable<string> GetVariableNames();
  /// <summary>A variable of the scope.</summary>
  public abstract object GetVariable(string name);
  /// <summary>Sets a variable of the scope.</summary>
  public abstract void SetVariable(string name, object value);
  /// <summary>Removes a variable of the scope.</summary>
  public abstract void RemoveVariable(string name);
  /// <summary>Gets the module search paths.</summary>
  protected abstract string[] GetSearchPaths();
  /// <summary>Sets the module search paths.</summary>
  protected abstract void SetSearchPaths(string[] paths);
}
