// The example host: does the host's part for the plug-in, and no more. It starts the host stand-in, finds
// the language of the script file named by its argument, starts that language and runs the file.
using System;
using System.IO;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.Rhino3D;

var path = Path.GetFullPath(args.Length > 0 ? args[0] : "hello.py");
var text = File.ReadAllText(path);

RhinoHost.Start();
RhinoCode.ReportProgressToConsole = true;
Registrar.StartScriptEditing();

int exitCode = 0;
if (!RhinoCode.Languages.TryGetLanguageSpec(path, text, out var spec))
{
  Console.Error.WriteLine($"No language for {path}");
  exitCode = 2;
}
else
{
  Registrar.StartScriptingLanguages(spec);
  try
  {
    RhinoCode.RunScript(new SourceCode(spec, text, new Uri(path)), new RunContext());
  }
  catch (Exception ex)
  {
    Console.Error.WriteLine($"Error running {path} | {ex.Message}");
    exitCode = 1;
  }
}

// Closing the host shuts Python down and stops the script server.
RhinoHost.Close();
return exitCode;
