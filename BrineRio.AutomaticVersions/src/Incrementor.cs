/*
 * Finds, computes and writes assembly version attributes in project source files. Three regexes,
 * built once in the static constructor, locate the AssemblyVersion, AssemblyFileVersion and
 * AssemblyInformationalVersion attributes and capture the quoted version, which GetParentVersion
 * returns. IncrementStringVersion runs the four version parts through IncrementValue from major to
 * revision, carrying a reset flag and a changed flag from part to part so a raised part can zero
 * the parts after it. The FilesUpdated map records which attribute types were already written per
 * file, and the path helpers resolve where a project's AssemblyInfo file lives. Derived classes
 * supply message and log output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrineRio.AutomaticVersions
{
    internal abstract class Incrementor
    {
        /// <summary>
        /// Matches an attribute in C# square brackets or VB angle brackets, with an optional
        /// Assembly or assembly prefix and an optional Attribute suffix, and captures the quoted
        /// text as Version. The lookbehind rejects a match preceded on the same line by // or ', so
        /// commented-out attributes are skipped. {0} is the attribute name filled in by the static
        /// constructor.
        /// </summary>
        internal const string AssemblyAttributeFormat = @"(?<!(//|').*)(<|\[)(?:\s*(A|a)ssembly\s*:.*?)?{0}\s*(Attribute)?\(\s*""(?<Version>[^""]+)""\s*\)(\s*\]|>)";
        internal static readonly Regex AssemblyVersion;
        internal static readonly Regex AssemblyFileVersion;
        internal static readonly Regex AssemblyInfoVersion;

        /// <summary>
        /// Built once per process and shared by all instances.
        /// </summary>
        static Incrementor()
        {
            AssemblyVersion = new Regex(string.Format(AssemblyAttributeFormat, "AssemblyVersion"), RegexOptions.Compiled);
            AssemblyFileVersion = new Regex(string.Format(AssemblyAttributeFormat, "AssemblyFileVersion"), RegexOptions.Compiled);
            AssemblyInfoVersion = new Regex(string.Format(AssemblyAttributeFormat, "AssemblyInformationalVersion"), RegexOptions.Compiled);
        }

        /// <summary>
        /// The overloads with line and column take positions such as those GetLocation produces.
        /// </summary>
        protected abstract void WriteError(string filePath, int lineNumber, int column, string message);
        protected abstract void WriteWarning(string filePath, int lineNumber, int column, string message);
        protected abstract void WriteInfo(string filePath, int lineNumber, int column, string message);
        protected abstract void WriteLog(string filePath, int lineNumber, int column, string message);

        protected abstract void WriteInfo(string filePath, string message);
        protected abstract void WriteLog(string filePath, string message);
        
        protected abstract void WriteError(string filePath, string message);

        public string ResolveAssemblyInfoFilePath(string projectFileName, string assemblyInfoPath)
        {
            return ResolveAssemblyInfoPath(projectFileName, assemblyInfoPath);
        }

        /// <summary>
        /// Replaces every occurrence of textToReplace in the whole file, not only the first, and
        /// then rewrites the file.
        /// </summary>
        protected virtual void WriteVersion(string filePath, string textToReplace, string replacementText, bool isPrimaryVersion)
        {
            string fileContents = File.ReadAllText(filePath);
            fileContents = fileContents.Replace(textToReplace, replacementText);
            File.WriteAllText(filePath, fileContents);
        }

        /// <summary>
        /// Appends the text after a newline, leaving the existing contents unchanged.
        /// </summary>
        protected virtual void WriteNewVersion(string filePath, string textToAdd)
        {
            string originalFileContents = File.ReadAllText(filePath);
            File.WriteAllText(filePath, originalFileContents + "\n" + textToAdd);
        }

        /// <summary>
        /// Only the first match is used, and a file without that attribute yields 1.0.0.0. Any
        /// MajorMinorType other than the two named ones reads the informational version.
        /// </summary>
        public string GetParentVersion(MajorMinorType SettingsMajorMinorType, string fileContents)
        {
            Match match;
            switch (SettingsMajorMinorType)
            {
                case MajorMinorType.AssemblyVersion:
                match = AssemblyVersion.Match(fileContents);
                break;
                case MajorMinorType.AssemblyFileVersion:
                match = AssemblyFileVersion.Match(fileContents);
                break;
                default:
                match = AssemblyInfoVersion.Match(fileContents);
                break;
            }
            if (match.Success)
            {
                return match.Groups["Version"].Value;
            }
            else
            {
                return "1.0.0.0";
            }
        }

        public void GetLocation(string fileContents, int index, out int line, out int column)
        {
            int i = 0;
            string[] lines = fileContents.Split(new[]{ Environment.NewLine }, StringSplitOptions.None);
            for (int lineNo = 0; lineNo < lines.Length; lineNo++)
            {
                int length = lines[lineNo].Length;
                // An index from the line's first character up to its last one qualifies.
                if (i + length > index && i <= index)
                {
                    line = lineNo;
                    column = index - i;
                    return;
                }
                i += length + Environment.NewLine.Length;
            }
            line = column = 0;
        }

        /// <summary>
        /// Returns false for an unknown path or a null entry; the default dictionary comparer
        /// matches paths as exact, case-sensitive strings.
        /// </summary>
        public bool IsAssemblyAttributeUpdated(string assemblyInfoPath, Type attributeType)
        {
            if (FilesUpdated.ContainsKey(assemblyInfoPath))
            {
                return FilesUpdated[assemblyInfoPath]?.Contains(attributeType) == true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the array with the type appended; marking the same type twice stores it twice,
        /// which still reads as true.
        /// </summary>
        public void MarkAssemblyAttributeUpdated(string assemblyInfoPath, Type attributeType)
        {
            if (FilesUpdated.ContainsKey(assemblyInfoPath))
            {
                var types = FilesUpdated[assemblyInfoPath].ToList();
                types.Add(attributeType);
                FilesUpdated[assemblyInfoPath] = types.ToArray();
            }
            else
            {
                FilesUpdated.Add(assemblyInfoPath, new[] { attributeType });
            }
        }

        /// <summary>
        /// Captured once in UTC when the incrementor is created, so every stamp this instance
        /// computes uses the same instant across parts and files.
        /// </summary>
        private DateTime IncrementDateTime = DateTime.UtcNow;

        public StringVersion IncrementStringVersion(StringVersion current, VersionSettings settings, bool isNewVersion = false, BuildCommandType? buildCommandType = null)
        {
            if (current == null)
                throw new ArgumentNullException(nameof(current));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            var resetValue = false;
            var isDifferent = false;

			string major = IncrementValue(current.Major, settings.Major, VersionUnitType.Major, ref resetValue, ref isDifferent, isNewVersion, buildCommandType),
				   minor = IncrementValue(current.Minor, settings.Minor, VersionUnitType.Minor, ref resetValue, ref isDifferent, isNewVersion, buildCommandType),
				   build = IncrementValue(current.Build, settings.Build, VersionUnitType.Build, ref resetValue, ref isDifferent, isNewVersion, buildCommandType),
				   revision = IncrementValue(current.Revision, settings.Revision, VersionUnitType.Revision, ref resetValue, ref isDifferent, isNewVersion, buildCommandType);

            return new StringVersion(major, minor, build, revision);
        }

        /// <summary>
        /// Maps each file path to the attribute types already written to it.
        /// </summary>
        private Dictionary<string, Type[]> FilesUpdated = new Dictionary<string, Type[]>();

		/// <summary>
		/// Reports an on-demand request only for the part a targeted build command names. A command
		/// with no unit (GetVersionUnitType returns null) allows on-demand increments for every
		/// part.
		/// </summary>
		private bool IsOnDemandRequest(bool isNewVersion, VersionUnitType subNumber, BuildCommandType? buildCommandType)
		{
			if(!isNewVersion)
				return isNewVersion;
			//Don't allow other sub-elements to increment if a specific button is pressed for a particular version
			var commandUnit = buildCommandType?.GetVersionUnitType();
			// Example: under a minor command, the major part returns false here, so a major
			// IncrementOnDemandWithReset that SkipIncrementValue lets through still does not rise.
			if (commandUnit != null && commandUnit != subNumber)
				return false;

			return true;
		}

		private string IncrementValue(string value, IncrementType type, VersionUnitType subNumber, ref bool resetValue, ref bool isDifferent, bool isNewVersionRequest = false, BuildCommandType? buildCommandType = null)
		{
			// A missing part stays missing and leaves both flags untouched.
			if (value == null)
				return null;

			isNewVersionRequest = IsOnDemandRequest(isNewVersionRequest, subNumber, buildCommandType);
			// A targeted part command leaves the other parts unchanged. Reset types still
			// run so they can zero parts after the one that was raised.
			if (SkipIncrementValue(subNumber, buildCommandType) && !IsResetType(type))                      //If on demand and not right sub-type then skip
				return value;

			string newValue = value;

			switch (type)
			{
				// Always raises the part, or returns 0 when an earlier part requested a reset.
				case IncrementType.Increment:
					newValue = Increment(value, type, resetValue);
					break;
				case IncrementType.IncrementOnDemand:
					if (isNewVersionRequest)
						newValue = Increment(value, type, resetValue);
					break;
				// Only this type sets resetValue, so only an on-demand raise here zeroes the later
				// parts that honour the flag.
				case IncrementType.IncrementOnDemandWithReset:
					if (isNewVersionRequest)
					{
						newValue = Increment(value, type, resetValue);
						resetValue = true;
					}
					break;
				// The date and time stamps ignore the current value and resetValue, and overwrite
				// the part on every call unless a targeted command skipped it.
				case IncrementType.DayOfYearStamp:
					newValue = IncrementDateTime.DayOfYear.ToString();
					break;
				case IncrementType.DayStamp:
					newValue = IncrementDateTime.Day.ToString();
					break;
				case IncrementType.MonthStamp:
					newValue = IncrementDateTime.Month.ToString();
					break;
				case IncrementType.YearStamp:
					newValue = IncrementDateTime.Year.ToString();
					break;
				case IncrementType.DateStamp:
					// A two-digit year followed by the day of year padded to three digits, so day
					// 45 gives the year digits followed by 045.
					newValue = IncrementDateTime.ToString("yy") + IncrementDateTime.DayOfYear.ToString("000");
					break;
				case IncrementType.MMddStamp:
					newValue = IncrementDateTime.ToString("MMdd");
					break;
				case IncrementType.TimeStamp:
					newValue = IncrementDateTime.ToString("HHmm");
					break;
				case IncrementType.Quarter:
					// Example: month 5 gives 1 + 4 / 3 = 2 with integer division.
					newValue = (1 + (IncrementDateTime.Month - 1) / 3).ToString();
					break;
				case IncrementType.DeltaDayStamp:
					// Whole days since the start of 2000, truncated.
					newValue = ((int)(IncrementDateTime - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays).ToString();
					break;
				// Example: 01:00:00 UTC is 3600 seconds after midnight, giving 1800; the value
				// stays below 43200.
				case IncrementType.HalfOfSecondsSinceMidnight:
					DateTime midnight = new DateTime(IncrementDateTime.Year, IncrementDateTime.Month, IncrementDateTime.Day, 0, 0, 0, DateTimeKind.Utc);
					TimeSpan delta = (IncrementDateTime - midnight);
					newValue = ((int)(delta.TotalSeconds / 2)).ToString();
					break;
				case IncrementType.ShortYearStamp:
					newValue = IncrementDateTime.ToString("yy");
					break;
				case IncrementType.YearMonth:
					newValue = IncrementDateTime.ToString("yyMM");
					break;
				// Returns 0 once any earlier part changed; otherwise it increments, which also
				// yields 0 if resetValue is set.
				case IncrementType.IncrementWithResetOnIncrease:
					newValue = isDifferent ? "0" : Increment(value, type, resetValue);
					break;
                // Example: with major raised from 1 to 2, a build part of 7 with this type becomes
                // 0.
                case IncrementType.NoneWithAutoReset:
                    newValue = isDifferent || resetValue ? "0" : value;
                    break;
                // Plain None still obeys resetValue, so it is zeroed after an
                // IncrementOnDemandWithReset raise but not after other changes.
                case IncrementType.None:
				default:
					newValue = resetValue ? "0" : value;
					break;
			}
			// The comparison is by string, so a stamp that reproduces the current text does not
			// mark the version as changed.
			isDifferent = isDifferent || newValue != value;
			return newValue;
		}

		/// <summary>
		/// Mirrors GetVersionUnitType: a targeted command skips every other part, and a null or
		/// untargeted command skips nothing.
		/// </summary>
		private bool SkipIncrementValue(VersionUnitType subNumber, BuildCommandType? buildCommandType)
		{
			switch (buildCommandType)
			{
				case BuildCommandType.SolutionMajorVersion:
				case BuildCommandType.ProjectMajorVersion:
					return subNumber != VersionUnitType.Major;

				case BuildCommandType.SolutionMinorVersion:
				case BuildCommandType.ProjectMinorVersion:
					return subNumber != VersionUnitType.Minor;

				case BuildCommandType.SolutionBuildVersion:
				case BuildCommandType.ProjectBuildVersion:
					return subNumber != VersionUnitType.Build;

				case BuildCommandType.SolutionRevisionVersion:
				case BuildCommandType.ProjectRevisionVersion:
					return subNumber != VersionUnitType.Revision;

				default:
					return false;
			}
		}

		/// <summary>
		/// These types act on the reset or change flags, so IncrementValue still runs them for
		/// parts a targeted command would otherwise skip.
		/// </summary>
		private bool IsResetType(IncrementType type)
		{
			return (type == IncrementType.IncrementOnDemandWithReset || type == IncrementType.IncrementWithResetOnIncrease || type == IncrementType.NoneWithAutoReset);
		}

		/// <summary>
		/// Throws ArgumentException naming the option when the part is not numeric; that check
		/// comes before the reset, so even a reset needs a numeric value.
		/// </summary>
		private string Increment(string value, IncrementType type, bool resetValue)
		{
			if (!value.IsNumber())
				throw new ArgumentException($"The {type.GetDisplayName()} option can only be used with numerical values.");

			return (resetValue ? "0" : (int.Parse(value) + 1).ToString());
		}

        /// <summary>
        /// Only C# and VB projects have a default; any other extension returns null.
        /// </summary>
        public static string GetDefaultAssemblyInfoPath(string projectFileName)
        {
            switch (Path.GetExtension(projectFileName))
            {
                case ".csproj":
                    return Defaults.CSharpAssemblyInfoPath;
                case ".vbproj":
                    return Defaults.VBAssemblyInfoPath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// An empty or whitespace path falls back to the default, and the extension is then forced
        /// to match the project language. A relative result is resolved from the project's
        /// directory: for src/App/App.vbproj and Info.txt, the result is the full path of
        /// src/App/Info.vb. For other project types with no path, the empty string resolves to the
        /// project's directory itself.
        /// </summary>
        public static string ResolveAssemblyInfoPath(string projectFileName, string assemblyInfoPath)
        {
            string path = string.IsNullOrWhiteSpace(assemblyInfoPath) ? GetDefaultAssemblyInfoPath(projectFileName) : assemblyInfoPath;
            switch (Path.GetExtension(projectFileName))
            {
                case ".csproj":
                    path = Path.ChangeExtension(path, ".cs");
                    break;
                case ".vbproj":
                    path = Path.ChangeExtension(path, ".vb");
                    break;
                default:
                    path = path ?? String.Empty;
                    break;
            }

            if (Path.IsPathRooted(path))
                return path;
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(projectFileName), path));
        }

        /// <summary>
        /// These paths are relative to the project directory; ResolveAssemblyInfoPath still
        /// rewrites their extension.
        /// </summary>
        internal static class Defaults
        {
            internal const string CSharpAssemblyInfoPath = @"Properties\AssemblyInfo.cs";
            internal const string VBAssemblyInfoPath = @"My Project\AssemblyInfo.vb";
        }
    }
}
