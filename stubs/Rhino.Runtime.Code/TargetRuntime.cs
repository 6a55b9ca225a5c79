// Stand-in for the scripting framework's runtime kind (RhinoCode.TargetRuntime); not the real framework.
// Global namespace on purpose: a file importing both Mono.Cecil (which has its own TargetRuntime) and
// Rhino.Runtime.Code names it plainly (src/EditorLibraryLoader.cs); a global type is found before either import.

/// <summary>.NET runtime the framework runs on.</summary>
public enum TargetRuntime { DotNetFramework, Mono, DotNet }
