// Stand-in for the host's node editor document (Grasshopper): holds a definition's objects, computes nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel;

/// <summary>An object placed in a document.</summary>
public interface IGH_DocumentObject
{
  string Name { get; }
  string NickName { get; }
  /// <summary>Id of the component kind.</summary>
  Guid ComponentGuid { get; }
  /// <summary>Id of this instance in its document.</summary>
  Guid InstanceGuid { get; }
}

/// <summary>Where a document's solution is.</summary>
public enum GH_ProcessStep { PreProcess, Process, PostProcess }

/// <summary>A definition: its objects and their (stand-in) solution.</summary>
public sealed class GH_Document
{
  #region objects
  private sealed class DocumentObject : IGH_DocumentObject
  {
    public string Name { get; set; }
    public string NickName { get; set; }
    public Guid ComponentGuid { get; set; }
    public Guid InstanceGuid { get; set; }
  }

  private readonly List<IGH_DocumentObject> m_objects = [];

  /// <summary>Objects in archive order.</summary>
  public IList<IGH_DocumentObject> Objects => m_objects;
  public int ObjectCount => m_objects.Count;

  /// <summary>Replaces the objects with those under Definition/DefinitionObjects; false when those chunks are missing.</summary>
  public bool Read(GH_IReader root)
  {
    var objects = root?.FindChunk("Definition")?.FindChunk("DefinitionObjects");
    if (objects is null)
      return false;
    m_objects.Clear();
    foreach (var o in objects.Chunks.Where(c => c.Name == "Object"))
    {
      var c = o.FindChunk("Container");
      m_objects.Add(new DocumentObject
      {
        ComponentGuid = o.GetGuid("GUID"),
        Name = c?.GetString("Name") ?? o.GetString("Name"),
        NickName = c is not null && c.ItemExists("NickName") ? c.GetString("NickName") : "",
        InstanceGuid = c is not null && c.ItemExists("InstanceGuid") ? c.GetGuid("InstanceGuid") : Guid.Empty,
      });
    }
    SolutionState = GH_ProcessStep.PreProcess;
    return true;
  }
  #endregion

  #region solution
  public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PreProcess;

  /// <summary>Raised when a solution ends.</summary>
  public event EventHandler SolutionEnd;

  /// <summary>Runs a solution: no object here has anything to compute, so it goes straight to its end.</summary>
  public void NewSolution(bool expireAllObjects)
  {
    SolutionState = GH_ProcessStep.PostProcess;
    SolutionEnd?.Invoke(this, EventArgs.Empty);
  }
  #endregion
}
