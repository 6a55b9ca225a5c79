// Stand-in for the scripting framework's execution types (Rhino.Runtime.Code.Execution); not the real framework.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Execution;

#region run

/// <summary>Options, inputs and outputs of one run.</summary>
public sealed class RunContext(bool withRestart = false)
{
  public bool WithRestart { get; } = withRestart;
  public IDictionary<string, object> Options { get; } = new Dictionary<string, object>();
  public ContextParams Inputs { get; } = new();
  /// <summary>The caller sets the names it wants (value null); the runtime fills them after the run.</summary>
  public ContextParams Outputs { get; } = new();
  public bool RestorePackages { get; set; }
  public ContextProgressReporter ProgressReporter { get; set; }
}

/// <summary>Named values of a run, in the order they were set.</summary>
public sealed class ContextParams : IEnumerable<KeyValuePair<string, object>>
{
  readonly Dictionary<string, object> m_values = new();
  readonly List<string> m_names = new();

  public IEnumerable<string> Names => m_names;

  public object this[string name]
  {
    get => m_values[name];
    set => Set(name, value);
  }

  public bool Contains(string name) => m_values.ContainsKey(name);

  public void Set(string name, object value)
  {
    if (!m_values.ContainsKey(name))
      m_names.Add(name);
    m_values[name] = value;
  }

  public bool TryGet(string name, out object value) => m_values.TryGetValue(name, out value);

  public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
  {
    foreach (var name in m_names)
      yield return new KeyValuePair<string, object>(name, m_values[name]);
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A group of runs that share begin and end steps.</summary>
public class RunGroup(string name)
{
  public string Name { get; } = name;
}

/// <summary>Names the context a run opens in a platform document.</summary>
public sealed class ContextIdentity(string name)
{
  public string Name { get; } = name;
}

/// <summary>Converts values between a platform and a language's parameters.</summary>
public interface IParamValueConverter { }

#endregion

#region compile

/// <summary>An assembly file to compile against.</summary>
public sealed class CompileReference
{
  CompileReference(string location) => Location = location;

  public static CompileReference FromAssembly(Assembly assembly) => new(assembly.Location);

  public string Location { get; }
}

/// <summary>A preprocessor symbol and whether it is defined.</summary>
public sealed class CompileGuard(string name, bool value)
{
  public string Name { get; } = name;
  public bool Value { get; } = value;
}

public enum BuildKind { Debug, Release }

#endregion

#region progress

/// <summary>One progress step: message, value (0..1), completion.</summary>
public sealed class ProgressReport(string message, double value = 0, bool isComplete = false)
{
  public string Message { get; } = message;
  public double Value { get; } = value;
  public bool IsComplete { get; } = isComplete;
}

/// <summary>Receives the progress of a run (e.g. package restore).</summary>
public abstract class ContextProgressReporter(bool silent)
{
  public bool Silent { get; } = silent;

  /// <summary>True when this reporter is silent or there is nothing to report.</summary>
  public bool IsSilent(ProgressReport report) => Silent || report is null;

  public abstract void Report(ProgressReport report);
}

/// <summary>Receives language load reports and language status changes while waiting for languages.</summary>
public interface IProgressWaitStateResponder : LanguageRegistry.ILanguageLoadReporter
{
  void StatusChanged(ILanguage language, ProgressChangedEventArgs args);
}

/// <inheritdoc cref="IProgressWaitStateResponder"/>
public interface IProgressWaitStateResponderAsync
{
  Task LoadProgressChangedAsync(LanguageLoadProgressReport report);
  Task StatusChangedAsync(ILanguage language, ProgressChangedEventArgs args);
}

#endregion
