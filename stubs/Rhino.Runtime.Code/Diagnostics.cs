// Stand-in for the scripting framework's diagnostics (Rhino.Runtime.Code.Diagnostics); not the real framework.
namespace Rhino.Runtime.Code.Diagnostics;

public enum DiagnosticSeverity { Info, Warning, Error, Fatal }

/// <summary>A coded message with a severity.</summary>
public sealed class Diagnostic(string id, DiagnosticSeverity severity, string message)
{
  public string Id { get; } = id;
  public DiagnosticSeverity Severity { get; } = severity;
  public string Message { get; } = message;
}
