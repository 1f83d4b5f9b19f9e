using System;

namespace BrineRio.AutomaticVersions
{
    /// <summary>
    /// The display name of an enum member. System.ComponentModel's attribute may not be put on
    /// fields; this one may, and BrineRio's GetDisplayName finds it as that attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public DisplayNameAttribute(string displayName)
            : base(displayName)
        {
        }
    }
}
