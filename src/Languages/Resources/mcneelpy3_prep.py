# Start-up of the Python 3 runtime: the host's assemblies and this plug-in become importable.
import clr
clr.AddReference("RhinoCommon")
clr.AddReference("RhinoCodePlatform.Rhino3D")

import scriptcontext
