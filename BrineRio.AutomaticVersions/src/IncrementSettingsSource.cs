namespace BrineRio.AutomaticVersions
{
    /// <summary>
    /// Used to provide a data source of the increment settings
    /// </summary>
    public class IncrementSettingsSource : EnumType<IncrementSettingsSourceType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IncrementSettingsSource"/> class.
        /// </summary>
        /// <param name="sourceType">Type of the source.</param>
        public IncrementSettingsSource(EnumType<IncrementSettingsSourceType> sourceType)
        {
            // Image reads EnumItem, so it must be copied here along with the display fields.
            // Otherwise every instance would show the icon of the enum's default member.
            this.Name = sourceType.Name;
            this.Value = sourceType.Value;
            this.DisplayName = sourceType.DisplayName;
            this.Description = sourceType.Description;
            this.EnumItem = sourceType.EnumItem;
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        public string Image { get { return GetImageSource(); } }

        /// <summary>
        /// Gets the image source.
        /// </summary>
        /// <returns>System.String.</returns>
        private string GetImageSource()
        {
            string strNo = @"/BrineRio.AutomaticVersions;component/Resources/times.png";
            string strYes = @"/BrineRio.AutomaticVersions;component/Resources/solutionicon.png";
            string strInherit = @"/BrineRio.AutomaticVersions;component/Resources/usericon.png";
            string strParent = @"/BrineRio.AutomaticVersions;component/Resources/sideways-hierarchy-96.png";
            string strSemVersion = @"/BrineRio.AutomaticVersions;component/Resources/coginverted-automatic-96.png";
            string strSysVersion = @"/BrineRio.AutomaticVersions;component/Resources/cogwheel-settings-96.png";
            string strDefaultPlaceholder = string.Empty;

            // Maps each source type to an icon given as a component resource path in the
            // BrineRio.AutomaticVersions assembly. Any value without a case, such as an integer
            // cast to the enum, yields an empty string.
            switch (this.EnumItem)
            {
                case IncrementSettingsSourceType.None:
                    return strNo;
                case IncrementSettingsSourceType.InheritSolution:
                    return strYes;
                case IncrementSettingsSourceType.InheritGlobal:
                    return strInherit;
                case IncrementSettingsSourceType.InheritParent:
                    return strParent;
                case IncrementSettingsSourceType.CustomSystemVersion:
                    return strSysVersion;
                case IncrementSettingsSourceType.CustomSemanticVersion1:
                    return strSemVersion;
                default:
                    return strDefaultPlaceholder;
            }
        }
    }
}
