using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Languages.IronPython2;

namespace RhinoCodePlatform.Rhino3D.Languages.Python2;

/// <summary>
/// IronPython code that matches the host's Python behaviour: escape is reset as each run begins.
/// </summary>
internal sealed class TelteRaPython2Code(ILanguage lang) : IronPythonCode(lang, "#! python 2\n", false)
{
  protected override void BeginRun(RunContext context, object scope)
  {
    base.BeginRun(context, scope);

    if (ResetEscapeOnBegin)
      TelteRaPythonHost.ResetEscape();
  }

  /// <summary>
  /// Defaults to true; only the start-up script sets it false.
  /// </summary>
  public bool ResetEscapeOnBegin { get; set; } = true;
}
