/*
 * Constant numeric identifiers in three ranges: 0x110 to 0x114 for the project version entries,
 * 0x120 to 0x124 for the solution version entries, and 0x200 for version settings.
 */
using System;

namespace BrineRio.AutomaticVersions
    {
    internal static class Commands
        {
        public const UInt32 precBuildNewProjectVersion = 0x110;
        public const UInt32 precBuildNewProjectMajorVersion = 0x111;
        public const UInt32 precBuildNewProjectMinorVersion = 0x112;
        public const UInt32 precBuildNewProjectBuildVersion = 0x113;
        public const UInt32 precBuildNewProjectRevisionVersion = 0x114;

        /// <summary>
        /// The solution group repeats the project group's layout one step higher in the second hex
        /// digit, so the last digit picks the same part in both groups.
        /// </summary>
        public const UInt32 precBuildNewSolutionVersion = 0x120;
        public const UInt32 precBuildNewSolutionMajorVersion = 0x121;
        public const UInt32 precBuildNewSolutionMinorVersion = 0x122;
        public const UInt32 precBuildNewSolutionBuildVersion = 0x123;
        public const UInt32 precBuildNewSolutionRevisionVersion = 0x124;

        public const UInt32 precVersionSettings = 0x200;
        }
    }
