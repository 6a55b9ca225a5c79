using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Platform;

namespace RhinoCodePlatform.Rhino3D.Server;

/// <summary>
/// Script server of this process: a client writes one line naming a script file, the server runs it in the
/// host and answers one line, <c>ok</c> or <c>error: </c> and the message.
/// </summary>
public sealed class Rhino3DServer
{
  #region members
  private readonly object _lock = new object();
  private Thread _thread;
  private NamedPipeServerStream _pipe;
  private volatile bool _stopping;
  #endregion

  public Rhino3DServer(IPlatform platform)
  {
    PipeName = $"{platform.Id.Id}-{Process.GetCurrentProcess().Id}";
  }

  /// <summary>
  /// Name of the pipe clients connect to: the platform's id and this process's id.
  /// </summary>
  public string PipeName { get; }

  public void Start()
  {
    _stopping = false;
    _thread = new Thread(Listen) { IsBackground = true, Name = PipeName };
    _thread.Start();
  }

  public void Stop()
  {
    lock (_lock)
    {
      _stopping = true;
      // Disposing the waiting pipe ends the wait for a client.
      _pipe?.Dispose();
    }
    _thread?.Join();
  }

  private void Listen()
  {
    var pipe = Create();
    while (pipe is not null)
    {
      try
      {
        pipe.WaitForConnection();
      }
      catch (Exception ex) when (ex is ObjectDisposedException || _stopping)
      {
        // Stop disposed the pipe; under Mono the interrupted wait may end with other exceptions too.
        return;
      }

      // The next instance listens before this one closes, so a client that comes at once is not lost.
      var next = Create();
      try
      {
        var path = new StreamReader(pipe).ReadLine();
        new StreamWriter(pipe) { AutoFlush = true }.WriteLine(RunScript(path));
      }
      catch (IOException)
      {
        // The client went away before the answer.
      }
      finally
      {
        pipe.Dispose();
      }
      pipe = next;
    }
  }

  private NamedPipeServerStream Create()
  {
    lock (_lock)
      return _pipe = _stopping ? null : new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
  }

  private static string RunScript(string path)
  {
    try
    {
      var text = File.ReadAllText(path);
      if (!RhinoCode.Languages.TryGetLanguageSpec(path, text, out var spec))
        return $"error: no language for {path}";

      // Scripts run on the host's UI thread, as when run from the editor.
      Application.Instance.Invoke(() => RhinoCode.RunScript(new SourceCode(spec, text, new Uri(Path.GetFullPath(path))), new RunContext()));
      return "ok";
    }
    catch (Exception ex)
    {
      // The answer is one line, whatever the message holds.
      return "error: " + string.Join(" ", ex.Message.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries));
    }
  }
}
