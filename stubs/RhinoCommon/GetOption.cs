// Stand-in for the host's command-line option prompt (RhinoCommon); not the real host.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Input.Custom;

/// <summary>A command-line option of a <see cref="GetOption"/>.</summary>
public sealed class CommandLineOption
{
  internal CommandLineOption(int index, string englishName, string value, bool hidden) =>
    (Index, EnglishName, m_value, m_hidden) = (index, englishName, value, hidden);

  internal readonly string m_value;
  internal readonly bool m_hidden;

  /// <summary>Index as returned by <see cref="GetOption.AddOption(string)"/> (from 1).</summary>
  public int Index { get; }
  /// <summary>Option name the user types.</summary>
  public string EnglishName { get; }
}

/// <summary>Asks the user on the command line to pick one of some options.</summary>
public sealed class GetOption : IDisposable
{
  readonly List<CommandLineOption> m_options = new();
  string m_prompt = string.Empty;
  CommandLineOption m_option;

  /// <summary>Whether commands may run during the get; the stand-in's command line runs none.</summary>
  public void EnableTransparentCommands(bool enable) { }

  /// <summary>Sets the prompt text.</summary>
  public void SetCommandPrompt(string prompt) => m_prompt = prompt;

  /// <summary>Adds an option; returns its index (from 1).</summary>
  public int AddOption(string englishOption) => AddOption(englishOption, null, false);

  /// <summary>Adds an option with a shown value, optionally hidden from the prompt; returns its index (from 1).</summary>
  public int AddOption(string englishName, string englishValue, bool hiddenFromCommandLine)
  {
    m_options.Add(new CommandLineOption(m_options.Count + 1, englishName, englishValue, hiddenFromCommandLine));
    return m_options.Count;
  }

  /// <summary>
  /// Prints the prompt and the shown options, waits for a typed line: <see cref="GetResult.Option"/> when it
  /// names an option (case-insensitive), else <see cref="GetResult.Cancel"/>.
  /// </summary>
  public GetResult Get()
  {
    var shown = m_options.Where(o => !o.m_hidden).Select(o => o.m_value is null ? o.EnglishName : $"{o.EnglishName}={o.m_value}").ToArray();
    RhinoApp.CommandPrompt = m_prompt;
    RhinoApp.WriteLine(shown.Length == 0 ? m_prompt : $"{m_prompt} ( {string.Join("  ", shown)} )");
    var line = RhinoApp.ReadLine(prompt: true).Trim();
    m_option = m_options.FirstOrDefault(o => string.Equals(o.EnglishName, line, StringComparison.OrdinalIgnoreCase));
    return m_option is null ? GetResult.Cancel : GetResult.Option;
  }

  /// <summary>The option picked by the last <see cref="Get"/>; null when none was.</summary>
  public CommandLineOption Option() => m_option;

  /// <summary>Ends the get.</summary>
  public void Dispose() => m_options.Clear();
}
