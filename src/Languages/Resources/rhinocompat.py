"""Helpers that keep scripts working the same on both Python runtimes."""
import sys

from RhinoCodePlatform.Rhino3D.Languages import TelteRaPythonHost

PY3 = sys.version_info[0] >= 3


def coerce3dpoint(point):
    """A Point3d from a list or tuple of 2 or 3 numbers, else None."""
    return TelteRaPythonHost.Coerce3dPointFromEnumerables(point)
