/*
 * Wraps a RhinoDoc as a platform document for script runs. TryBeginContext opens an undo record
 * named after the context and keeps its handle in the returned state. TryEndContext needs that
 * state back to close the record. It then clears the command prompt, refreshes gumball visibility
 * on the UI thread and turns redraw back on if it was left off. A state whose handle is not a uint
 * closes nothing and returns false.
 */
using System;

using Rhino;

using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Platform;

using Eto.Forms;

namespace RhinoCodePlatform.Rhino3D.Models;

internal class Rhino3DDocument : PlatformDocument
{
  public RhinoDoc Document { get; }

  public Rhino3DDocument(RhinoDoc doc)
  {
    Document = doc;
  }

  public override string Title => Document.Name;

  public override string Location => Document.Path;

  public override IDocumentViewport? ActiveViewport
  {
    get
    {
      // Read from the application's active document, not the wrapped Document. Null when there is
      // no active document or view.
      Rhino.Display.RhinoViewport? viewport = RhinoDoc.ActiveDoc?.Views.ActiveView?.MainViewport;
      return viewport is null ? null : new Rhino3DViewport(viewport);
    }
  }

  public override bool TryBeginContext(ContextIdentity id, out PlatformDocumentState? docState)
  {
    // Always succeeds. The undo record id from BeginUndoRecord becomes the handle that
    // TryEndContext checks.
    docState = new PlatformDocumentState(this, Document.BeginUndoRecord(id.Name));
    return true;
  }

  public override bool TryEndContext(ContextIdentity id, PlatformDocumentState docState)
  {
    if (docState is null) throw new ArgumentNullException(nameof(docState));

    if (docState.Handle is uint undo)
    {
      Document.EndUndoRecord(undo);
      RhinoApp.CommandPrompt = string.Empty;
      Application.Instance.Invoke(() => { RefreshGumball(); });
      RhinoApp.Wait();

      // Redraw is re-enabled and run once, so a script that turned redraw off still leaves the
      // views current.
      if (!Document.Views.RedrawEnabled)
      {
        Document.Views.RedrawEnabled = true;
        Document.Views.Redraw();
      }

      return true;
    }

    return false;
  }

  private static void RefreshGumball()
  {
    HostUtils.ExecuteNamedCallback("RhAutoGumballUpdateVisibilityAllDocuments", new NamedParametersEventArgs());
  }
}
