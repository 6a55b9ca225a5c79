// Stand-in for the scripting framework's package environments (Rhino.Runtime.Code.Environments); not the real framework.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Environments;

/// <summary>A package and version from <c>"Id==Version"</c> (version optional).</summary>
public sealed class PackageSpec
{
  public PackageSpec(string spec)
  {
    var parts = spec.Split(new[] { "==" }, 2, StringSplitOptions.None);
    Id = parts[0].Trim();
    Version = parts.Length > 1 ? parts[1].Trim() : null;
  }

  public string Id { get; }
  /// <summary>Version or version prefix (e.g. <c>7</c> for any 7.x); null for any.</summary>
  public string Version { get; }
}

/// <summary>Packages installed in the local NuGet packages folder.</summary>
public static class NuGetEnvirons
{
  /// <summary><c>$NUGET_PACKAGES</c>, else <c>~/.nuget/packages</c>.</summary>
  public static string PackagesDirectory =>
    Environment.GetEnvironmentVariable("NUGET_PACKAGES") is { Length: > 0 } env
      ? env
      : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");

  /// <summary>
  /// The dll files of the highest installed version matching the spec (the spec's version or a version under it,
  /// e.g. 7 matches 7.0.1), from <c>lib/&lt;framework&gt;</c>: net48 or the nearest older .NET Framework folder
  /// (a .NET folder for <see cref="TargetRuntime.DotNet"/>), else netstandard. Nothing installed: empty.
  /// </summary>
  public static IEnumerable<string> GetPackageLibraries(PackageSpec spec, TargetRuntime runtime)
  {
    var root = Path.Combine(PackagesDirectory, spec.Id.ToLowerInvariant());
    if (!Directory.Exists(root))
      return [];

    var version = Directory.GetDirectories(root).Select(Path.GetFileName)
      .Where(v => spec.Version is null || v == spec.Version || v.StartsWith(spec.Version + ".") || v.StartsWith(spec.Version + "-"))
      .OrderByDescending(ParseVersion).FirstOrDefault();
    var lib = version is null ? null : Path.Combine(root, version, "lib");
    if (lib is null || !Directory.Exists(lib))
      return [];

    var target = runtime == TargetRuntime.DotNet ? Environment.Version : new Version(4, 8);
    var framework = Directory.GetDirectories(lib).Select(Path.GetFileName)
      .Select(name => (name, version: ParseFramework(name)))
      .Where(f => f.version is not null && f.version <= target && (f.version.Major >= 5) == (target.Major >= 5))
      .OrderByDescending(f => f.version).Select(f => f.name).FirstOrDefault()
      ?? Directory.GetDirectories(lib, "netstandard*").Select(Path.GetFileName).OrderByDescending(n => n).FirstOrDefault();

    return framework is null ? [] : Directory.GetFiles(Path.Combine(lib, framework), "*.dll");
  }

  static Version ParseVersion(string text) =>
    Version.TryParse(text.Split('-')[0], out var v) ? v : new Version(0, 0);

  /// <summary><c>net48</c> -> 4.8, <c>net462</c> -> 4.6.2, <c>net8.0</c> -> 8.0; other names null.</summary>
  static Version ParseFramework(string name)
  {
    var match = Regex.Match(name, @"^net(\d+(?:\.\d+)?)$");
    if (!match.Success)
      return null;
    var digits = match.Groups[1].Value;
    return Version.Parse(digits.IndexOf('.') >= 0 ? digits : string.Join(".", digits.Select(c => c.ToString())) + (digits.Length == 1 ? ".0" : ""));
  }
}
