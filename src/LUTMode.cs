/*
 * Lookup table modes, single or dual, and split orientations.
 */
using System;

[Serializable]
public enum LUTMode
{
    Single = 0,
    Dual = 1,
}

[Serializable]
public enum LUTSplit
{
    None = 0,
    Horizontal = 1,
    Vertical = 2,
}
