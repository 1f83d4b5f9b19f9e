/*
 * Maps a build command to the single version part it targets, with the project and solution forms
 * of a command mapping to the same part, and every other command mapping to null.
 */
namespace BrineRio.AutomaticVersions
{
    public static class BuildCommandTypeHelperExtensions
    {
        /// <summary>
        /// The major, minor, build and revision commands target a single part. The plain project
        /// and solution commands return null.
        /// </summary>
        public static VersionUnitType? GetVersionUnitType(this BuildCommandType buildCommandType)
        {
            switch (buildCommandType)
            {
                case BuildCommandType.ProjectMajorVersion:
                case BuildCommandType.SolutionMajorVersion:
                    return VersionUnitType.Major;
                case BuildCommandType.ProjectMinorVersion:
                case BuildCommandType.SolutionMinorVersion:
                    return VersionUnitType.Minor;
                case BuildCommandType.ProjectBuildVersion:
                case BuildCommandType.SolutionBuildVersion:
                    return VersionUnitType.Build;
                case BuildCommandType.ProjectRevisionVersion:
                case BuildCommandType.SolutionRevisionVersion:
                    return VersionUnitType.Revision;
                // Callers such as IsOnDemandRequest read null as no restriction to one part.
                default:
                    return null;
            }
        }
    }
}
