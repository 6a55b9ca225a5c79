// Stand-in for the host's document and its undo records (RhinoCommon); not the real host.
using System.Collections.Generic;
using Rhino.Display;
using Rhino.DocObjects;

namespace Rhino;

/// <summary>A host document: name, path, views and undo records.</summary>
public sealed class RhinoDoc
{
  readonly List<UndoRecord> m_undoRecords = new();

  internal RhinoDoc(string name, string path) => (Name, Path) = (name, path);

  /// <summary>The active document (set when the host starts).</summary>
  public static RhinoDoc ActiveDoc { get; internal set; }

  /// <summary>Document name.</summary>
  public string Name { get; }

  /// <summary>Document file path (empty while unsaved).</summary>
  public string Path { get; }

  /// <summary>The document's views.</summary>
  public ViewTable Views { get; } = new();

  /// <summary>Opens an undo record; returns its serial number (from 1).</summary>
  public uint BeginUndoRecord(string description)
  {
    lock (m_undoRecords)
    {
      var record = new UndoRecord((uint)m_undoRecords.Count + 1, description);
      m_undoRecords.Add(record);
      return record.Serial;
    }
  }

  /// <summary>Closes the open undo record with that serial number; false when there is none.</summary>
  public bool EndUndoRecord(uint undoRecordSerialNumber)
  {
    lock (m_undoRecords)
    {
      if (undoRecordSerialNumber == 0 || undoRecordSerialNumber > m_undoRecords.Count) return false;
      var record = m_undoRecords[(int)undoRecordSerialNumber - 1];
      if (!record.IsOpen) return false;
      record.IsOpen = false;
      return true;
    }
  }

  /// <summary>The undo records so far, oldest first.</summary>
  public IReadOnlyList<UndoRecord> UndoRecords
  {
    get { lock (m_undoRecords) return m_undoRecords.ToArray(); }
  }
}
