/*
 * Flags enum where Current is zero, with OriginalValue and ModifiedValue as separate bits.
 */
using System;

namespace BrineRio.AutomaticVersions
    {
    [Flags]
    internal enum ValueType
        {
        Current = 0,
        OriginalValue = 1,
        ModifiedValue = 2
        }
    }
