// Stand-in for the host's desktop Eto platform: a headless one with a UI thread of its own; not a real UI.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Eto.Forms;
using Rhino.Runtime;

namespace Rhino.UI;

/// <summary>Headless Eto platform: every Eto handler interface is served by one property-bag handler.</summary>
public sealed class HeadlessPlatform : Eto.Platform
{
  static readonly BlockingCollection<Action> s_queue = new();
  static Thread s_uiThread;

  /// <summary>Registers the property-bag handler for every handler interface of the Eto assembly.</summary>
  public HeadlessPlatform()
  {
    foreach (var type in typeof(Eto.Widget).Assembly.GetTypes())
      if (type.IsInterface && type.Name == "IHandler" && !type.ContainsGenericParameters)
        Add(type, () => new Handler(type).GetTransparentProxy());
  }

  /// <inheritdoc/>
  public override string ID => "Headless";

  /// <summary>True on the stand-in UI thread (the one that runs <see cref="Application.Run()"/>).</summary>
  public static bool IsUIThread => Thread.CurrentThread == s_uiThread;

  /// <summary>Runs everything queued so far; only on the UI thread.</summary>
  public static void RunQueued()
  {
    if (IsUIThread)
      while (s_queue.TryTake(out var action)) Execute(action);
  }

  static void Execute(Action action)
  {
    try { action(); }
    catch (Exception ex) when (ex is not ThreadAbortException) { HostUtils.ReportException("UI", ex); }
  }

  static void InvokeOnUI(Action action)
  {
    if (IsUIThread) { action(); return; }
    Exception error = null;
    using var done = new ManualResetEventSlim();
    s_queue.Add(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
    done.Wait();
    if (error is not null) ExceptionDispatchInfo.Capture(error).Throw();
  }

  /// <summary>The UI loop: runs queued actions, raising the host's Idle each time the queue empties.</summary>
  static void Run()
  {
    s_uiThread = Thread.CurrentThread;
    for (;;)
    {
      if (!s_queue.TryTake(out var action))
      {
        Execute(RhinoApp.RaiseIdle);
        action = s_queue.Take();
      }
      Execute(action);
    }
  }

  /// <summary>Shows a file or folder dialog: prints its title, takes the path(s) from the command line.</summary>
  static DialogResult ShowDialog(Handler dialog)
  {
    RhinoApp.WriteLine(dialog.Get("Title", typeof(string)) as string ?? dialog.Type.DeclaringType.Name);
    if (dialog.Get("Widget", typeof(object)) is FileDialog { Filters.Count: > 0 } files)
    {
      // Like a desktop dialog, it starts on its first filter; the current one is marked with '*'.
      if (files.CurrentFilterIndex < 0) files.CurrentFilterIndex = 0;
      RhinoApp.WriteLine(string.Join(" | ", files.Filters.Select((f, i) => (i == files.CurrentFilterIndex ? "*" : "") + f.Name)));
    }
    var line = RhinoApp.ReadLine().Trim();
    if (line.Length == 0) return DialogResult.Cancel;
    if (dialog.Type == typeof(SelectFolderDialog.IHandler)) { dialog.Set("Directory", line, typeof(string)); return DialogResult.Ok; }
    var paths = (bool)dialog.Get("MultiSelect", typeof(bool)) ? line.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray() : [line];
    dialog.Set("Filenames", paths, typeof(IEnumerable<string>));
    dialog.Set("FileName", paths[0], typeof(string));
    return DialogResult.Ok;
  }

  /// <summary>The generic handler: setters store, getters read back (or a default), a set of X raises OnXChanged.</summary>
  sealed class Handler(Type type) : RealProxy(type)
  {
    readonly Dictionary<string, object> m_values = new();
    public readonly Type Type = type;

    public object Get(string name, Type type)
    {
      lock (m_values)
        if (m_values.TryGetValue(name, out var value)) return value;
      return Default(name, type);
    }

    public void Set(string name, object value, Type type)
    {
      bool same;
      lock (m_values) { same = Equals(Get(name, type), value); m_values[name] = value; }
      if (same) return;
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
      if (Get("Widget", typeof(object)) is { } widget
          && widget.GetType().GetMethod($"On{name}Changed", flags, null, [typeof(EventArgs)], null) is { } onChanged)
        onChanged.Invoke(widget, [EventArgs.Empty]);
    }

    static object Default(string name, Type type)
    {
      if (type == typeof(int) && name.EndsWith("Index")) return -1;
      if (type == typeof(bool) && name is "Enabled" or "Visible") return true;
      if (type == typeof(bool?)) return false;
      return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    public override IMessage Invoke(IMessage msg)
    {
      var call = (IMethodCallMessage)msg;
      var method = (MethodInfo)call.MethodBase;
      var (name, args) = (method.Name, call.InArgs);
      object result = null;
      try
      {
        if (method.DeclaringType == typeof(Application.IHandler) && name is "Invoke" or "AsyncInvoke" or "Run" or "RunIteration")
        {
          if (name == "Invoke") InvokeOnUI((Action)args[0]);
          else if (name == "AsyncInvoke") s_queue.Add((Action)args[0]);
          else if (name == "Run") Run();
          else RunQueued();
        }
        else if (name == "ShowDialog" && (Type == typeof(SelectFolderDialog.IHandler) || typeof(FileDialog.IHandler).IsAssignableFrom(Type)))
          result = ShowDialog(this);
        else if (name.StartsWith("set_") && args.Length == 1)
          Set(name.Substring(4), args[0], method.GetParameters()[0].ParameterType);
        else
          result = name.StartsWith("get_") && args.Length == 0 ? Get(name.Substring(4), method.ReturnType) : Default(name, method.ReturnType);
      }
      catch (Exception ex) { return new ReturnMessage(ex is TargetInvocationException { InnerException: { } inner } ? inner : ex, call); }
      return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
    }
  }
}
