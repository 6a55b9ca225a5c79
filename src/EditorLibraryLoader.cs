/*
 * Builds the editor's documentation-backed libraries. It first returns the RhinoCommon,
 * Grasshopper, GH_IO and Eto assemblies loaded in the process. When the previous Rhino major
 * version is 7 or higher, it also returns RhinoCommon, Grasshopper and GH_IO from that version's
 * NuGet packages. Each library carries a URL builder that maps Cecil type and member definitions
 * to help pages. Docify builds lowercase path-style addresses with plain and dark variants, while
 * SandCastle builds flattened .htm page names that number overloads. GetEditorLibraries is lazy,
 * so each assembly is located only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Mono.Cecil;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;

namespace RhinoCodePlatform.Rhino3D
{
  /// <summary>
  /// Provides the foundation for what libraries and the data capable of powering the editor defines.
  /// </summary>
  static class EditorLibraryLoader
  {
    #region Structs: UrlBuilders

    /// <summary>
    /// Documentation builder for the new 'Docify' platform.
    /// </summary>
    sealed class DocifyUrlBuilder : AssemblyEditorLibrary.UrlBuilder
    {
      public DocifyUrlBuilder(Uri baseUri)
        : base(baseUri)
      { }

      public override UriSet CreateUri(string nameSpace)
      {
        // Namespaces get no Docify page, so an empty set is returned.
        return UriSet.Empty;
      }

      public override UriSet CreateUri(TypeDefinition typeDef)
      {
        // For example, type "Rhino.Geometry.Point3d" maps to "rhino.geometry.point3d/".
        return CreateUriSet(GetTypeUri(typeDef) ?? "");
      }

      public override UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef)
      {
        if (methodDef.IsConstructor)
        {
          string name = typeDef.Name ?? typeDef.FullName;
          // Constructors use the type's short name instead of ".ctor", so Point3d's constructors
          // map to "rhino.geometry.point3d/point3d".
          return CreateUriSet(GetTypeUri(typeDef) + name.ToLower());
        }
        // Only the lowercase name is appended, so all overloads of a method share one address.
        return CreateUriSet(GetTypeUri(typeDef) + methodDef.Name.ToLower());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + fieldDef.Name.ToLower());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + propertyDef.Name.ToLower());
      }

      public override UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef)
      {
        return CreateUriSet(GetTypeUri(typeDef) + eventDef.Name.ToLower());
      }

      UriSet CreateUriSet(string u)
      {
        // Both URIs resolve against the base; the second adds dark=true for the dark-themed page.
        return new UriSet(new Uri(m_baseUri, u + "?plain=true"), new Uri(m_baseUri, u + "?plain=true&dark=true"));
      }

      static string GetTypeUri(TypeDefinition typeDef)
      {
        return GetTypeName(typeDef).ToLower() + "/";
      }

      static string GetTypeName(TypeDefinition typeDef)
      {
        return typeDef.FullName ?? typeDef.Name;
      }
    }
    
    /// <summary>
    /// Documentation builder for the legacy 'SandCastle' documentation builder.
    /// </summary>
    sealed class SandCastleUrlBuilder : AssemblyEditorLibrary.UrlBuilder
    {
      public SandCastleUrlBuilder(Uri baseUri)
        : base(baseUri)
      { }

      public override UriSet CreateUri(string nameSpace)
      {
        if (string.IsNullOrWhiteSpace(nameSpace))
        {
          // A blank namespace points both variants at the base page itself.
          return new UriSet(m_baseUri, m_baseUri);
        }
        var uri = new Uri(m_baseUri, GetEndpoint("N", nameSpace));
        return new UriSet(uri, uri);
      }

      public override UriSet CreateUri(TypeDefinition typeDef)
      {
        return CreateUri("T", typeDef);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, MethodDefinition methodDef)
      {
        // The order GetExportedMethods returns sets the overload numbers below, so changing it
        // changes the generated page names.
        var ms = typeDef.GetExportedMethods().ToArray();

        if (methodDef.IsConstructor)
        {
          // The index counts constructors only. The first constructor (0), like a constructor
          // missing from the list (-1), gets no numeric suffix because GetEndpoint appends only
          // positive indices.
          int index = ms.Where(m => m.IsConstructor).ToList().IndexOf(methodDef);
          return CreateUri("M", typeDef, "_ctor", index);
        }

        var ns = ms.Where(m => m.Name == methodDef.Name).ToList();
        // Only names shared by several exported methods get an overload index; a unique name
        // passes -1.
        if (ns.Count > 1)
        {
          int index = ns.IndexOf(methodDef);
          return CreateUri("M", typeDef, methodDef.Name, index);
        }

        return CreateUri("M", typeDef, methodDef.Name, -1);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, FieldDefinition fieldDef)
      {
        return CreateUri("F", typeDef, fieldDef.Name, -1);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, PropertyDefinition propertyDef)
      {
        return CreateUri("P", typeDef, propertyDef.Name, -1);
      }

      public override UriSet CreateUri(TypeDefinition typeDef, EventDefinition eventDef)
      {
        return CreateUri("E", typeDef, eventDef.Name, -1);
      }

      UriSet CreateUri(string prefix, TypeDefinition typeDef, string memberName = null, int memberIndex = -1)
      {
        // SandCastle pages have no dark variant, so the same URI fills both slots.
        var uri = new Uri(m_baseUri, GetEndpoint(prefix, typeDef.FullName ?? typeDef.Name, memberName, memberIndex));
        return new UriSet(uri, uri);
      }

      static string GetEndpoint(string prefix, string name, string memberName = null, int memberIndex = -1)
      {
        // Some C++ write ugly members with the name containing a dot, like "Greater_than,_and_assign_(Greater_than_)"
        // and that's a problem. SandCastle tool always converts '.' to '_' and we need to reproduce the same here.
        string rtn = name;
        // Nested type separators (reflection's '+', Cecil's '/') are flattened too, so "A.B+C" becomes "A_B_C".
        rtn = rtn.Replace(".", "_").Replace("+", "_").Replace("/", "_");
        // Traced example: prefix "M", name "Rhino.Geometry.Point3d", member "Add", index 2 gives
        // "M_Rhino_Geometry_Point3d_Add_2.htm". The member name itself is not flattened.
        if (string.IsNullOrEmpty(memberName))
        {
          rtn = prefix + "_" + rtn;
        }
        else
        {
          rtn = prefix + "_" + rtn + "_" + memberName;
        }
        // Index 0 and -1 both skip the suffix, so the first overload's page name matches the
        // unnumbered form.
        if (memberIndex > 0)
        {
          rtn += string.Format("_{0}", memberIndex);
        }

        return rtn + ".htm";
      }
    }

    #endregion

    /// <summary>
    /// Returns all editor libraries available in Rhino.
    /// </summary>
    /// <returns>An enumeration of editor libraries.</returns>
    internal static IEnumerable<EditorLibrary> GetEditorLibraries()
    {
      // Add 'main' libraries:
      // - RhinoCommon
      // - Grasshopper
      // - Eto
      {
        // Loading by simple name yields the copy the process resolves; Location is that file's
        // path.
        var location = Assembly.Load("RhinoCommon").Location;
        string xmlComments = null;
        // Only under Mono on macOS is the XML comment file taken from two directory levels above
        // the assembly; elsewhere null is passed.
        if (RhinoCode.TargetOS == TargetOS.MacOS && RhinoCode.TargetRuntime == TargetRuntime.Mono)
        {
          var root = Path.GetDirectoryName(Path.GetDirectoryName(location));
          var xmlPath = Path.Combine(root, "RhinoCommon.xml");
          xmlComments = xmlPath;
        }
        yield return new AssemblyEditorLibrary(location, xmlComments, new DocifyUrlBuilder(new Uri("https://docs.example/api/rhinocommon/")));
      }
      {
        var location = Assembly.Load("Grasshopper").Location;
        yield return new AssemblyEditorLibrary(location, null, new SandCastleUrlBuilder(new Uri("https://docs.example/api/grasshopper/html/")));
      }
      {
        var location = Assembly.Load("GH_IO").Location;
        yield return new AssemblyEditorLibrary(location, null, new SandCastleUrlBuilder(new Uri("https://docs.example/api/grasshopper/html/")));
      }
      {
        var location = Assembly.Load("Eto").Location;
        yield return new AssemblyEditorLibrary(location, null, new SandCastleUrlBuilder(new Uri("https://pages.picoe.ca/docs/api/html/")));
      }

      // For example, Rhino 8 gives 7 and continues, while Rhino 7 gives 6 and ends the sequence
      // after the main libraries.
      var prevMajor = RhinoApp.Version.Major - 1;
      if (prevMajor < 7)
        yield break;

      // Extract core libraries from nuget packages
      {
        var rmd = new PackageSpec($"RhinoCommon=={prevMajor}");
        // Only RhinoCommon.dll is kept from the package's .NET Framework libraries.
        foreach (var df in NuGetEnvirons.GetPackageLibraries(rmd, TargetRuntime.DotNetFramework).Where(l => l.EndsWith("RhinoCommon.dll")))
        {
          AssemblyEditorLibrary lib = null;
          try
          {
            var builder = new DocifyUrlBuilder(new Uri("https://docs.example/api/rhinocommon/"));
            // The library is built inside try and yielded outside it, because C# forbids yield
            // return in a try block that has a catch. A failure is logged and that file skipped,
            // so enumeration continues.
            lib = new AssemblyEditorLibrary(df, null, builder, true);
          }
          catch (Exception x)
          {
            RhinoCode.Logger.Warn($"Error generating docs for Rhino {prevMajor} libraries | {x.Message}");
          }
          if (null != lib)
            yield return lib;
        }
      }
      {
        var rmd = new PackageSpec($"Grasshopper=={prevMajor}");
        // The filter keeps only the two assemblies, and the ordering yields Grasshopper.dll before
        // GH_IO.dll.
        foreach (var df in NuGetEnvirons.GetPackageLibraries(rmd, TargetRuntime.DotNetFramework).Where(l => l.EndsWith("Grasshopper.dll") || l.EndsWith("GH_IO.dll")).OrderBy(l => l.EndsWith("Grasshopper.dll") ? 0 : (l.EndsWith("GH_IO.dll") ? 1 : int.MaxValue)))
        {
          AssemblyEditorLibrary lib = null;
          try
          {
            var builder = new SandCastleUrlBuilder(new Uri("https://docs.example/api/grasshopper/html/"));
            lib = new AssemblyEditorLibrary(df, null, builder, true);
          }
          catch (Exception x)
          {
            RhinoCode.Logger.Warn($"Error generating docs for Grasshopper {prevMajor} libraries | {x.Message}");
          }
          if (null != lib)
            yield return lib;
        }
      }

    }
  }
}
