// Stand-in for the host's runtime utilities (RhinoCommon): exception reports and named callbacks; not the real host.
using System;
using System.Collections.Generic;

namespace Rhino.Runtime;

/// <summary>Parameters passed to a named callback.</summary>
public class NamedParametersEventArgs : EventArgs { }

/// <summary>Host utilities.</summary>
public static class HostUtils
{
  static readonly Dictionary<string, EventHandler<NamedParametersEventArgs>> s_callbacks = new();

  /// <summary>Handles an exception report.</summary>
  public delegate void ExceptionReportDelegate(string source, Exception ex);

  /// <summary>Raised for exceptions the host caught (e.g. on the UI thread, source "UI").</summary>
  public static event ExceptionReportDelegate OnExceptionReport;

  internal static void ReportException(string source, Exception ex) => OnExceptionReport?.Invoke(source, ex);

  /// <summary>Registers (or, with null, removes) the callback run under <paramref name="name"/>.</summary>
  public static void RegisterNamedCallback(string name, EventHandler<NamedParametersEventArgs> callback)
  {
    lock (s_callbacks)
      if (callback is null) s_callbacks.Remove(name);
      else s_callbacks[name] = callback;
  }

  /// <summary>Runs the callback registered under <paramref name="name"/>; false when there is none.</summary>
  public static bool ExecuteNamedCallback(string name, NamedParametersEventArgs args)
  {
    EventHandler<NamedParametersEventArgs> callback;
    lock (s_callbacks)
      if (!s_callbacks.TryGetValue(name, out callback)) return false;
    callback(null, args);
    return true;
  }
}
