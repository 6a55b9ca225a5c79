#! python 3
import scriptcontext
import Rhino

print("Hello from Python 3 in", scriptcontext.doc.Name)
print("Host version", Rhino.RhinoApp.Version)
