namespace BrineRio.AutomaticVersions.Properties
{
    /// <summary>
    /// The package's resources under the name the data models use.
    /// </summary>
    internal class Resources : AutomaticVersions.Resources
    {
    }
}
