# Packaged copy; the IronPython runtime replaces it with the plug-in's own rhinocompat.py when it starts.
import sys
PY3 = sys.version_info[0] >= 3
