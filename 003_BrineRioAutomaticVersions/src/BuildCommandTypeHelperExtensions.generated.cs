namespace BrineRio.AutomaticVersions
{
    public static class BuildCommandTypeHelperExtensions
    {
        /// <summary>
        /// Only the major and minor commands target a single part. Every other command returns
        /// null.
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
                default:
                    return null;
            }
        }
    }
}
