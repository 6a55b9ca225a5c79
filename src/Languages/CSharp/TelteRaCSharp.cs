using Rhino.Runtime.Code.Languages.Roslyn;

namespace RhinoCodePlatform.Rhino3D.Languages.CSharp;

/// <summary>
/// C# runtime of the platform: the host's culture and assemblies are applied when it starts.
/// </summary>
internal sealed class TelteRaCSharp : CSharpLanguage
{
  public TelteRaCSharp() : base("CSharp", "teltera.roslyn.csharp")
  { }

  protected override void InitRuntime()
  {
    RuntimeSupport.ApplyCulture(this);
    RuntimeSupport.ApplyRuntimeReferences(Runtime);
  }
}
