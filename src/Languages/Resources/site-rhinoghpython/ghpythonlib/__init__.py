"""Grasshopper helpers for scripts."""
import scriptcontext


def document():
    """The Grasshopper document a script runs in, or None outside Grasshopper runs."""
    return scriptcontext.doc if scriptcontext.id == 2 else None
