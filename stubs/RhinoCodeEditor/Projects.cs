// Stand-in for the editor's project editing contract (RhinoCodePlatform.Projects); not the real editor.
using System;
using Eto.Forms;
using Rhino.Runtime.Code;

namespace RhinoCodePlatform.Projects;

/// <summary>Edits one project item through a widget.</summary>
public interface IEditContext : IDisposable
{
  /// <summary>The editing widget.</summary>
  Control GetWidget();
  /// <summary>Writes the widget's values back to the item.</summary>
  void ApplyEdits();
  /// <summary>Whether the current edits are valid.</summary>
  Result Result { get; }
  /// <summary>Raised when an edit changed the widget's state.</summary>
  event EventHandler Edited;
}

/// <summary>Base of edit contexts over an item of type <typeparamref name="T"/>.</summary>
public abstract class BaseEditContext<T> : IEditContext
{
  /// <summary>The item edited.</summary>
  protected T m_code;

  protected BaseEditContext(T code) => m_code = code;

  public Result Result { get; protected set; } = Result.Ok;
  public event EventHandler Edited;

  /// <summary>Raises <see cref="Edited"/>.</summary>
  protected void OnEdited() => Edited?.Invoke(this, EventArgs.Empty);

  public abstract Control GetWidget();
  public abstract void ApplyEdits();

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) { }
}
