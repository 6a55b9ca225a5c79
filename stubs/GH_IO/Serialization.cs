// Stand-in for the node editor's file library (GH_IO): reads XML (.ghx) archives only; not the real library.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GH_IO.Serialization;

/// <summary>Read access to one chunk of an archive.</summary>
public interface GH_IReader
{
  string Name { get; }
  int Index { get; }
  IReadOnlyList<GH_IReader> Chunks { get; }
  IReadOnlyList<GH_Item> Items { get; }
  GH_IReader FindChunk(string name);
  GH_IReader FindChunk(string name, int index);
  bool ChunkExists(string name);
  bool ItemExists(string name);
  string GetString(string name);
  int GetInt32(string name);
  Guid GetGuid(string name);
}

/// <summary>A named value of a chunk, kept as its archive text.</summary>
public sealed class GH_Item(string name, int index, string value)
{
  public string Name { get; } = name;
  public int Index { get; } = index;
  public string Value { get; } = value;
}

/// <summary>A named, indexed node of an archive holding items and child chunks.</summary>
public sealed class GH_Chunk : GH_IReader
{
  private readonly List<GH_IReader> m_chunks = [];
  private readonly List<GH_Item> m_items = [];

  /// <summary>Builds a chunk from its XML element (<c>Archive</c> or <c>chunk</c>).</summary>
  internal GH_Chunk(XElement e)
  {
    Name = (string)e.Attribute("name") ?? "";
    Index = (int?)e.Attribute("index") ?? 0;
    foreach (var i in e.Elements("items").Elements("item"))
      m_items.Add(new GH_Item((string)i.Attribute("name") ?? "", (int?)i.Attribute("index") ?? 0, i.Value));
    foreach (var c in e.Elements("chunks").Elements("chunk"))
      m_chunks.Add(new GH_Chunk(c));
  }

  public string Name { get; }
  public int Index { get; }
  public IReadOnlyList<GH_IReader> Chunks => m_chunks;
  public IReadOnlyList<GH_Item> Items => m_items;

  /// <summary>First child chunk with this name, or null.</summary>
  public GH_IReader FindChunk(string name) => m_chunks.FirstOrDefault(c => c.Name == name);
  /// <summary>Child chunk with this name and index, or null.</summary>
  public GH_IReader FindChunk(string name, int index) => m_chunks.FirstOrDefault(c => c.Name == name && c.Index == index);
  public bool ChunkExists(string name) => FindChunk(name) is not null;
  public bool ItemExists(string name) => m_items.Any(i => i.Name == name);
  public string GetString(string name) => Item(name).Value;
  public int GetInt32(string name) => int.Parse(Item(name).Value, CultureInfo.InvariantCulture);
  public Guid GetGuid(string name) => Guid.Parse(Item(name).Value);

  private GH_Item Item(string name) => m_items.FirstOrDefault(i => i.Name == name)
    ?? throw new KeyNotFoundException($"Item '{name}' not found in chunk '{Name}'");
}

/// <summary>A definition archive; only the XML form can be read.</summary>
public sealed class GH_Archive
{
  /// <summary>Root chunk ("Root") of the last archive read, or null.</summary>
  public GH_Chunk GetRootNode { get; private set; }

  /// <summary>Reads an XML archive; false when its root is not an <c>Archive</c> element.</summary>
  public bool Deserialize_Xml(string xml)
  {
    var root = XDocument.Parse(xml.TrimStart()).Root;
    GetRootNode = root?.Name.LocalName == "Archive" ? new GH_Chunk(root) : null;
    return GetRootNode is not null;
  }

  /// <summary>Always throws: binary archives are not readable here.</summary>
  public bool Deserialize_Binary(byte[] data) =>
    throw new NotSupportedException("Binary .gh archives are not readable by this stand-in; save the definition as .ghx (XML).");

  /// <summary>Reads a file: <c>.gh</c> as binary, anything else as XML.</summary>
  public bool ReadFromFile(string path) =>
    string.Equals(Path.GetExtension(path), ".gh", StringComparison.OrdinalIgnoreCase)
      ? Deserialize_Binary(File.ReadAllBytes(path))
      : Deserialize_Xml(File.ReadAllText(path));
}
