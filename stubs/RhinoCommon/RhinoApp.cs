// Stand-in for the host application, its command line and its life (RhinoCommon); not the real host.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Eto.Forms;
using Rhino.UI;

namespace Rhino;

/// <summary>The host application: version, command line, events and data folders.</summary>
public static class RhinoApp
{
  static readonly BlockingCollection<string> s_lines = new();
  static int s_inCommand;

  #region application

  /// <summary>Host version (8.x).</summary>
  public static Version Version { get; } = new(8, 4, 24044, 15001);

  /// <summary>Whether scripts may reach the internet: always in this stand-in.</summary>
  public static bool IsInternetAccessAllowed => true;

  /// <summary>The folder of the host assembly.</summary>
  public static DirectoryInfo GetExecutableDirectory() => new(Path.GetDirectoryName(typeof(RhinoApp).Assembly.Location));

  /// <summary>User (<c>DataRoot/user</c>) or system (<c>DataRoot/system</c>) data folder, created when asked.</summary>
  public static string GetDataDirectory(bool localUser, bool forceDirectoryCreation)
  {
    var dir = Path.Combine(RhinoHost.DataRoot, localUser ? "user" : "system");
    if (forceDirectoryCreation) Directory.CreateDirectory(dir);
    return dir;
  }

  #endregion

  #region events

  /// <summary>Raised once the host has started (on the UI thread).</summary>
  public static event EventHandler Initialized;
  /// <summary>Raised when the UI thread runs out of work, and by <see cref="Wait"/>.</summary>
  public static event EventHandler Idle;
  /// <summary>Raised when the host closes (on the UI thread).</summary>
  public static event EventHandler Closing;
  /// <summary>Raised when the user presses escape.</summary>
  public static event EventHandler EscapeKeyPressed;

  internal static void RaiseInitialized() => Initialized?.Invoke(null, EventArgs.Empty);
  internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
  internal static void RaiseClosing() => Closing?.Invoke(null, EventArgs.Empty);
  internal static void RaiseEscapeKeyPressed() => EscapeKeyPressed?.Invoke(null, EventArgs.Empty);

  #endregion

  #region command line

  /// <summary>Writes to the command line (standard output).</summary>
  public static void Write(string message) => Console.Write(message);

  /// <summary>Writes a line to the command line (standard output).</summary>
  public static void WriteLine(string message) => Console.WriteLine(message);

  /// <summary>The current prompt text.</summary>
  public static string CommandPrompt { get; set; } = string.Empty;

  /// <summary>Greater than zero while a prompt waits for the user.</summary>
  public static int InCommand => Volatile.Read(ref s_inCommand);

  /// <summary>Types <paramref name="script"/> as one line into the command line; any thread.</summary>
  public static bool RunScript(string script, bool echo)
  {
    if (echo) WriteLine(script);
    s_lines.Add(script);
    return true;
  }

  /// <summary>On the UI thread: runs what is queued there and raises <see cref="Idle"/>; elsewhere returns at once.</summary>
  public static void Wait()
  {
    if (!HeadlessPlatform.IsUIThread) return;
    HeadlessPlatform.RunQueued();
    RaiseIdle();
  }

  /// <summary>Waits for the next typed line (the UI thread keeps running its queue meanwhile).</summary>
  internal static string ReadLine(bool prompt = false)
  {
    if (prompt) Interlocked.Increment(ref s_inCommand);
    try
    {
      string line;
      while (!s_lines.TryTake(out line, HeadlessPlatform.IsUIThread ? 20 : Timeout.Infinite))
        HeadlessPlatform.RunQueued();
      return line ?? string.Empty;
    }
    finally
    {
      if (prompt) Interlocked.Decrement(ref s_inCommand);
    }
  }

  #endregion
}

/// <summary>The stand-in's own life calls: start, escape, close, and where data lives.</summary>
public static class RhinoHost
{
  static readonly object s_lock = new();
  static bool s_started;

  /// <summary>Root of the data folders: <c>RHINO_DATA_ROOT</c>, else a folder under the temp dir.</summary>
  public static string DataRoot { get; set; } =
    Environment.GetEnvironmentVariable("RHINO_DATA_ROOT") is { Length: > 0 } root ? root : Path.Combine(Path.GetTempPath(), "rhino-host");

  /// <summary>
  /// Starts the host: the headless Eto application on its own UI thread, an active document, the standard
  /// input reader, then <see cref="RhinoApp.Initialized"/>. A second call does nothing.
  /// </summary>
  public static void Start()
  {
    lock (s_lock)
    {
      if (s_started) return;
      s_started = true;
    }
    var ready = new ManualResetEventSlim();
    var ui = new Thread(() =>
    {
      var app = new Application(new HeadlessPlatform());
      RhinoEtoApp.MainWindow = new Form { Title = "Rhino" };
      ready.Set();
      app.Run();
    }) { IsBackground = true, Name = "UI" };
    ui.Start();
    ready.Wait();
    RhinoDoc.ActiveDoc = new RhinoDoc("Untitled", string.Empty);
    new Thread(() => { while (Console.In.ReadLine() is { } line) RhinoApp.RunScript(line, false); })
      { IsBackground = true, Name = "stdin" }.Start();
    Application.Instance.Invoke(RhinoApp.RaiseInitialized);
  }

  /// <summary>Presses escape: raises <see cref="RhinoApp.EscapeKeyPressed"/> on the calling thread.</summary>
  public static void PressEscape() => RhinoApp.RaiseEscapeKeyPressed();

  /// <summary>Closes the host: raises <see cref="RhinoApp.Closing"/> on the UI thread.</summary>
  public static void Close()
  {
    if (Application.Instance is { } app) app.Invoke(RhinoApp.RaiseClosing);
    else RhinoApp.RaiseClosing();
  }
}
