"""The context a script runs in: which document it works on, and the escape test."""
import Rhino
from RhinoCodePlatform.Rhino3D.Languages import TelteRaPythonHost

# 1 while a script runs on the host document; Grasshopper runs switch it to 2 (and doc to ghdoc)
id = 1
doc = Rhino.RhinoDoc.ActiveDoc
sticky = dict()


def escape_test(throw_exception=True, reset=False):
    """Returns True when escape was pressed since the run began; raises when asked to."""
    pressed = TelteRaPythonHost.EscapePressed(reset)
    if pressed and throw_exception:
        raise KeyboardInterrupt("Escape key pressed")
    return pressed
