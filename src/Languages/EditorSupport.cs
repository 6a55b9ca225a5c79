/*
 * Builds the starter content the code editor offers: one library of new-file templates with
 * guidance notes and one of runnable examples, covering Python 3, IronPython 2 and C#. Each
 * library is rooted at a URI under the RhinoCode base scheme. Every entry is a TemplateSource that
 * pairs a language spec, script text written as a C# raw string literal, and a URI carrying a
 * localized file name and extension. Both builders create a fresh library on every call, so
 * nothing is cached or shared between callers. When code is created from an entry, TemplateSource
 * gives it a new id and a default title that keeps the entry's extension.
 */
using System;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

namespace RhinoCodePlatform.Rhino3D.Languages;

/// <summary>
/// Holds only static builders and the nested TemplateSource type; it keeps no instance state.
/// </summary>
public sealed class EditorSupport
{
  /// <summary>
  /// Create library of templates for new code behavior.
  /// </summary>
  public static SourceLibrary GetTemplatesLibrary()
  {
    // Root URI for all template entries, built from the RhinoCode.Base scheme; each entry URI
    // below is resolved against it with new Uri(root, relative).
    var root = new Uri($"{RhinoCode.Base.Scheme}://teltera.rhino3d.rhino/templates");

    // notesTag is a localized composite format whose {0} receives the language label, so in
    // English "Python 3" yields "New Python 3 (With Notes)". The same tag is reused for all three
    // templates. The C# label "C%23 9" uses %23, the percent-encoding of '#', because a raw '#' in
    // a URI would start a fragment and cut off the rest of the file name.
    var notesTag = Localization.LocalizeString("New {0} (With Notes)", 19);

    // Entries are added in the order Python 3, IronPython 2, C#. The Python texts use four-quote
    // raw string delimiters because they contain Python's own triple-quoted docstrings. In every
    // raw literal the closing delimiter's indentation is stripped from each line, so the emitted
    // scripts start at column zero.
    var lib = new SourceLibrary(root, true);

    // PY3
    lib.Add(new TemplateSource(
      LanguageSpec.Python3,
      """"
      """
      NOTE:

      - Reference to RhinoCommmon.dll is added by default

      - You can specify your script requirements like:

          # r: <package-specifier> [, <package-specifier>]
          # requirements: <package-specifier> [, <package-specifier>]

          For example this line will ask the runtime to install
          the listed packages before running the script:

          # requirements: pytoml, keras

          You can install specific versions of a package
          using pip-like package specifiers:

          # r: pytoml==0.10.2, keras>=2.6.0

      - Use env directive to add an environment path to sys.path automatically
          # env: /path/to/your/site-packages/
      """
      #! python3

      import rhinoscriptsyntax as rs
      import scriptcontext as sc
      import math

      import System
      import System.Collections.Generic
      import Rhino

      """",
      new Uri(root, $"Python 3/{string.Format(notesTag, "Python 3")}.py")
    ));

    // PY2
    lib.Add(new TemplateSource(
      LanguageSpec.Python2,
      """"
      """
      NOTE:

      - Reference to RhinoCommmon.dll is added by default

      - Python 2 is out of support and 'pip' package manager
        does not work for python 2. You can specify your script requirements like:
          
          # wheel: <wheel-file-name.whl>

          For example this line will ask the runtime to install
          the listed packages before running the script:

          # wheel: natsort-3.5.5-py2.py3-none-any.whl

          You can download wheel files from PyPI.org for required packages.
          Make sure to choose a version that supports python >=2.7

      - Use env directive to add an environment path to sys.path automatically
          # env: /path/to/your/site-packages/
      """
      #! python 2

      import rhinoscriptsyntax as rs
      import scriptcontext as sc
      import math

      import System
      import System.Collections.Generic
      import Rhino


      """",
      new Uri(root, $"IronPython 2/{string.Format(notesTag, "IronPython 2")}.py")
    ));

    // C#
    lib.Add(new TemplateSource(
      LanguageSpec.CSharp,
      """
      // NOTE:
      // - Reference to RhinoCommmon.dll is added by default
      // - Use #r "nuget: <package name>, <package version>" to install and reference nuget packages.
      //       e.g. #r "nuget: Rhino.Scripting, 0.7.0"
      //       e.g. #r "nuget: RestSharp, 106.11.7"
      // - Use #r "<assembly name>" to reference other assemblies
      //       e.g. #r "System.Text.Json.dll"
      //       e.g. #r "path/to/your/Library.dll"
      //       e.g. #r "path/to/your/Plugin.gha"

      using System;
      using Rhino;

      Console.WriteLine("Testing CS");


      """,
      new Uri(root, $"CSharp/{string.Format(notesTag, "C%23 9")}.cs")
    ));

    // Returns the populated library; since each call builds a new instance, changes a caller makes
    // do not affect later calls.
    return lib;
  }

