// Stand-in for the scripting framework's platform model (Rhino.Runtime.Code.Platform); not the real framework.
using System;
using System.Collections.Generic;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Platform;

#region platform

/// <summary>A host application the framework runs in.</summary>
public interface IPlatform
{
  PlatformIdentity Id { get; }
  PlatformStatus Status { get; }
  PlatformOptions Options { get; }
  IPlatformDocument ActiveDocument { get; }
  IEnumerable<CompileReference> References { get; }
  IEnumerable<EditorLibrary> EditorLibraries { get; }
  IEnumerable<IParamValueConverter> Converters { get; }
  IEnumerable<IStorageExtensionFilter> ReferenceFilters { get; }
  IEnumerable<CompileGuard> GetCompileGuards(BuildKind buildKind);
  bool TryGetAssemblyPath(string name, out string path);
  IDebugControls CreateDebugControls();
  void Write(string text);
  void WriteError(string text);
  void Pause(PauseContext context);
  void Resume();

  event EventHandler Loaded;
  event EventHandler Idle;
  event EventHandler Unloaded;
  event EventHandler<PlatfromErrorArgs> Errored;
}

/// <summary>Base of the platforms; the host calls the <c>On...</c> members, observers get the events.</summary>
public abstract class Platform : IPlatform
{
  public abstract PlatformIdentity Id { get; }
  public PlatformStatus Status { get; } = new();
  public virtual PlatformOptions Options => new();
  public abstract IPlatformDocument ActiveDocument { get; }
  public virtual IEnumerable<CompileReference> References => [];
  public virtual IEnumerable<EditorLibrary> EditorLibraries => [];
  public virtual IEnumerable<IParamValueConverter> Converters => [];
  public virtual IEnumerable<IStorageExtensionFilter> ReferenceFilters => [];
  public virtual IEnumerable<CompileGuard> GetCompileGuards(BuildKind buildKind) => [];

  public virtual bool TryGetAssemblyPath(string name, out string path)
  {
    path = null;
    return false;
  }

  public abstract IDebugControls CreateDebugControls();
  public abstract void Write(string text);
  public abstract void WriteError(string text);
  public abstract void Pause(PauseContext context);
  public abstract void Resume();

  public event EventHandler Loaded;
  public event EventHandler Idle;
  public event EventHandler Unloaded;
  public event EventHandler<PlatfromErrorArgs> Errored;

  /// <summary>Completes <see cref="Status"/> if still initialising, then raises <see cref="Loaded"/>.</summary>
  protected internal virtual void OnLoaded()
  {
    if (!Status.IsComplete)
      Status.EndInit($"{Id.Title} loaded");
    Loaded?.Invoke(this, EventArgs.Empty);
  }

  protected internal virtual void OnIdle() => Idle?.Invoke(this, EventArgs.Empty);
  protected internal virtual void OnUnloaded() => Unloaded?.Invoke(this, EventArgs.Empty);

  protected internal virtual void OnErrored(PlatfromErrorArgs args)
  {
    RhinoCode.Logger.Error($"{Id.Title} error from {args.Source} | {args.Exception}");
    Errored?.Invoke(this, args);
  }
}

/// <summary>Names and version of a platform.</summary>
public sealed class PlatformIdentity(string title, string shortTitle, string description, string name, string id, Version version)
{
  public string Title { get; } = title;
  public string ShortTitle { get; } = shortTitle;
  public string Description { get; } = description;
  public string Name { get; } = name;
  /// <summary>Qualified id, e.g. <c>developer.product.platform</c>.</summary>
  public string Id { get; } = id;
  public Version Version { get; } = version;
}

/// <summary>Initialisation state of a platform.</summary>
public sealed class PlatformStatus
{
  public bool IsComplete { get; private set; } = true;
  public string Message { get; private set; }
  /// <summary>Diagnostic given at the end of initialisation (e.g. a fatal error), or null.</summary>
  public Diagnostic Diagnostic { get; private set; }

  public void BeginInit()
  {
    IsComplete = false;
    Message = "Initializing";
    Diagnostic = null;
  }

  public void EndInit(string message = null, Diagnostic diagnostic = null)
  {
    IsComplete = true;
    Message = message;
    Diagnostic = diagnostic;
  }
}

public sealed class PlatformOptions
{
  public bool CanAccessInternet { get; set; } = true;
}

/// <summary>Why a platform pauses a script.</summary>
public sealed class PauseContext(string message)
{
  public string Message { get; } = message;
}

#endregion

#region documents

/// <summary>A document of the platform that runs open contexts in.</summary>
public interface IPlatformDocument
{
  string Title { get; }
  string Location { get; }
  IDocumentViewport ActiveViewport { get; }
  bool TryBeginContext(ContextIdentity id, out PlatformDocumentState docState);
  bool TryEndContext(ContextIdentity id, PlatformDocumentState docState);
}

public abstract class PlatformDocument : IPlatformDocument
{
  public abstract string Title { get; }
  public abstract string Location { get; }
  public abstract IDocumentViewport ActiveViewport { get; }
  public abstract bool TryBeginContext(ContextIdentity id, out PlatformDocumentState docState);
  public abstract bool TryEndContext(ContextIdentity id, PlatformDocumentState docState);
}

/// <summary>What <c>TryBeginContext</c> hands back to <c>TryEndContext</c>.</summary>
public sealed class PlatformDocumentState(IPlatformDocument document, object handle)
{
  public IPlatformDocument Document { get; } = document;
  public object Handle { get; } = handle;
}

public interface IDocumentViewport
{
  string Title { get; }
}

public abstract class DocumentViewport : IDocumentViewport
{
  public abstract string Title { get; }
}

#endregion

#region host and errors

/// <summary>The application a platform is attached to.</summary>
public sealed class Host(string name, HostVersion version)
{
  public string Name { get; } = name;
  public HostVersion Version { get; } = version;
}

public sealed class HostVersion
{
  readonly Version m_version;

  HostVersion(Version version) => m_version = version;

  public static explicit operator HostVersion(Version version) => new(version);

  public int Major => m_version.Major;
  public int Minor => m_version.Minor;
}

public enum PlatfromErrorSource { General, DisplayConduit }

/// <summary>An error the host reported to the platform.</summary>
public sealed class PlatfromErrorArgs(string source, PlatfromErrorSource sourceType, Exception exception) : EventArgs
{
  public string Source { get; } = source;
  public PlatfromErrorSource SourceType { get; } = sourceType;
  public Exception Exception { get; } = exception;
}

#endregion
