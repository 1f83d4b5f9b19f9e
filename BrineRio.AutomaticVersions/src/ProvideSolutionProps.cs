/*
 * Registers a solution persistence property for a Visual Studio package at install time. Register
 * writes a key named SolutionPersistence\<PropertyName> whose default value is the package type's
 * GUID, and Unregister removes that same key. AllowMultiple lets one package claim several
 * property names.
 */
namespace BrineRio.AutomaticVersions
{
    using System;
    using System.Globalization;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.Win32;

    /// <summary>
    /// Attribute to register solution persistent property with VS.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    sealed class ProvideSolutionProps : RegistrationAttribute
    {
        public string PropertyName { get; private set; }

        public ProvideSolutionProps(string propName)
        {
            this.PropertyName = propName;
        }

        /// <summary>
        /// The key is closed in finally, so it is released even if SetValue throws.
        /// </summary>
        public override void Register(RegistrationContext context)
        {
            RegistrationAttribute.Key key = null;

            try
            {
                key = context.CreateKey(
                    string.Format(CultureInfo.InvariantCulture,
                            "{0}\\{1}", "SolutionPersistence", PropertyName));
                // Format "B" gives the GUID in braces, for example
                // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, taken from the type the attribute is
                // applied to.
                key.SetValue(string.Empty, context.ComponentType.GUID.ToString("B"));
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
        }

        /// <summary>
        /// The key name is built the same way as in Register, so removal targets exactly the key
        /// that was created.
        /// </summary>
        public override void Unregister(RegistrationContext context)
        {
            context.RemoveKey(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}\\{1}", "SolutionPersistence", PropertyName));
        }
    }
}
