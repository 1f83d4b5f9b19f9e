using System;

namespace BrineRio.AutomaticVersions
{
    /// <summary>
    /// Attribute holding a pre-release value
    /// </summary>
    public class PreReleaseValAttribute : Attribute
    {
        private string _propertyName;

        /// <summary>
        /// The name is stored unchanged. Value is virtual, so a derived attribute can return
        /// something else.
        /// </summary>
        public PreReleaseValAttribute(string name)
        {
            _propertyName = name;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        /// <returns>name.</returns>
        public virtual string Value
        {
            get { return _propertyName; }
        }
    }
}
