using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rhino;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor;
using RhinoCodePlatform.Rhino3D;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ByName", "Tests")]

namespace Tests;

/// <summary>
/// Does the host's part once for the run: data, settings and packages in a temporary folder, the host started,
/// and the plug-in loaded for editing.
/// </summary>
public sealed class HostFixture
{
  public static readonly string Root = Path.Combine(Path.GetTempPath(), "rhino3d-tests-" + Guid.NewGuid().ToString("N"));
  public static readonly string CodeRoot = Path.Combine(Root, "code");
  public static readonly string OldFile = Path.Combine(CodeRoot, "temp", "old.txt");
  public static readonly string SettingsFile;
  public static readonly string UserScripts;

  static HostFixture()
  {
    RhinoHost.DataRoot = Path.Combine(Root, "data");
    var user = RhinoApp.GetDataDirectory(true, true);
    SettingsFile = Path.Combine(user, "settings", "c9cba87a-23ce-4f15-a918-97645c05cde7.txt");
    UserScripts = Path.Combine(user, "scripts");
  }

  static bool s_started;

  public HostFixture()
  {
    if (s_started)
      return;
    s_started = true;
    Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
    File.WriteAllText(SettingsFile, $"RootPath={CodeRoot}\nCapturePython3ServerLogs=true\n");
    Directory.CreateDirectory(Path.GetDirectoryName(OldFile));
    File.WriteAllText(OldFile, "old");
    File.SetLastWriteTimeUtc(OldFile, DateTime.UtcNow.AddDays(-61));
    Directory.CreateDirectory(Path.Combine(UserScripts, "lib"));
    CodeEditor.Configs.SetSearchPaths(LanguageSpec.Python3, [Path.Combine(Root, "abs"), "lib"]);

    // Previous-version packages in a NuGet folder of the run's own.
    Environment.SetEnvironmentVariable("NUGET_PACKAGES", Path.Combine(Root, "nuget"));
    Install("rhinocommon", typeof(RhinoApp));
    Install("grasshopper", typeof(Grasshopper.Kernel.GH_Document), typeof(GH_IO.Serialization.GH_Archive));

    RhinoHost.Start();
    Registrar.StartScriptEditing();
  }

  static void Install(string package, params Type[] types)
  {
    var lib = Directory.CreateDirectory(Path.Combine(Root, "nuget", package, "7.0.0", "lib", "net48")).FullName;
    foreach (var type in types)
      File.Copy(type.Assembly.Location, Path.Combine(lib, Path.GetFileName(type.Assembly.Location)));
  }


  /// <summary>What the host printed while <paramref name="action"/> ran.</summary>
  public static string Capture(Action action)
  {
    var previous = Console.Out;
    var writer = new StringWriter();
    Console.SetOut(TextWriter.Synchronized(writer));
    try { action(); }
    finally { Console.SetOut(previous); }
    return writer.ToString();
  }

  public static void WaitUntil(Func<bool> condition)
  {
    for (int i = 0; i < 200 && !condition(); i++)
      Thread.Sleep(25);
    Assert.True(condition());
  }
}

[CollectionDefinition("host")]
public sealed class HostCollection : ICollectionFixture<HostFixture> { }

/// <summary>
/// Runs last (collections run in name order): it closes the host.
/// </summary>
[CollectionDefinition("shutdown")]
public sealed class ShutdownCollection : ICollectionFixture<HostFixture> { }

/// <summary>
/// Runs collections, and a class's tests, in name order: some tests see a language load for the first time,
/// and the last closes the host.
/// </summary>
public sealed class ByName : ITestCaseOrderer, ITestCollectionOrderer
{
  public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
    testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);

  public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
    collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
}
