// Stand-in for the scripting framework's editor libraries (Rhino.Runtime.Code.Editing); not the real framework.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editing;

/// <summary>Kinds of editors a language can be edited with.</summary>
[Flags]
public enum EditorKind { None = 0, Text = 1 }

/// <summary>Help data the editor has for an API, looked up by full name.</summary>
public abstract class EditorLibrary
{
  public abstract bool TryGetUri(string fullName, out UriSet uris);
}

/// <summary>
/// Help links of an assembly's namespaces, exported types and their public members, read with Mono.Cecil and
/// made by a <see cref="UrlBuilder"/>. Keys (full names):
/// <list type="bullet">
/// <item>namespace: <c>Namespace</c>; type: <c>Namespace.Type</c> (nested: <c>Namespace.Outer+Inner</c>)</item>
/// <item>field, property, event: <c>Namespace.Type.Member</c></item>
/// <item>method (one per overload): <c>Namespace.Type.Method(ParamFullType,...)</c>, e.g.
/// <c>N.T.Add(System.Int32,System.String)</c>, <c>N.T.Clear()</c>; by-ref types end with <c>&amp;</c>, generic
/// ones read <c>System.Collections.Generic.List`1&lt;System.String&gt;</c></item>
/// <item>constructor: <c>Namespace.Type..ctor(ParamFullType,...)</c></item>
/// </list>
/// </summary>
public sealed class AssemblyEditorLibrary : EditorLibrary
{
  /// <summary>Makes the links of namespaces, types and members.</summary>
  public abstract class UrlBuilder
  {
    protected Uri m_baseUri;

    protected UrlBuilder(Uri baseUri) => m_baseUri = baseUri;

    public abstract UriSet CreateUri(string nameSpace);
    public abstract UriSet CreateUri(TypeDefinition typeDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef);
    public abstract UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef);
  }

  readonly Dictionary<string, UriSet> m_uris = new(StringComparer.Ordinal);

  /// <param name="location">Assembly file.</param>
  /// <param name="xmlPath">Its XML documentation file, or null.</param>
  /// <param name="builder">Makes the links.</param>
  /// <param name="isPrevious">True for a library of the host's previous version.</param>
  public AssemblyEditorLibrary(string location, string xmlPath, UrlBuilder builder, bool isPrevious = false)
  {
    Location = location;
    XmlPath = xmlPath;
    IsPrevious = isPrevious;

    using var module = ModuleDefinition.ReadModule(location);
    foreach (var type in module.Types.Where(t => t.IsPublic))
      Add(type, builder);
  }

  public string Location { get; }
  public string XmlPath { get; }
  public bool IsPrevious { get; }

  /// <summary>The links of a full name (format in the class remarks).</summary>
  public override bool TryGetUri(string fullName, out UriSet uris) => m_uris.TryGetValue(fullName, out uris);

  void Add(TypeDefinition type, UrlBuilder builder)
  {
    if (!type.IsNested && !string.IsNullOrEmpty(type.Namespace) && !m_uris.ContainsKey(type.Namespace))
      m_uris[type.Namespace] = builder.CreateUri(type.Namespace);

    var name = FullName(type);
    m_uris[name] = builder.CreateUri(type);

    foreach (var method in type.GetExportedMethods())
      m_uris[$"{name}.{method.Name}({string.Join(",", method.Parameters.Select(p => FullName(p.ParameterType)))})"] = builder.CreateUri(type, method);
    foreach (var field in type.Fields.Where(f => f.IsPublic))
      m_uris[$"{name}.{field.Name}"] = builder.CreateUri(type, field);
    foreach (var property in type.Properties.Where(p => p.GetMethod?.IsPublic == true || p.SetMethod?.IsPublic == true))
      m_uris[$"{name}.{property.Name}"] = builder.CreateUri(type, property);
    foreach (var ev in type.Events.Where(e => e.AddMethod?.IsPublic == true))
      m_uris[$"{name}.{ev.Name}"] = builder.CreateUri(type, ev);

    foreach (var nested in type.NestedTypes.Where(t => t.IsNestedPublic))
      Add(nested, builder);
  }

  static string FullName(TypeReference type) => type.FullName.Replace('/', '+');
}

public static class TypeDefinitionExtensions
{
  /// <summary>Public methods and constructors, without property and event accessors, in metadata order.</summary>
  public static IEnumerable<MethodDefinition> GetExportedMethods(this TypeDefinition typeDef) =>
    typeDef.Methods.Where(m => m.IsPublic && m.SemanticsAttributes == MethodSemanticsAttributes.None);
}
