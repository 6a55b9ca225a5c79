# Packaged copy; the runtime replaces it with the plug-in's own scriptcontext.py when it starts.
id = 1
doc = None
