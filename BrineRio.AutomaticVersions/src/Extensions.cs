/*
 * Extension helpers over `Project`, `IVsHierarchy`, `Globals`, `IPropertyBag` and
 * `IVsBuildPropertyStorage`. Project classification compares kind GUID strings case-insensitively
 * against the constants below. An unloaded project's kind is read from its solution hierarchy,
 * which is looked up by unique name. Build property reads and writes first turn a
 * configuration/platform pair into a "Configuration|Platform" string using the active solution
 * configuration, then target the project file. Typed reads fetch text and parse it, falling back
 * to a caller-supplied default. Writes to `Globals` are skipped when they would not change
 * anything.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrineRio.VisualStudio;
using Debugger = System.Diagnostics.Debugger;

namespace BrineRio.AutomaticVersions
{
    public static class Extensions
    {
        /// <summary>
        /// Constants are compile-time values, so this static field can use `WebSiteProjectID` even
        /// though it is declared further down.
        /// </summary>
        private static readonly Guid WebSiteProjectGuid = new Guid(WebSiteProjectID);

        private const string PackageLibraryProjectID = "{8BB2217D-0F2D-49D1-97BC-3654ED321F3B}";
        private const string SharedLibraryProjectID = "{D954291E-2A0B-460D-934E-DC6B0785DB48}";
        private const string VisualBasicProjectID = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        private const string VisualCSharpProjectID = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        private const string DotNetStandardProjectKind = "{9A19103F-16F7-4668-BE54-9A1E7A4F7556}";
        private const string DotNetStandardProjectCollectionKind = "{96410B9F-3542-4A14-877F-BC7227B51D3B}";
        private const string VisualCppProjectID = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        private const string UnloadedProjectID = "{67294A52-A4F0-11D2-AA88-00C04F688DDE}";
        private const string WebSiteProjectID = "{E24C65DC-7377-472b-9ABA-BC803B73C61A}";

        /// <summary>
        /// Matches either the project's own kind or its collection's kind. The null-conditional
        /// calls keep a null `Collection` from throwing; that case simply fails the second test.
        /// </summary>
        public static bool IsDotNetStandard(this Project project)
        {
            return DotNetStandardProjectKind.Equals(project.GetProjectKind(), StringComparison.OrdinalIgnoreCase) || DotNetStandardProjectCollectionKind.Equals(project?.Collection?.Kind, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsLoaded(this Project project)
        {
            // Only an exact, case-insensitive match with `UnloadedProjectID` counts as unloaded; a
            // null project or a null `Kind` counts as loaded.
            return !UnloadedProjectID.Equals(project?.Kind, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSupportedProject(this Project project)
        {
            // Either test is enough. A project whose kind is not listed can still qualify through
            // its code model language.
            return IsSupportedKind(project) || IsSupportedLanguage(project);
        }

        public static bool IsSupportedKind(this Project project)
        {
            // This goes through `GetProjectKind`, so an unloaded project is judged by its
            // hierarchy type GUID rather than by the unloaded marker.
            string projectKind = project.GetProjectKind();

            return PackageLibraryProjectID.Equals(projectKind, StringComparison.OrdinalIgnoreCase) || VisualBasicProjectID.Equals(projectKind, StringComparison.OrdinalIgnoreCase) || VisualCSharpProjectID.Equals(projectKind, StringComparison.OrdinalIgnoreCase) || DotNetStandardProjectKind.Equals(projectKind, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsSupportedLanguage(this Project project)
        {
            // Returns true only for a C# or VB code model. Any exception from reading `CodeModel`
            // is swallowed and ends in false.
            try
            {
                if (project.CodeModel != null)
                {
                    return project.CodeModel.Language == CodeModelLanguageConstants.vsCMLanguageCSharp || project.CodeModel.Language == CodeModelLanguageConstants.vsCMLanguageVB;
                }
            }
            catch
            {
            } // will throw if CodeModel is not supported

            return false;
        }

        public static bool IsWebSiteProject(this Project project)
        {
            string projectKind = project.GetProjectKind();
            return WebSiteProjectID.Equals(projectKind, StringComparison.OrdinalIgnoreCase);
        }

        public static bool SupportsBuildPropertyStorage(this Project project)
        {
            // True only when the project's hierarchy implements `IVsBuildPropertyStorage`. This
            // also resolves the hierarchy through the solution service.
            return project.GetBuildPropertyStorage() != null;
        }

        // based on https://stackoverflow.com/a/32273401
        public static Guid? GetProjectID(this Project project)
        {
            // Returns null when no hierarchy is found or when the GUID query does not return
            // `S_OK`.
            return GetHierarchy(project).GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid);
        }

        public static string GetProjectKind(this Project project)
        {
            // `Kind` of an unloaded project is the unloaded marker, so the real type GUID has to
            // come from the hierarchy.
            if (!project.IsLoaded())
            {
                var typeGuid = GetHierarchy(project).GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_TypeGuid);
                // The "B" format gives braces and lowercase hex, for example
                // "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}". That is why every comparison against
                // the uppercase constants ignores case. An unavailable GUID gives an empty string,
                // which matches no constant.
                return typeGuid.HasValue ? typeGuid.Value.ToString("B") : string.Empty;
            }

            return project?.Kind;
        }

        // may return null
        public static IVsHierarchy GetHierarchy(this Project project)
        {
            // get the hierarchy from the solution
            ErrorHandler.ThrowOnFailure((Package.GetGlobalService(typeof(SVsSolution)) as IVsSolution2).GetProjectOfUniqueName(project.UniqueName, out var value));
            // A failing result from the solution lookup has already thrown through
            // `ThrowOnFailure`, so this line returns whatever hierarchy was found under
            // `UniqueName`.
            return value;
        }

        // may return null
        public static IVsBuildPropertyStorage GetBuildPropertyStorage(this Project project)
        {
            // The `as` cast gives null when the hierarchy is null or does not implement the
            // storage interface.
            return project.GetHierarchy() as IVsBuildPropertyStorage;
        }

        public static T GetPropertyValueOrDefault<T>(this IPropertyBag propertyBag, string propertyName, T defaultValue = default(T)) where T : struct
        {
            var value = propertyBag.GetPropertyValue(propertyName);
            // The default applies whenever the parse helper yields null; the property's absence is
            // one such case.
            return value.ParseValueOrNull<T>() ?? defaultValue;
        }

        public static string GetPropertyValue(this IPropertyBag propertyBag, string propertyName)
        {
            object value = null;

            // Read failures are swallowed, so a missing property leaves `value` null.
            try
            {
                propertyBag.Read(propertyName, out value, null, 0, null);
            }
            catch
            {
            }

            // The bag is expected to hold text; when nothing was read the cast gives null.
            return (string)value;
        }

        public static T GetGlobalVariableOrDefault<T>(this Globals globals, string varName, T defaultValue = default(T)) where T : struct
        {
            var value = globals.GetGlobalVariable(varName);
            return value.ParseValueOrNull<T>() ?? defaultValue;
        }

        public static string GetGlobalVariable(this Globals globals, string varName, string defaultValue = null)
        {
            // A null `Globals` (for example, no solution) and a missing variable both yield
            // `defaultValue`.
            if (globals == null)
            {
                return defaultValue;
            }

            var variableNames = (object[])globals.VariableNames;

            if (!globals.get_VariableExists(varName))
            {
                return defaultValue;
            }

            // The name is matched exactly and case-sensitively against the listed names before the
            // value is read and normalized through `TextOrNull`.
            foreach (var variableName in variableNames)
            {
                if (variableName.ToString() == varName)
                {
                    var variableValue = (string)globals[varName];
                    return variableValue.TextOrNull();
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Avoids needless writes. An existing value is overwritten only when it differs ignoring
        /// case: current "True" with new "true" writes nothing. A missing variable is created only
        /// when the value differs from the default ignoring case: value "false" with default
        /// "False" creates nothing.
        /// </summary>
        public static void SetGlobalVariable(this Globals globals, string variableName, string value, string defaultValue)
        {
            if (globals == null)
            {
                return;
            }

            // This overload returns null for a missing variable, which chooses the create branch
            // below.
            var currentValue = globals.GetGlobalVariable(variableName);

            if (currentValue != null)
            {
                // the variable already exists, only update if the value is different
                if (string.Compare(currentValue, value, true) != 0)
                {
                    globals.SetGlobalVariable(variableName, value);
                }
            }
            else
            {
                // the variable does not exist, only create it if the value is different than the default
                if (string.Compare(value, defaultValue, true) != 0)
                {
                    globals.SetGlobalVariable(variableName, value);
                }
            }
        }

        public static void SetGlobalVariable(this Globals globals, string varName, string value)
        {
            globals[varName] = value;
            // Marking the variable as persisted is what makes it outlive the current session;
            // setting the value alone does not.
            globals.set_VariablePersists(varName, true);
        }

        public static void RemoveGlobalVariable(this Globals globals, string varName)
        {
            // Returns early for an unknown name, since the persist flag is only touched for
            // existing variables.
            if (!globals.get_VariableExists(varName))
            {
                return;
            }

            // Only the persist flag is cleared; the entry is not deleted from `Globals`.
            globals.set_VariablePersists(varName, false);
        }

        public static Project GetProject(this IVsHierarchy hierarchy)
        {
            // The root item's extensibility object is normally the `Project` itself.
            var value = hierarchy.GetProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ExtObject);

            if (value == null)
            {
                // Fallback: match by project ID GUID across `Solution.Projects`. This needs
                // `IdeContext.DTE` to be non-null. `SingleOrDefault` throws if two projects share
                // the ID and gives null if none matches.
                var id = hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid);
                value = IdeContext.DTE.Solution.Projects.Cast<Project>().Where(q => q.GetProjectID() == id).SingleOrDefault();
            }

            return (Project)value;
        }

        public static object GetProperty(this IVsHierarchy hierarchy, uint itemId, int propId)
        {
            // A null hierarchy gives null instead of throwing, which lets chained calls on
            // `GetHierarchy` results pass null through.
            if (hierarchy == null)
            {
                return null;
            }

            object value;

            // Any result other than `S_OK` is treated as "no value", including other success
            // codes.
            if (hierarchy.GetProperty(itemId, propId, out value) != VSConstants.S_OK)
            {
                return null;
            }

            return value;
        }

        public static Guid? GetGuidProperty(this IVsHierarchy hierarchy, uint itemId, int propId)
        {
            if (hierarchy == null)
            {
                return null;
            }

            Guid value;

            // Has the same null and `S_OK` rules as `GetProperty`, but returns a nullable GUID.
            if (hierarchy.GetGuidProperty(itemId, propId, out value) != VSConstants.S_OK)
            {
                return null;
            }

            return value;
        }

        public static T GetPropertyValueOrDefault<T>(this IVsBuildPropertyStorage storage, string propertyName, string configuration = null, string platform = null, T defaultValue = default(T)) where T : struct
        {
            // Blank or unparsable text falls back to `defaultValue` whenever the parse helper
            // yields null.
            var value = storage.GetPropertyValueOrNull(propertyName, configuration, platform);
            return value.ParseValueOrNull<T>() ?? defaultValue;
        }

        public static string GetPropertyValueOrNull(this IVsBuildPropertyStorage storage, string propertyName, string configuration = null, string platform = null)
        {
            // The configuration pair is resolved first, so a lone platform or a lone configuration
            // is completed from the active solution configuration.
            var resolvedConfiguration = ResolveConfiguration(configuration, platform);
            storage.GetPropertyValue(propertyName, resolvedConfiguration, (uint)_PersistStorageType.PST_PROJECT_FILE, out var value);
            return value.TextOrNull();
        }

        public static void SetOrRemoveProperty(this IVsBuildPropertyStorage storage, string propertyName, object value, string configuration = null, string platform = null)
        {
            // The value is written as `ToString` text: `true` becomes "True". Null, empty or
            // whitespace text takes the removal branch instead.
            var textValue = value?.ToString();

            if (!string.IsNullOrWhiteSpace(textValue))
            {
                var resolvedConfiguration = ResolveConfiguration(configuration, platform);
                var type = (uint)_PersistStorageType.PST_PROJECT_FILE;

                try
                {
                    ErrorHandler.ThrowOnFailure(storage.SetPropertyValue(propertyName, resolvedConfiguration, type, textValue));
                }
                catch (Exception x)
                {
                    // Pauses an attached debugger at the failed write, then rethrows the original
                    // exception unchanged.
                    Debugger.Break();
                    throw;
                }

                // The value is read back from the same configuration scope to confirm the write
                // took effect. The check is an ordinal comparison with the written text, and a
                // mismatch only shows a warning dialog.
                storage.GetPropertyValue(propertyName, resolvedConfiguration, type, out var savedValue);

                if (!savedValue.Equals(value.ToString()))
                {
                    MessageBox.Show(
@"When writing the Automatic Version setting we were unable to confirm this change was saved. The next time you open this window it may appear that the settings have reverted to the project level settings. 

This usually happens when the PropertyGroup with no conditions (e.g. <PropertyGroup>), is BELOW the other PropertyGroups with conditions (e.g. <PropertyGroup Condition='xx xx'> ).

To fix this issue you should edit your project file manually (csproj or vbproj) and move the PropertyGroup without conditions above all the others.",
"Update Rules Error"
, MessageBoxButtons.OK, MessageBoxIcon.Warning
);
                }
            }
            else
            {
                // The existence check and the removal both target the resolved configuration.
                if (storage.GetPropertyValueOrNull(propertyName, configuration, platform) != null)
                {
                    // The existence check above resolves the pair internally, so resolving it here
                    // targets the same scope for the removal.
                    var resolvedConfiguration = ResolveConfiguration(configuration, platform);
                    var type = (uint)_PersistStorageType.PST_PROJECT_FILE;
                    ErrorHandler.ThrowOnFailure(storage.RemoveProperty(propertyName, resolvedConfiguration, type));
                }
            }
        }

        /// <summary>
        /// Examples, with an active solution configuration of "Release|Any CPU": ("Debug","x64")
        /// gives "Debug|x64"; (null,"x64") gives "Release|x64"; ("Debug",null) gives "Debug|Any
        /// CPU"; two blanks give an empty string. The active configuration is read even when both
        /// parts are given, so `IdeContext.DTE` must be available.
        /// </summary>
        public static string ResolveConfiguration(this string configuration, string platform)
        {
            var result = string.Empty;
            var current = (SolutionConfiguration2)IdeContext.DTE.Solution.SolutionBuild.ActiveConfiguration;

            if (string.IsNullOrWhiteSpace(configuration) && !string.IsNullOrWhiteSpace(platform))
            {
                configuration = current.Name;
            }

            if (!string.IsNullOrWhiteSpace(configuration) && string.IsNullOrWhiteSpace(platform))
            {
                platform = current.PlatformName;
            }

            if (!string.IsNullOrWhiteSpace(configuration) && !string.IsNullOrWhiteSpace(platform))
            {
                // Only a complete pair produces a value; every other combination has already been
                // filled in or leaves the empty result.
                result = configuration + "|" + platform;
            }

            return result;
        }
    }
}