  /// <summary>
  /// Create library of examples.
  /// </summary>
  public static SourceLibrary GetExamplesLibrary()
  {
    // Examples root, parallel to the templates root. Entry names come from localized "Example N"
    // strings, and " (Async)" is appended outside the localized text for the scripts that carry
    // the async:true specifier.
    var root = new Uri($"{RhinoCode.Base.Scheme}://teltera.rhino3d.rhino/examples");

    // Examples are added as three Python 3 scripts, then three C# scripts, with each language
    // numbered 1 to 3. C# example 3 writes its specifier as "// # async:true" so that it remains a
    // valid C# comment.
    var lib = new SourceLibrary(root, true);

    // PY3
    // First Rhino sample
    lib.Add(new TemplateSource(
      LanguageSpec.Python3,
      """
      #! python 3
      import rhinoscriptsyntax as rs

      rs.MessageBox("Hello World")

      centerpoint = [1.0, 2.0, 4.0]
      rs.AddCircle(centerpoint, 5.0)

      startPoint = [1.0, 2.0, 0.0]
      endPoint = [4.0, 5.0, 0.0]
      line1 = [startPoint, endPoint]

      line1ID = rs.AddLine(line1[0], line1[1])

      startPoint2 = [1.0, 4.0, 0.0]
      endPoint2 = [4.0, 2.0, 0.0]
      line2 = [startPoint2, endPoint2]

      line2ID = rs.AddLine(line2[0], line2[1])

      llinter = rs.LineLineIntersection(line1ID, line2ID)

      print(llinter)

      """,
      new Uri(root, $"Python 3/{Localization.LocalizeString("Example 1", 23)}.py")
    ));

    // PY3
    lib.Add(new TemplateSource(
      LanguageSpec.Python3,
      """
      #! python 3
      import rhinoscriptsyntax as rs
      import math


      def DrawParametricCurve(parametric_equation):
          "Create a interpolated curve based on a parametric equation."
          t0 = rs.GetReal("Minimum t value", 0.0)
          if t0 is None:
              return

          t1 = rs.GetReal("Maximum t value", 1.0)
          if t1 is None:
              return

          count = rs.GetInteger("Number of points", 50, 2)
          if count < 1:
              return

          arrPoints = list()
          point = parametric_equation(t0)
          arrPoints.append(point)

          for x in range(1, count - 2):
              t = (1.0 - (x / count)) * t0 + (x / count) * t1
              point = parametric_equation(t)
              arrPoints.append(point)

          point = parametric_equation(t1)
          arrPoints.append(point)

          rs.AddInterpCurve(arrPoints)


      def __CalculatePoint(t):
          x = (4 * (1 - t) + 1 * t) * math.sin(3 * 6.2832 * t)
          y = (4 * (1 - t) + 1 * t) * math.cos(3 * 6.2832 * t)
          z = 5 * t
          return x, y, z


      if __name__ == "__main__":
          DrawParametricCurve(__CalculatePoint)

      """,
      new Uri(root, $"Python 3/{Localization.LocalizeString("Example 2", 45)}.py")
    ));

    // Py3 + async
    lib.Add(new TemplateSource(
      LanguageSpec.Python3,
      """"
      """
      NOTE:
      Notice the 'async:true' specifier below. This ensures this script is run
      on a non-ui thread so Rhino UI does not get locked when script is running.
      """
      #! python 3
      # async:true
      import threading


      class Worker(threading.Thread):
          def __init__(self, thread_id, name):
              threading.Thread.__init__(self)
              self.thread_id = thread_id
              self.name = name

          def run(self):
              print(self.name)


      threads = []

      thread1 = Worker(1, 'Worker-1')
      thread2 = Worker(2, 'Worker-2')

      thread1.start()
      thread2.start()

      threads.append(thread1)
      threads.append(thread2)

      for t in threads:
          t.join()


      """",
      new Uri(root, $"Python 3/{Localization.LocalizeString("Example 3", 46)} (Async).py")
    ));

    // C#1
    lib.Add(new TemplateSource(
      LanguageSpec.CSharp,
      """
      // Create a Rhino mesh
      using System;
      using System.Diagnostics;

      using Rhino;

      var doc = RhinoDoc.ActiveDoc;
      var mesh = new Rhino.Geometry.Mesh();

      mesh.Vertices.Add(0.0, 0.0, 10.0); //0
      mesh.Vertices.Add(1.0, 0.0, 1.0); //1
      mesh.Vertices.Add(2.0, 0.0, 1.0); //2
      mesh.Vertices.Add(3.0, 0.0, 0.0); //3
      mesh.Vertices.Add(0.0, 1.0, 1.0); //4
      mesh.Vertices.Add(1.0, 1.0, 2.0); //5
      mesh.Vertices.Add(2.0, 1.0, 1.0); //6
      mesh.Vertices.Add(3.0, 1.0, 0.0); //7
      mesh.Vertices.Add(0.0, 2.0, 1.0); //8
      mesh.Vertices.Add(1.0, 2.0, 1.0); //9
      mesh.Vertices.Add(2.0, 2.0, 1.0); //10
      mesh.Vertices.Add(3.0, 2.0, 1.0); //11

      mesh.Faces.AddFace(0, 1, 5, 4);
      mesh.Faces.AddFace(1, 2, 6, 5);
      mesh.Faces.AddFace(2, 3, 7, 6);
      mesh.Faces.AddFace(4, 5, 9, 8);
      mesh.Faces.AddFace(5, 6, 10, 9);
      mesh.Faces.AddFace(6, 7, 11, 10);
      mesh.Normals.ComputeNormals();
      mesh.Compact();

      Console.WriteLine($"PartitionCount: {mesh.PartitionCount}");

      if (doc.Objects.AddMesh(mesh) != Guid.Empty)
          doc.Views.Redraw();

      """,
      new Uri(root, $"CSharp/{Localization.LocalizeString("Example 1", 47)}.cs")
    ));

    // C#2
    lib.Add(new TemplateSource(
      LanguageSpec.CSharp,
      """
      // top level statements as a C# script
      using System;

      var m = new MyScript();
      m.Main();

      public class MyScript {
          public void Main() {
              int m = this.Value;
              Console.WriteLine(m);
              Console.WriteLine("Testing C#");
          }

          public int Value => 12;
      }

      """,
      new Uri(root, $"CSharp/{Localization.LocalizeString("Example 2", 48)}.cs")
    ));

    // C#3
    lib.Add(new TemplateSource(
      LanguageSpec.CSharp,
      """"
      /* NOTE:
      Notice the 'async:true' specifier below. This ensures this script is run
      on a non-ui thread so Rhino UI does not get locked when script is running.
      */
      // # async:true
      using System;
      using System.Linq;
      using System.Threading;
      using System.Threading.Tasks;
      using System.Collections.Generic;
      using System.Diagnostics;

      var ts = new List<Task>();

      ts.Add(Task.Run(() => DoWork(0)));
      ts.Add(Task.Run(() => DoWork(1)));

      Task.WaitAll(ts.ToArray());

      void DoWork(int thread)
      {
          Console.WriteLine($"{thread}: Doing Work");
      }

      """",
      new Uri(root, $"CSharp/{Localization.LocalizeString("Example 3", 49)} (Async).cs")
    ));


    // Like the templates builder, this returns a freshly built library on each call.
    return lib;
  }

  /// <inheritdoc cref="GetTemplatesLibrary"/>
  public class TemplateSource : SourceCode
  {
    /// <summary>
    /// Passes the language, text and URI straight to SourceCode; the class adds behavior only when
    /// code is created from it.
    /// </summary>
    public TemplateSource(LanguageSpec langSpec, string text, Uri uri) : base(langSpec, text, uri)
    { }

    /// <summary>
    /// Produces a new Code from the template text, then gives it its own identity and title so that
    /// several documents opened from one template stay distinct.
    /// </summary>
    public override Code CreateCode()
    {
      // ResetCodeId replaces the id of the base-created code with a new Guid, so every call yields
      // code with a different id, even from the same template.
      var code = ResetCodeId(base.CreateCode(), Guid.NewGuid());
      // The title becomes the default code title plus the template's extension as returned by
      // Path.GetExtension, for example ".py" for a Python entry or ".cs" for C#; the descriptive
      // template name is not carried over. If Title has no extension, GetExtension returns an
      // empty string and only the default title remains.
      code.Title = Code.DefaultTitle + System.IO.Path.GetExtension(Title);
      return code;
    }
  }
}
