/*
 * Bit flags for procedure kinds, which can combine: PROC_3D | PROC_2D is 5, and NONE is 0.
 */
using System;

namespace Dalvatro
{
    [Flags]
    public enum ProcedureType
    {
        NONE = 0,
        PROC_3D = 1,
        PROC_AR = 2,
        PROC_2D = 4
    }
}
