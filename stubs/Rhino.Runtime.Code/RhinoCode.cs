// Stand-in for the scripting framework's entry point (Rhino.Runtime.Code.RhinoCode); not the real framework.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Registry;

namespace Rhino.Runtime.Code;

/// <summary>Operating system the framework runs on.</summary>
public enum TargetOS { Windows, MacOS, Linux }

/// <summary>The framework's registries, folder, logger and script entry.</summary>
public static class RhinoCode
{
  static string s_directory;

  public static TargetOS TargetOS { get; } =
    RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? TargetOS.Windows
    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? TargetOS.MacOS
    : TargetOS.Linux;

  public static TargetRuntime TargetRuntime { get; } =
    Type.GetType("Mono.Runtime") is not null ? TargetRuntime.Mono
    : RuntimeInformation.FrameworkDescription.StartsWith(".NET Framework") ? TargetRuntime.DotNetFramework
    : TargetRuntime.DotNet;

  /// <summary>Base URI of the framework's own resources (scheme <c>rhinocode</c>).</summary>
  public static Uri Base { get; } = new("rhinocode:///");

  public static RhinoCodeLogger Logger { get; } = new();
  public static LanguageRegistry Languages { get; } = new();
  public static PlatformRegistry Platforms { get; } = new();
  public static ProjectServerRegistry ProjectServers { get; } = new();
  public static StorageSiteRegistry StorageSites { get; } = new();

  /// <summary>When true, hosts write progress as lines instead of showing a progress meter.</summary>
  public static bool ReportProgressToConsole { get; set; }

  /// <summary>
  /// The framework's folder: <see cref="SetDirectory"/>, else env var <c>RHINOCODE_DIR</c>, else
  /// <c>rhinocode</c> under the user's local application data (or the temp folder).
  /// </summary>
  public static string GetDirectory() => s_directory ??= DefaultDirectory();

  public static void SetDirectory(string path) => s_directory = Path.GetFullPath(path);

  /// <summary>Deletes files older than <paramref name="age"/> under <c>Directory/temp</c>.</summary>
  public static Task RunPurgeAsync(TimeSpan age) => Task.Run(() =>
  {
    var temp = Path.Combine(GetDirectory(), "temp");
    if (!Directory.Exists(temp))
      return;

    var limit = DateTime.UtcNow - age;
    foreach (var file in Directory.EnumerateFiles(temp, "*", SearchOption.AllDirectories))
    {
      try
      {
        if (File.GetLastWriteTimeUtc(file) < limit)
          File.Delete(file);
      }
      catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
      {
        Logger.Warn($"Error purging {file} | {ex.Message}");
      }
    }
  });

  /// <summary>Creates the source's code and runs it.</summary>
  public static void RunScript(SourceCode source, RunContext context) => source.CreateCode().Run(context);

  static string DefaultDirectory()
  {
    var env = Environment.GetEnvironmentVariable("RHINOCODE_DIR");
    if (!string.IsNullOrWhiteSpace(env))
      return Path.GetFullPath(env);

    var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
    return Path.Combine(string.IsNullOrEmpty(appData) ? Path.GetTempPath() : appData, "rhinocode");
  }
}

/// <summary>Writes timestamped lines to <c>rhinocode.log</c> in <see cref="RhinoCode.GetDirectory"/> and to standard error.</summary>
public sealed class RhinoCodeLogger
{
  readonly object m_lock = new();

  public string LogFile => Path.Combine(RhinoCode.GetDirectory(), "rhinocode.log");

  public void Info(string message) => Write("INFO", message);
  public void Warn(string message) => Write("WARN", message);
  public void Error(string message) => Write("ERROR", message);

  void Write(string level, string message)
  {
    var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
    lock (m_lock)
    {
      Console.Error.WriteLine(line);
      try
      {
        Directory.CreateDirectory(RhinoCode.GetDirectory());
        File.AppendAllText(LogFile, line + Environment.NewLine);
      }
      catch (IOException) { }
    }
  }
}
