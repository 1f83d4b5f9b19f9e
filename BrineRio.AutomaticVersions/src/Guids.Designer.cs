using System;

namespace BrineRio.AutomaticVersions
{
    internal static class Guids
    {
        public static readonly Guid AutomaticVersionsCmdSet = new Guid(AutomaticVersionsCmdSetString);
        public const string AutomaticVersionsCmdSetString = "a40dbb83-311d-4df4-9ccd-5d1eccd89b54";
        public const string AutomaticVersionsPkgString = "e399aab0-2bd2-4c74-a248-8fee91fadba6";
    }
}
