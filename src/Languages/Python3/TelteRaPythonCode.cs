/*
 * Runs Python 3 code with scriptcontext handling that is aware of Grasshopper. For a Grasshopper
 * run group, BeginRunGroup stores the group's proxy document as ghdoc in the shared scope and runs
 * the begin script once, and EndRunGroup runs the end script. For single runs, when m_inRunGroup
 * is false, the same scripts run only if the inputs include ghdoc. Each begin also resets the
 * host's escape state unless ResetEscapeOnBegin is false.
 */
using System.Diagnostics.CodeAnalysis;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.PythonNet;

using RhinoCodePlatform.Rhino3D.Languages.GH1.RunGroups;

namespace RhinoCodePlatform.Rhino3D.Languages.Python3;

[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Dispose calls will be emitted in the launch code within the runtime.")]
/// <summary>
/// Extends support for <see cref="CPython"/> by including a RhinoCommon's PythonHost and
/// matching internal Rhino Python behaviors.
/// </summary>
internal sealed class TelteRaPythonCode(ILanguage lang) : CPythonCode(lang, "#! python 3\n", false)
{
  [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Dispose calls will be emitted in the launch code within the runtime.")]
  protected override void BeginRunGroup(RunGroup runGroup)
  {
    base.BeginRunGroup(runGroup);

    if (runGroup is IGrasshopperRunGroup gh && GetScope() is { } scope)
    {
      // The GIL is held while the Python scope is touched from C#; the using declaration releases
      // it at the end of the if block.
      using var gil = GIL();
      ((dynamic)scope).Set("ghdoc", gh.ProxyDocument);
      RunInScope(scope, s_beginGHContext);
    }

    if (ResetEscapeOnBegin)
      TelteRaPythonHost.ResetEscape();
  }

  protected override void EndRunGroup(RunGroup runGroup)
  {
    // The end script runs before base.EndRunGroup, mirroring BeginRunGroup where the base runs
    // first, so the context switch is nested inside the base group's lifetime.
    if (runGroup is IGrasshopperRunGroup && GetScope() is { } scope)
    {
      using var gil = GIL();
      RunInScope(scope, s_endGHContext);
    }

    base.EndRunGroup(runGroup);
  }

  protected override void BeginRun(RunContext context, object scope)
  {
    base.BeginRun(context, scope);

    if (!m_inRunGroup)
      // execute begin context
      if (context.Inputs.Contains("ghdoc"))
        RunInScope(scope, s_beginGHContext);

    if (ResetEscapeOnBegin)
      TelteRaPythonHost.ResetEscape();
  }

  protected override void EndRun(RunContext context, object scope)
  {
    if (!m_inRunGroup)
      if (context.Inputs.Contains("ghdoc"))
        RunInScope(scope, s_endGHContext);

    base.EndRun(context, scope);
  }

  public bool ResetEscapeOnBegin { get; set; } = true;

  /// <summary>
  /// Sets scriptcontext.id to 2 and doc to the supplied ghdoc; the end script restores id 1 and the
  /// active Rhino document.
  /// </summary>
  static readonly string s_beginGHContext = "\r\nimport scriptcontext\r\nscriptcontext.id = 2\r\nscriptcontext.doc = ghdoc\r\n";

  /// <summary>
  /// Uses scriptcontext without importing it, so it must run in the same scope where the begin
  /// script already imported it.
  /// </summary>
  static readonly string s_endGHContext = "\r\nimport Rhino\r\nscriptcontext.id = 1\r\nscriptcontext.doc = Rhino.RhinoDoc.ActiveDoc\r\n";
}
