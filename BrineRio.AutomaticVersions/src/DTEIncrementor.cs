/*
 * Raises assembly and package version numbers for a Visual Studio project through the DTE
 * automation model, and reports each change, warning or error to the Logger trace source.
 * IncrementVersion builds a queue of settings, ordered from the most specific (this project and
 * its active configuration) out to global defaults. It then feeds each entry either to
 * IncrementVersionFramework, which rewrites attribute text in an AssemblyInfo file, or to
 * IncrementVersionStandard, which sets MSBuild properties on the project file. Each attribute is
 * checked with IsAssemblyAttributeUpdated and marked with MarkAssemblyAttributeUpdated after a
 * successful write, so an attribute already handled by an earlier queue entry is skipped by later
 * ones. File edits go through the DTE editor buffer rather than plain file writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using BrineRio.AutomaticVersions.Diagnostics;
using VSLangProj;

#pragma warning disable CS4014
namespace BrineRio.AutomaticVersions
{
    internal class DTEIncrementor : Incrementor
    {
        /// <summary>
        /// Automation root used to find project items, open their documents and look up the
        /// projects that own a file; set once by the constructor and never null afterwards.
        /// </summary>
        DTE2 ApplicationObject;
        /// <summary>
        /// Maps a SemVer MajorMinor source to the project property it reads. None (set manually)
        /// maps to an empty name and is never looked up.
        /// </summary>
        Dictionary<MajorMinorType, string> MajorMinorToPropertyName = new Dictionary<MajorMinorType, string>()
        {
            { MajorMinorType.AssemblyFileVersion, "FileVersion" },
            { MajorMinorType.AssemblyVersion , "AssemblyVersion" },
            { MajorMinorType.None, "" }
        };

        /// <summary>
        /// Rejects a null DTE at once, because every file write and project-name lookup below goes
        /// through this object.
        /// </summary>
        public DTEIncrementor(DTE2 app)
        {
            if (app == null)
                throw new ArgumentNullException(nameof(app));

            ApplicationObject = app;
        }

        /// <summary>
        /// Entry point for one project. isNewVersion and buildCommandType are passed unchanged to
        /// every increment call. The project file (.NET Standard style) or the AssemblyInfo path is
        /// resolved once, before the loop, and the same path serves every queue entry.
        /// </summary>
        public void IncrementVersion(Project project, bool isNewVersion = false, BuildCommandType? buildCommandType = null)
        {
            // Every entry in the queue has already had Load called, so its settings can be read
            // directly.
            var queue = this.GetProcessingQueue(project);
            var activeConfigurationName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            var activePlatformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;
            string assemblyInfoPath;

            // Project is .net standard
            var isDotNetStandard = project.IsDotNetStandard();
            // SDK-style projects keep their version numbers as properties in the project file
            // itself, so that file is the target and no AssemblyInfo lookup is made.
            if (isDotNetStandard)
            {
                // WebUtility.UrlDecode turns escapes such as "%20" into their characters, so
                // File.Exists sees a real path.
                assemblyInfoPath = WebUtility.UrlDecode(project.FileName);
            }   
            else
            {
                // The first queue entry with a non-blank custom AssemblyInfo path overrides the
                // default location.
                assemblyInfoPath = WebUtility.UrlDecode(ResolveAssemblyInfoFilePath(project.FullName, queue));
            }                

            // A missing target file ends the call before any settings are dequeued, so nothing is
            // incremented.
            if (!File.Exists(assemblyInfoPath))
            {
                Logger.Log(TraceEventType.Warning, "Unable to locate Assembly Info file at '{0}'.", assemblyInfoPath);
                return;
            }

            // Entries are handled in queue order. Once an attribute is marked as updated, later
            // (broader) entries leave it alone, so the most specific settings that succeed win.
            while (queue.Count > 0)
            {
                var settings = queue.Dequeue();

                if (isDotNetStandard)
                {
                    // continue skips the framework path, so each entry is applied exactly once,
                    // through only one of the two branches.
                    IncrementVersionStandard(project, settings, isNewVersion, buildCommandType);
                    continue;
                }
                IncrementVersionFramework(project, assemblyInfoPath, settings, isNewVersion, buildCommandType);
            }
        }

        /// <summary>
        /// Applies one settings entry to an AssemblyInfo file. The entry counts only when both
        /// Configuration and Platform are null, meaning all configurations, or when both are set
        /// and match the active ones ignoring case. For example, "Release"/"AnyCPU" applies while
        /// "release"/"anycpu" is active. An entry with only one of the two set never applies. The
        /// attributes are handled in a fixed order: AssemblyVersion, AssemblyFileVersion,
        /// AssemblyInformationalVersion, then ApplicationVersion.
        /// </summary>
        public void IncrementVersionFramework(Project project, string assemblyInfoPath, IncrementSettings settings, bool isNewVersion = false, BuildCommandType? buildCommandType = null)
        {
            var activeConfigurationName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            var activePlatformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;

            if (!File.Exists(assemblyInfoPath))
            {
                WriteWarning(null, 0, 0, string.Format("Unable to locate assembly info file '{0}'.", assemblyInfoPath));
            }

            if (!File.Exists(assemblyInfoPath))
                return;


            {
                // AssemblyInfo file exists and configuration matches (if specified).
                if ((settings.Configuration == null && settings.Platform == null) ||
                    (settings.Configuration != null && settings.Platform != null &&
                    settings.Configuration.Equals(activeConfigurationName, StringComparison.OrdinalIgnoreCase) && settings.Platform.Equals(activePlatformName, StringComparison.OrdinalIgnoreCase))
                    )
                {
                    // Increment 'AssemblyVersion'.
                    if (settings.UpdateAssemblyVersion && !IsAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyVersionAttribute)))
                    {
                        // The last flag tells WriteVersion whether this attribute is the primary
                        // version. If it is, the new number is also stored in the project's
                        // AssemblyVersion variable property.
                        if (MatchAndIncrement<AssemblyVersionAttribute>(
                            assemblyInfoPath, AssemblyVersion, settings.AssemblyVersionSettings, settings.ShouldCreateLogs, settings.PrimaryVersionType == PrimaryVersionType.AssemblyVersion, isNewVersion, buildCommandType))
                        {
                            // The attribute is marked only on a true result. A false result, which
                            // follows an exception or the appending of a missing attribute, leaves
                            // it open for the next queue entry.
                            MarkAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyVersionAttribute));
                        }
                    }

                    // Increment 'AssemblyFileVersion'.
                    if (settings.UpdateAssemblyFileVersion && !IsAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyFileVersionAttribute)))
                    {
                        if (MatchAndIncrement<AssemblyFileVersionAttribute>(
                            assemblyInfoPath, AssemblyFileVersion, settings.AssemblyFileVersionSettings, settings.ShouldCreateLogs,
                            settings.PrimaryVersionType == PrimaryVersionType.AssemblyFileVersion, isNewVersion, buildCommandType))
                        {
                            MarkAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyFileVersionAttribute));
                        }
                    }

                    // Increment 'AssemblyInformationalVersion'.
                    if (settings.UpdateAssemblyInfoVersion && !IsAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyInformationalVersionAttribute)))
                    {
                        var writeChanges = false;

                        // The informational version is either a semantic version
                        // (major.minor.patch with optional suffix), raised by the SemVer overload,
                        // or a dotted four-part number, raised like the other two attributes.
                        if (settings.AssemblyInfoTypeIsSemVer())
                        {
                            // The SemVer overload also takes the project, because it may write its
                            // patch rule back to the project properties.
                            writeChanges = MatchAndIncrement<AssemblyInformationalVersionAttribute>(
                            project, assemblyInfoPath, AssemblyInfoVersion, settings.AssemblyInfoVersionSemVerSettings, settings.ShouldCreateLogs,
                            settings.PrimaryVersionType == PrimaryVersionType.AssemblyInformationalVersion, isNewVersion);
                        }
                        else
                        {
                            // The dotted-number path is the only one of the two that receives
                            // buildCommandType.
                            writeChanges = MatchAndIncrement<AssemblyInformationalVersionAttribute>(
                            assemblyInfoPath, AssemblyInfoVersion, settings.AssemblyInfoVersionSettings, settings.ShouldCreateLogs,
                            settings.PrimaryVersionType == PrimaryVersionType.AssemblyInformationalVersion, isNewVersion, buildCommandType);
                        }

                        if (writeChanges)
                        {
                            MarkAssemblyAttributeUpdated(assemblyInfoPath, typeof(AssemblyInformationalVersionAttribute));
                        }
                    }

                    // Set WindowsApplicationVersion
                    if (settings.InheritWinAppVersionFrom != WindowsApplicationVersionType.None &&
                        !IsAssemblyAttributeUpdated(assemblyInfoPath, typeof(WindowsApplicationVersionType)))
                    {
                        // typeof(WindowsApplicationVersionType) serves only as the marker key for
                        // the ApplicationVersion project property, which has no attribute type of
                        // its own.
                        if (UpdateWindowsAppVersion(project, assemblyInfoPath, settings.InheritWinAppVersionFrom))
                        {
                            MarkAssemblyAttributeUpdated(assemblyInfoPath, typeof(WindowsApplicationVersionType));
                        }
                    }
                }
            }
        }

        private bool UpdateWindowsAppVersion(Project project, string filePath, WindowsApplicationVersionType InheritFrom)
        {
            var propertyName = "ApplicationVersion";
            string defaultVersion;
            var propStorage = project.GetBuildPropertyStorage();
            // The old value is read before the write so the result can report whether anything
            // actually changed.
            var oldVersion = propStorage.GetPropertyValueOrNull(propertyName);

            switch (InheritFrom)
            {
                case WindowsApplicationVersionType.AssemblyVersion:
                    defaultVersion = FindVersionOrDefault(filePath, AssemblyVersion, "0.0.0.1"); // assembly version has a default not equal to 1.0.0.0
                    break;
                case WindowsApplicationVersionType.AssemblyFileVersion:
                    defaultVersion = FindVersionOrDefault(filePath, AssemblyFileVersion, "0.0.0.1"); // let's make it uniform
                    break;
                // Reached for any source other than the two attribute types.
                default:
                    defaultVersion = "1.0.0.0";
                    break;
            }
            // The property is read back after the write, rather than trusting the value passed in,
            // so the comparison reflects what the storage actually holds.
            propStorage.SetOrRemoveProperty(propertyName, defaultVersion);

            var newVersion = propStorage.GetPropertyValueOrNull(propertyName);

            return !string.IsNullOrEmpty(newVersion) && newVersion != oldVersion;
        }

        /// <summary>
        /// Applies one settings entry to an SDK-style project through its properties, using the
        /// same configuration and platform rule as IncrementVersionFramework. The project file path
        /// serves as the key for the updated-attribute markers.
        /// </summary>
        public void IncrementVersionStandard(Project project, IncrementSettings settings, bool isNewVersion = false, BuildCommandType? buildCommandType = null)
        {
            var activeConfigurationName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            var activePlatformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;

            // Unlike IncrementVersion, this reports through the task output (WriteWarning) rather
            // than only through Logger.
            if (!File.Exists(project.FileName))
            {
                this.WriteWarning(null, 0, 0, string.Format("Unable to locate assembly info file '{0}'.", project.FileName));

                 return;
            }


            {
                // AssemblyInfo file exists and configuration matches (if specified).
                if ((settings.Configuration == null && settings.Platform == null) ||
                    (settings.Configuration != null && settings.Platform != null &&
                    settings.Configuration.Equals(activeConfigurationName, StringComparison.OrdinalIgnoreCase) && settings.Platform.Equals(activePlatformName, StringComparison.OrdinalIgnoreCase))
                    )
                {
                    // Increment 'AssemblyVersion'.
                    if (settings.UpdateAssemblyVersion && !IsAssemblyAttributeUpdated(project.FileName, typeof(AssemblyVersionAttribute)))
                    {
                        // nameof(AssemblyVersionAttribute) with "Attribute" removed gives
                        // "AssemblyVersion", which is the MSBuild property name. The file version
                        // is held in "FileVersion", so it is spelled out below instead.
                        if (MatchAndIncrementStandard(project, settings.AssemblyVersionSettings, nameof(AssemblyVersionAttribute).Replace("Attribute", ""),
                            settings.ShouldCreateLogs, isNewVersion, buildCommandType))
                        {
                            MarkAssemblyAttributeUpdated(project.FileName, typeof(AssemblyVersionAttribute));
                        }
                    }

                    // Increment 'AssemblyFileVersion'.
                    if (settings.UpdateAssemblyFileVersion && !IsAssemblyAttributeUpdated(project.FileName, typeof(AssemblyFileVersionAttribute)))
                    {
                        if (MatchAndIncrementStandard(project, settings.AssemblyFileVersionSettings,
                            "FileVersion", settings.ShouldCreateLogs, isNewVersion, buildCommandType))
                        {
                            MarkAssemblyAttributeUpdated(project.FileName, typeof(AssemblyFileVersionAttribute));
                        }
                    }

                    // Increment 'Package Version'.
                    if (settings.UpdatePackageVersion && !IsAssemblyAttributeUpdated(project.FileName, typeof(AssemblyInformationalVersionAttribute)))
                    {
                        // The package version is marked under the informational-version attribute
                        // type, so a later queue entry won't change it again.
                        if (MatchAndIncrementPackage(project, settings.PackageVersionSettings, settings.ShouldCreateLogs))
                        {
                            MarkAssemblyAttributeUpdated(project.FileName, typeof(AssemblyInformationalVersionAttribute));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the SemVer project property "Version", taking major and minor from the property
        /// mapped by MajorMinor. For example, AssemblyFileVersion reads FileVersion; None keeps the
        /// current major and minor. The project is saved only
        /// when the value changes, but the method returns true even when nothing changed.
        /// </summary>
        private bool MatchAndIncrementPackage(Project project, SemVerIncrementSettings incrementSettings, bool shouldCreateLogs)
        {
            // Any failure while reading or writing the properties, including a missing "Version"
            // property or a parse error, is reported and turned into false.
            try
            {
                Property property = project.Properties.Item("Version");
                var stringSemVer = new SemVer(property.Value.ToString());
                // With None, a null major/minor source is passed, so the current major and minor
                // are kept. Otherwise the mapped property name is looked up; for example,
                // AssemblyVersion reads the "AssemblyVersion" property.
                var majorMinorValue = incrementSettings.MajorMinor == MajorMinorType.None ? null : project.Properties.Item(this.MajorMinorToPropertyName[incrementSettings.MajorMinor]).Value.ToString();
                var newSemVer = stringSemVer.IncrementVersion(incrementSettings, majorMinorValue);
                // The patch rule is reset before the save below, so the reset happens even when
                // the version itself did not change.
                ResetPatchVersionIfIncrementOnce(project, incrementSettings, Resources.PackageVersionSettings);
                if (!stringSemVer.Equals(newSemVer))
                {
                    // The value is written in SemVer 1 form.
                    property.Value = newSemVer.ToSemVer1String();
                    project.Save();
                }
                return true;
            }
            catch(Exception ex)
            {
                WriteLog(project.FileName, "Error updating 'Version': \n" + ex.Message);
                WriteError(project.FileName, "Error updating 'Version': \n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the "Version" named group of the first match of pattern in the file. A missing
        /// file, a read error or no match all give versionDefault, so callers never see an
        /// exception.
        /// </summary>
        private string FindVersionOrDefault(string filePath, Regex pattern, string versionDefault = "1.0.0.0")
        {
            try
            {
                string fileContents = File.ReadAllText(filePath);
                Match match = pattern.Match(fileContents);
                if (match.Success)
                {
                    return match.Groups["Version"].Value;
                }
                return versionDefault;
            }
            catch (Exception)
            {
                return versionDefault;
            }
        }

        /// <summary>
        /// Raises the dotted version held in the "Version" group of the first pattern match, then
        /// writes it back through WriteVersion. Returns true only after a replacement. When nothing
        /// matches, a new attribute is appended, but the result is false. Any exception is reported
        /// as an error for attribute T and also gives false.
        /// </summary>
        private bool MatchAndIncrement<T>(
            string filePath,
            Regex pattern,
            VersionSettings settings,
            bool shouldWriteLog,
            bool isPrimaryVersion = false,
            bool isNewVersion = false,
            BuildCommandType? buildCommandType = null) where T : Attribute
        {
            try
            {
                string fileContents = File.ReadAllText(filePath);
                Match match = pattern.Match(fileContents);
                if (match.Success)
                {
                    // StringVersion wraps the captured text; Build and Revision may be absent,
                    // which LogIncrement warns about.
                    var currentVersion = new StringVersion(match.Groups["Version"].Value);
                    var newVersion = IncrementStringVersion(currentVersion, settings, isNewVersion, buildCommandType);

                    // Logging happens before the write, so the messages describe the intended
                    // change even if the write then throws.
                    LogIncrement<T>(filePath, settings, shouldWriteLog, fileContents, match, currentVersion, newVersion);

                    var textToReplace = match.Value.Replace(currentVersion.ToString(), newVersion.ToString());
                    WriteVersion(filePath, match.Value, textToReplace, isPrimaryVersion);
                    return true;
                }
                // If the attribute is missing, append it with a default version raised by the settings.
                var defaultVersion = IncrementStringVersion(new StringVersion("0.0.0.0"), settings, isNewVersion, buildCommandType);
                WriteNewDTEVersion(filePath, AssemblyAttributeText<T>(filePath, defaultVersion.ToString()));
            }
            catch (Exception ex) { WriteError(filePath, "Error updating '" + typeof(T).Name + "': \n" + ex.Message); }

            // Reached after appending a missing attribute or after an exception.
            return false;
        }

        /// <summary>
        /// Reports on one dotted-version increment, only when settings.HasValue. The line and
        /// column come from the offset of the "Version" group in the file. It warns when Build or
        /// Revision is requested but missing. When logging is on and the value changed, it writes
        /// an info line (with the project's short name) and a log line.
        /// </summary>
        private void LogIncrement<T>(string filePath, VersionSettings settings, bool shouldWriteLog, string fileContents, Match match, StringVersion currentVersion, StringVersion newVersion)
            where T : Attribute
        {
            if (settings.HasValue)
            {
                int lineNumber, column;
                GetLocation(fileContents, match.Groups["Version"].Index, out lineNumber, out column);

                // Example: "1.2" has no Build, so a Build rule other than None produces a warning
                // rather than an error, and the increment still goes ahead for the parts that
                // exist.
                if (currentVersion.Build == null)
                {
                    if (settings.Build != IncrementType.None)
                    {
                        WriteWarning(filePath, lineNumber, column, "Cannot increment Build number because it does not exist.");
                    }
                }

                if (currentVersion.Revision == null)
                {
                    if (settings.Revision != IncrementType.None)
                    {
                        WriteWarning(filePath, lineNumber, column, "Cannot increment Revision number because it does not exist.");
                    }
                }

                if (shouldWriteLog && !currentVersion.Equals(newVersion))
                {
                    WriteInfo(filePath, lineNumber, column, string.Format("Incremented {0} {1} {2} -> {3}.", GetProjectShortName(filePath), typeof(T).Name, currentVersion, newVersion));
                    WriteLog(filePath, lineNumber, column, string.Format("{0}: {1} {2} -> {3}.", filePath, typeof(T).Name, currentVersion, newVersion));
                }
            }
        }

        /// <summary>
        /// SemVer version of MatchAndIncrement. Major and minor can come from another attribute in
        /// the same file, found by GetParentVersion according to settings.MajorMinor. A missing
        /// attribute starts from an empty SemVer and is appended. Unlike the dotted overload, this
        /// returns true in both the replace and the append case.
        /// </summary>
        protected bool MatchAndIncrement<T>(
            Project project,
            string filePath,
            Regex pattern,
            SemVerIncrementSettings settings,
            bool shouldWriteLog,
            bool isPrimaryVersion = false,
            bool isNewVersion = false) where T : Attribute
        {
            try
            {
                string fileContents = File.ReadAllText(filePath);
                // The parent version is read from the same file contents as the match, before
                // anything is written.
                string informationVersion = GetParentVersion(settings.MajorMinor, fileContents);

                Match match = pattern.Match(fileContents);
                SemVer currentVersion;

                if (match.Success)
                {
                    currentVersion = new SemVer(match.Groups["Version"].Value);
                }
                else
                {
                    // With no existing attribute, the increment starts from the default SemVer.
                    currentVersion = new SemVer();
                }

                var newVersion = currentVersion.IncrementVersion(settings, informationVersion);

                if (match.Success)
                {
                    // Only the captured version text inside the match is replaced, so the
                    // surrounding attribute syntax stays as it was written.
                    string replacementText = match.Value.Replace(match.Groups["Version"].Value, newVersion.ToSemVer1String());
                    WriteVersion(filePath, match.Value, replacementText, isPrimaryVersion);
                }
                else
                {
                    // The new attribute is built in the file's own language form and appended
                    // through WriteNewVersion.
                    WriteNewVersion(filePath, AssemblyAttributeText<T>(filePath, newVersion.ToSemVer1String()));
                }

                // A one-time patch increment is turned into NoneWithAutoReset and stored back to the
                // project, so the increment happens only on this build.
                ResetPatchVersionIfIncrementOnce(project, settings, Resources.AssemblyInfoVersionSemVerSettings);

                // Log entries carry a line and column only when there was a match to locate; an
                // appended attribute is logged without a location.
                if (shouldWriteLog && !currentVersion.Equals(newVersion))
                {
                    if (match.Success)
                    {
                        int lineNumber, column;
                        GetLocation(fileContents, match.Groups["Version"].Index, out lineNumber, out column);
                        WriteInfo(filePath, lineNumber, column, string.Format("Incremented {0} {1} -> {2}.", typeof(T).Name, currentVersion, newVersion));
                        WriteLog(filePath, lineNumber, column, string.Format("{0}: {1} {2} -> {3}.", filePath, typeof(T).Name, currentVersion, newVersion));
                    }
                    else
                    {
                        WriteInfo(filePath, "Incremented " + typeof(T).Name + " " + currentVersion.ToSemVer1String() + " -> " + newVersion.ToSemVer1String() + ".");
                        WriteLog(filePath, filePath + ": " + typeof(T).Name + " " + currentVersion.ToSemVer1String() + " -> " + newVersion.ToSemVer1String() + ".");
                    }
                }

                // True whether the version was replaced or appended.
                return true;
            }
            catch (Exception ex) { WriteError(filePath, "Error updating '" + typeof(T).Name + "': \n" + ex.Message); }

            return false;
        }

        /// <summary>
        /// Turns IncrementOnce into NoneWithAutoReset both in memory and in the project property named by
        /// versionRulesToUpdate, scoped to the active configuration.
        /// </summary>
        private void ResetPatchVersionIfIncrementOnce(Project project, SemVerIncrementSettings incrementSettings, string versionRulesToUpdate)
        {
            // if the patch needs to be reset
            if (incrementSettings.Patch == PatchType.IncrementOnce)
            {
                // need to update the settings in the project as well.
                incrementSettings.Patch = PatchType.NoneWithAutoReset;
                // The settings object was changed to NoneWithAutoReset just above, so
                // incrementSettings.ToString() stores the reset rule under the active
                // configuration. Reversing the two steps would write IncrementOnce back.
                var propStorage = project.GetBuildPropertyStorage();
                propStorage.SetOrRemoveProperty(
                    versionRulesToUpdate,
                    value: incrementSettings.ToString(),
                    configuration : project.ConfigurationManager.ActiveConfiguration.ConfigurationName);
            }
        }

        /// <summary>
        /// Raises a dotted version held in an MSBuild project property such as "AssemblyVersion" or
        /// "FileVersion". The project is saved only when settings.HasValue and the value changed.
        /// Returns true in every case that doesn't throw, including no change; an exception is
        /// reported and gives false.
        /// </summary>
        private bool MatchAndIncrementStandard(
        Project project,
          VersionSettings settings,
          string propertyName,
          bool shouldWriteLog,
          bool isNewVersion = false,
          BuildCommandType? buildCommandType = null)
        {
            try
            {
                Property property = project.Properties.Item(propertyName);
                // Reading the property's Value throws if the property doesn't exist; the catch
                // below reports it under propertyName.
                var currentVersion = new StringVersion(property.Value.ToString());
                
                var newVersion = IncrementStringVersion(currentVersion, settings, isNewVersion, buildCommandType);

                // Without HasValue the computed version is discarded and nothing is written or
                // logged.
                if (settings.HasValue)
                {
                    if (!currentVersion.Equals(newVersion))
                    {
                        property.Value = newVersion.ToString();
                        project.Save();

                        if (shouldWriteLog)
                        {
                            WriteInfo(project.FileName, string.Format("Incremented {0} {1} {2} -> {3}.", project.Name, propertyName, currentVersion, newVersion));
                            WriteLog(project.FileName, string.Format("{0}: {1} {2} -> {3}.", project.FileName, propertyName, currentVersion, newVersion));
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { WriteError(project.FileName, "Error updating '" + propertyName + "': \n" + ex.Message); }

            return false;
        }

        /// <summary>
        /// Output categories that WriteOutput maps onto trace event levels.
        /// </summary>
        enum MessageType
        {
            Log,
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// Each of these overrides only picks a MessageType and passes the call on to one of the
        /// two WriteOutput overloads.
        /// </summary>
        protected override void WriteError(string filePath, int lineNumber, int column, string message)
        {
            WriteOutput(MessageType.Error, filePath, lineNumber, column, message);
        }

        protected override void WriteWarning(string filePath, int lineNumber, int column, string message)
        {
            WriteOutput(MessageType.Warning, filePath, lineNumber, column, message);
        }

        protected override void WriteInfo(string filePath, int lineNumber, int column, string message)
        {
            WriteOutput(MessageType.Info, filePath, lineNumber, column, message);
        }

        protected override void WriteLog(string filePath, int lineNumber, int column, string message)
        {
            WriteOutput(MessageType.Log, filePath, lineNumber, column, message);
        }

        protected override void WriteInfo(string filePath, string message)
        {
            WriteOutput(MessageType.Info, filePath, message);
        }

        protected override void WriteLog(string filePath, string message)
        {
            WriteOutput(MessageType.Log, filePath, message);
        }

        protected override void WriteError(string filePath, string message)
        {
            WriteOutput(MessageType.Error, filePath, message);
        }

        /// <summary>
        /// Wraps a message in a TraceTask, tagged with the owning project's unique name (which may
        /// be null), the file, and a line and column, then sends it to Logger at the level matching
        /// type.
        /// </summary>
        private void WriteOutput(MessageType type, string filePath, int lineNumber, int column, string message)
        {
            var projectName = GetProjectName(filePath);
            var trace = new TraceTask
            {
                ProjectUniqueName = projectName,
                Document = filePath,
                Line = lineNumber,
                Column = column,
                Text = message
            };

            switch (type)
            {
                case MessageType.Error:
                    Logger.Log(TraceEventType.Error, trace);
                    break;
                case MessageType.Warning:
                    Logger.Log(TraceEventType.Warning, trace);
                    break;
                case MessageType.Info:
                    Logger.Log(TraceEventType.Information, trace);
                    break;
                // Log goes through Logger.Log(object), which uses WriteData at Verbose. That path
                // does not pass through the ShouldLogVerbose gate.
                default:
                    Logger.Log(trace);
                    break;
            }
            
        }

        /// <summary>
        /// Same as the overload above, but with no location; the line and column stay at their
        /// defaults.
        /// </summary>
        private void WriteOutput(MessageType type, string filePath, string message)
        {
            var projectName = GetProjectName(filePath);
            var trace = new TraceTask
            {
                ProjectUniqueName = projectName,
                Document = filePath,
                Text = message
            };

            switch (type)
            {
                case MessageType.Error:
                    Logger.Log(TraceEventType.Error, trace);
                    break;
                case MessageType.Warning:
                    Logger.Log(TraceEventType.Warning, trace);
                    break;
                case MessageType.Info:
                    Logger.Log(TraceEventType.Information, trace);
                    break;
                default:
                    Logger.Log(trace);
                    break;
            }            
        }

        // Override the default WriteVersion because DTE doesn't handle Projects well.
        protected override void WriteVersion(string filePath, string textToReplace, string replacementText, bool isPrimaryVersion)
        {
            if (textToReplace == null)
            {
                WriteNewVersion(filePath, replacementText);
            }

            // Holds a window only if this method opened it, so a document the user already had
            // open is left open.
            Window OpenedWindow = null;
            var projectItem = ApplicationObject.Solution.FindProjectItem(filePath);
            // The document must be open to get its TextDocument; a closed item is opened in its
            // primary view.
            if (!projectItem.get_IsOpen(EnvDTE.Constants.vsViewKindAny))
            {
                OpenedWindow = projectItem.Open(EnvDTE.Constants.vsViewKindPrimary);
            }
            var textDocument = projectItem.Document.Object("TextDocument") as TextDocument;
            // ReplaceText edits the editor buffer, so an open editor and the file on disk don't
            // diverge. With vsFindOptionsNone the text is matched literally.
            textDocument.ReplaceText(textToReplace, replacementText, (int)vsFindOptions.vsFindOptionsNone);
            // Saving before closing the window is what makes closing with vsSaveChangesNo keep the
            // change.
            projectItem.Document.Save();
            if (OpenedWindow != null)
            {
                OpenedWindow.Close(vsSaveChanges.vsSaveChangesNo);
            }

            // Only the primary version is copied into the project's AssemblyVersion variable
            // property.
            if (isPrimaryVersion)
            {
                var propStorage = projectItem.ContainingProject.GetBuildPropertyStorage();
                if (propStorage != null)
                {
                    // replacementText is : [assembly: AssemblyVersion("2.0.1.0")]
                    var newVersion = Regex.Match(replacementText, "[\\d\\.]+").Value;

                    // Sets nuspec version to have default value of AssemblyVersion.
                    propStorage.SetOrRemoveProperty(Resources.AssemblyVersionVariable, newVersion);
                }
            }
        }

        /// <summary>
        /// Builds the settings in priority order, then calls Load on every entry before returning.
        /// The order is: project with active configuration, project for all configurations, each
        /// ancestor project in the same pair, solution with active configuration, solution for all
        /// configurations, then global settings.
        /// </summary>
        private Queue<IncrementSettings> GetProcessingQueue(Project project)
        {
            var activeConfigurationName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            var activePlatformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;

            Queue<IncrementSettings> queue = new Queue<IncrementSettings>();

            // Add Project Configuration and Platform Settings
            queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.ProjectIncrementSettings(project, activeConfigurationName, activePlatformName));

            // Add Project All Configurations and Platforms Settings
            queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.ProjectIncrementSettings(project));

            // Climb the hierarchy for parent project (if any) and add to queue.
            for (var parent = GetParentProject(project); parent != null; parent = GetParentProject(parent)) 
            {
                // Ancestors are added nearest first, so an enclosing project's settings come
                // before those of anything further up.
                queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.ProjectIncrementSettings(parent, activeConfigurationName, activePlatformName));
                queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.ProjectIncrementSettings(parent));
            }

            // Add Solution Configuration and Platform Settings
            queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.SolutionIncrementSettings(activeConfigurationName, activePlatformName));
            // Add Solution All Configurations and Platforms Settings
            queue.Enqueue(new BrineRio.AutomaticVersions.DataModels.SolutionIncrementSettings());
            // Add Global Settings
            queue.Enqueue(BrineRio.AutomaticVersions.DataModels.GlobalIncrementSettings.Current);

            // Load all settings
            queue.ForEach(q => q.Load());

            return queue;

        }

        /// <summary>
        /// Picks the AssemblyInfo path: the first queue entry, in priority order, with a non-blank
        /// AssemblyInfoFilePath, or otherwise the default for the project. The chosen path is then
        /// resolved against the project file by the overload with the string parameter.
        /// </summary>
        private string ResolveAssemblyInfoFilePath(string projectFileName, Queue<IncrementSettings> queue)
        {
            // Use default AssemblyInfoFilePath
            string AssemblyInfoFilePath = GetDefaultAssemblyInfoPath(projectFileName);

            // Override path with custom path if specified
            foreach (var settings in queue)
            {
                // break keeps the most specific custom path; broader settings are not consulted
                // once one is found.
                if (!string.IsNullOrWhiteSpace(settings.AssemblyInfoFilePath))
                {
                    AssemblyInfoFilePath = settings.AssemblyInfoFilePath;
                    break;
                }
            }

            // Resolution against the project file happens here, for both the default and a custom
            // path.
            return ResolveAssemblyInfoFilePath(projectFileName, AssemblyInfoFilePath);
        }

        /// <summary>
        /// Finds the nearest enclosing project that IsSupportedProject accepts. Unsupported
        /// containers are climbed through recursively. Returns null at the top, or when a project's
        /// parent item is contained by the project itself.
        /// </summary>
        private Project GetParentProject(Project project)
        {
            var projectItem = project.ParentProjectItem;
            // Comparing FullName stops the climb when the containing project is the project
            // itself, which would otherwise loop forever.
            if (projectItem != null && (projectItem.ContainingProject != null && projectItem.ContainingProject.FullName != project.FullName))
            {
                // Ignore ProjectKinds like "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}"
                if (!projectItem.ContainingProject.IsSupportedProject())
                {
                    return GetParentProject(projectItem.ContainingProject);
                }

                return projectItem.ContainingProject;
            }

            return null;
        }             

        /// <summary>
        /// Unique name of the project that owns itemPath. It is null when no item is found or the
        /// lookup throws, and WriteOutput accepts a null name.
        /// </summary>
        private string GetProjectName(string itemPath)
        {
            try
            {
                var project = this.ApplicationObject.Solution.FindProjectItem(itemPath)?.ContainingProject;
                return project?.UniqueName;
            }
            catch { }

            return null;
        }

        private string GetProjectShortName(string itemPath)
        {
            try
            {
                // If FindProjectItem returns null, the resulting exception is caught and null is
                // returned.
                var project = this.ApplicationObject.Solution.FindProjectItem(itemPath).ContainingProject;
                return project?.Name;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Attribute T with the given version, in the file's own form: VB for .vb files, C# otherwise.
        /// </summary>
        private static string AssemblyAttributeText<T>(string filePath, string version) where T : Attribute
        {
            string format = string.Equals(Path.GetExtension(filePath), ".vb", StringComparison.OrdinalIgnoreCase) ? "<Assembly: {0}(\"{1}\")>" : "[assembly: {0}(\"{1}\")]";
            return string.Format(format, typeof(T).Name.Replace("Attribute", ""), version);
        }

        /// <summary>
        /// Appends an assembly attribute on a new line, unless the same attribute already starts a
        /// line. That keeps repeated calls from adding duplicates.
        /// </summary>
        protected void WriteNewDTEVersion(string filePath, string textToAdd)
        {
            // Reads and writes the file directly, not through the DTE buffer used by WriteVersion.
            string content = File.ReadAllText(filePath);

            // insert at bottom of file - Line Break + attribute.
            if (content.Contains(Environment.NewLine + textToAdd.Substring(0, textToAdd.IndexOf('(') + 1)))
                return;

            // The attribute goes at the end of the file, after a line break.
            File.WriteAllText(filePath, content + Environment.NewLine + textToAdd);
        }
    }
}
#pragma warning restore CS4014
