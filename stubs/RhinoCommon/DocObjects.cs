// Stand-in for the host's document objects (RhinoCommon): the undo record kind; not the real host.
namespace Rhino.DocObjects;

/// <summary>An undo record of a document, opened by <see cref="RhinoDoc.BeginUndoRecord"/>.</summary>
public sealed class UndoRecord
{
  internal UndoRecord(uint serial, string name) => (Serial, Name) = (serial, name);

  /// <summary>Serial number (from 1).</summary>
  public uint Serial { get; }

  /// <summary>Description given when the record was opened.</summary>
  public string Name { get; }

  /// <summary>True until <see cref="RhinoDoc.EndUndoRecord"/> closes it.</summary>
  public bool IsOpen { get; internal set; } = true;
}
