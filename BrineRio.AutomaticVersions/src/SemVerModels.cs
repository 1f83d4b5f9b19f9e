/*
 * Models the settings and values used to work out new version numbers. The enums name the choices
 * for each version part. SemVerIncrementSettings and VersionSettings hold those choices, raise
 * PropertyChanged when a value changes, and parse back the dotted text their ToString writes.
 * SemVer reads a major.minor.patch string with an optional pre-release label and counter. Its
 * IncrementVersion builds the next SemVer from a SemVerIncrementSettings and a parent version
 * string. StringVersion keeps two to four version parts as text and compares them numerically
 * where both sides are digits, and Utilities adds string, trace and relative-path helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
    
namespace BrineRio.AutomaticVersions
{
    public enum VersionType
    {
        [DisplayName("Settings.Version")]
            SettingsVersion,
        [DisplayName("Semantic Version v1.0.0")]
            SemVer1,
        [DisplayName("Semantic Version v2.0.0")]
            SemVer2,
            Random
    }

    public enum VersionUnitType { Major, Minor, Build, Revision }

    /// <summary>
    /// The explicit values fix the integer of each member, so those integers stay the same even if
    /// the members are reordered.
    /// </summary>
    public enum IncrementSettingsSourceType
    {
        [DisplayName("Not Set")]
            None = 0,
        [DisplayName("Inherit from User's Global Default")]
            InheritGlobal = 1,
        [DisplayName("Inherit from Solution")]
            InheritSolution = 2,
        [DisplayName("Inherit from Parent")]
            InheritParent = 3,
        [DisplayName("Custom System.Version")]
            CustomSystemVersion = 4,
        [DisplayName("Custom Semantic Version (BETA)")]
            CustomSemanticVersion1 = 5,
    }

    /// <summary>
    /// None is the first member and so the zero value; VersionSettings fields start at None, and
    /// HasValue tests against it.
    /// </summary>
    public enum IncrementType
    {
        None,
        [DisplayName("None w/AutoReset")]
        NoneWithAutoReset,
        [DisplayName("Increment (Always)")]
        Increment,
        [DisplayName("Increment w/AutoReset")]
        IncrementWithResetOnIncrease,
        [DisplayName("On Demand (Build New Version)")]
        IncrementOnDemand,
        [DisplayName("On Demand w/Reset (OBSOLETE)")]
        IncrementOnDemandWithReset,
        [DisplayName("Day Of Year (ddd)")]
        DayOfYearStamp,
        [DisplayName("Day (dd)")]
        DayStamp,
        [DisplayName("Month (MM)")]
        MonthStamp,
        [DisplayName("Quarter")]
        Quarter,
        [DisplayName("Year (yyyy)")]
        YearStamp,
        [DisplayName("Short Year (yy)")]
        ShortYearStamp,
        [DisplayName("Date (yyddd)")]
        DateStamp,
        [DisplayName("Date (MMdd)")]
        MMddStamp,
        [DisplayName("Year Month (yyMM)")]
        YearMonth,
        [DisplayName("UTC Time (HHmm)")]
        TimeStamp,
        [DisplayName("Delta Days (Since 1/1/2000)")]
        DeltaDayStamp,
        [DisplayName("UTC Seconds Since Midnight/2")]
        HalfOfSecondsSinceMidnight,
    }

    public enum WindowsApplicationVersionType
    {
        [DisplayName("None (Set Manually)")]
            None,
        [DisplayName("Use Assembly Version (BETA)")]
           AssemblyVersion,
        [DisplayName("Use Assembly File Version (BETA)")]
           AssemblyFileVersion,
    }

    public enum MajorMinorType
    {
        [DisplayName("Use Assembly Version")]
            AssemblyVersion,
        [DisplayName("Use Assembly File Version")]
            AssemblyFileVersion,
        [DisplayName("None (Set Manually)")]
            None,
    }

    /// <summary>
    /// Increment is the zero member, so a new SemVerIncrementSettings holds Increment in _Patch
    /// until its constructor assigns a value; the setters compare against that starting value.
    /// </summary>
    public enum PatchType
    {
        [DisplayName("Increment (Always)")]
            Increment,
        [DisplayName("Increment Once")]
            IncrementOnce,
        [DisplayName("Increment w/ AutoReset")]
            IncrementWithAutoReset,
        [DisplayName("None w/ AutoReset")]
            NoneWithAutoReset,
        [DisplayName("None")]
            None,
    }

    /// <summary>
    /// Alpha is the zero member and None is the last, so a fresh _PreRelease holds Alpha, not None,
    /// until a setter stores something else.
    /// </summary>
    public enum PreReleaseType
    {
        [DisplayName("-alpha increment")]
            Alpha,
        [DisplayName("-beta increment")]
            Beta,
        [DisplayName("-preview increment")]
            Preview,
        [DisplayName("-rc increment")]
            ReleaseCandidate,
        [DisplayName("N/A (Release)")]
            None,  
    }

    /// <summary>
    /// Holds how a semantic version is derived: where major and minor come from, how the patch
    /// moves and which pre-release label applies. Changes made through the Patch and PreRelease
    /// setters keep a pre-release label only alongside Patch None, NoneWithAutoReset or
    /// IncrementOnce.
    /// </summary>
    public class SemVerIncrementSettings : INotifyPropertyChanged
    {
        protected MajorMinorType _MajorMinor;
        protected PatchType _Patch;
        protected PreReleaseType _PreRelease;

        public SemVerIncrementSettings()
        {
            // AssemblyVersion already equals the field's zero value, so this assignment changes
            // nothing and raises no event.
            MajorMinor = MajorMinorType.AssemblyVersion;
            // Moving _Patch from Increment to IncrementWithAutoReset makes the Patch setter set
            // PreRelease to None, turning the field from Alpha to None, so the next line finds
            // nothing to change.
            Patch = PatchType.IncrementWithAutoReset;
            PreRelease = PreReleaseType.None;
        }

        /// <summary>
        /// The copy goes through the setters, so their rules run against fields that start at
        /// AssemblyVersion, Increment and Alpha; a copied value equal to its starting field raises
        /// no event.
        /// </summary>
        public SemVerIncrementSettings(SemVerIncrementSettings other)
        {
            MajorMinor = other.MajorMinor;
            Patch = other.Patch;
            PreRelease = other.PreRelease;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // Writes enum member names, for example "AssemblyVersion.IncrementWithAutoReset.None"
            // for the defaults, which is the shape Parse matches.
            return string.Format("{0}.{1}.{2}", this.MajorMinor, this.Patch, this.PreRelease);
        }

        public virtual MajorMinorType MajorMinor
        {
            get { return _MajorMinor; }
            set
            {
                // The equality check keeps a repeated value from raising PropertyChanged.
                if (_MajorMinor != value)
                {
                    _MajorMinor = value;
                    OnPropertyChanged("MajorMinor");
                }
            }
        }

        public virtual PatchType Patch
        {
            get { return _Patch; }
            set
            {
                if (_Patch != value)
                {
                    // _Patch is stored before PreRelease is cleared, so the nested PreRelease
                    // setter sees the new patch rule and leaves Patch alone instead of treating it
                    // as IncrementOnce.
                    _Patch = value;
                    // Only Increment and IncrementWithAutoReset pass this test. Example: with
                    // Patch None and PreRelease Beta, setting Patch to Increment ends with
                    // PreRelease None.
                    if (value != PatchType.None && value != PatchType.NoneWithAutoReset && value != PatchType.IncrementOnce)
                        PreRelease = PreReleaseType.None;

                    // When the pre-release was cleared above, its PreRelease event has already
                    // been raised before this Patch event.
                    OnPropertyChanged("Patch");
                }
            }
        }

        public virtual PreReleaseType PreRelease
        {
            get { return _PreRelease; }
            set
            {
                // Worked case: with Patch IncrementWithAutoReset and PreRelease None, setting
                // Alpha turns Patch into IncrementOnce and raises Patch before PreRelease; setting
                // None afterwards returns Patch to IncrementWithAutoReset.
                if (_PreRelease != value)
                {
                    // If we turn on a pre-release, switch the patch to increment once
                    if (_PreRelease == PreReleaseType.None && value != PreReleaseType.None)
                        if (Patch == PatchType.Increment || Patch == PatchType.IncrementWithAutoReset)
                            Patch = PatchType.IncrementOnce;

                    // Clearing a pre-release undoes what turning it on did: IncrementOnce goes back
                    // to IncrementWithAutoReset. Other patch rules are kept.
                    if (value == PreReleaseType.None && Patch == PatchType.IncrementOnce)
                        Patch = PatchType.IncrementWithAutoReset;

                    // Stored only after the patch adjustments. When clearing from IncrementOnce,
                    // the nested Patch setter has already stored None here and raised PreRelease,
                    // and this line stores None again and raises PreRelease once more.
                    _PreRelease = value;
                    OnPropertyChanged("PreRelease");
                }
            }
        }

        // Create the OnPropertyChanged method to raise the event 
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers, PropertyChanged is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// \w excludes '.', so a match has exactly three non-empty parts.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"^(?<MajorMinor>\w+)\.(?<Patch>\w+)\.(?<PreRelease>\w+)$", RegexOptions.Compiled);

        /// <summary>
        /// Blank input, or input that is not three dot-separated words, returns the constructor
        /// defaults. Parts go through the setters in order, so
        /// they can change each other: "AssemblyVersion.Increment.Beta" ends with Patch
        /// IncrementOnce because turning Beta on converts Increment. Parts that ParseValueOrNull
        /// returns null for fall back to None, NoneWithAutoReset and None.
        /// </summary>
        public static SemVerIncrementSettings Parse(string str)
        {
            // Starts from AssemblyVersion, IncrementWithAutoReset and None, which are returned
            // unchanged when the input does not match.
            var result = new SemVerIncrementSettings();

            // Input such as "1.2" or "a.b.c.d" fails the pattern, and so does an empty string.
            if (string.IsNullOrWhiteSpace(str) || !VersionRegex.IsMatch(str))
                return result;

            // Because the pattern matched, Split returns exactly three elements.
            var arr = str.Split('.');

            // Worked case: "None.None.Alpha" sets Patch None, which keeps the pre-release, then
            // turns Alpha on without touching Patch, since None is not an increasing rule.
            result.MajorMinor = arr[0].ParseValueOrNull<MajorMinorType>() ?? MajorMinorType.None;
            result.Patch = arr[1].ParseValueOrNull<PatchType>() ?? PatchType.NoneWithAutoReset;
            result.PreRelease = arr[2].ParseValueOrNull<PreReleaseType>() ?? PreReleaseType.None;

            return result;
        }
    }

    public enum SettingsLevel { GlobalSettings, SolutionSettings, ProjectSettings }

    public enum BuildCommandType
    {
        ProjectVersion = 0,
        ProjectMajorVersion = 1,
        ProjectMinorVersion = 2,
        SolutionVersion = 3,
        SolutionMajorVersion = 4,
        SolutionMinorVersion = 5,
        ProjectBuildVersion = 6,
        ProjectRevisionVersion = 7,
        SolutionBuildVersion = 8,
        SolutionRevisionVersion = 9
    }

    public enum PrimaryVersionType
    {
        None,
        AssemblyVersion,
        AssemblyFileVersion,
        AssemblyInformationalVersion
    }

    /// <summary>
    /// Holds one IncrementType for each of four version parts; unlike SemVerIncrementSettings, the
    /// setters do not adjust one another.
    /// </summary>
    public class VersionSettings : INotifyPropertyChanged
    {
        protected IncrementType _Major;
        protected IncrementType _Minor;
        protected IncrementType _Build;
        protected IncrementType _Revision;

        /// <summary>
        /// All four fields start at None, so HasValue is false for a new instance.
        /// </summary>
        public VersionSettings(){}

        public VersionSettings(VersionSettings other)
        {
            this.Major = other.Major;
            this.Minor = other.Minor;
            this.Build = other.Build;
            this.Revision = other.Revision;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // The G format writes member names, such as "None.None.Increment.DayStamp", which
            // Parse reads back.
            return string.Format("{0:G}.{1:G}.{2:G}.{3:G}", this.Major, this.Minor, this.Build, this.Revision);
        }

        [Description("Gets or sets the major increment type.")]
        public IncrementType Major
        {
            get { return _Major; }
            set
            {
                if (_Major != value)
                {
                    _Major = value;
                    OnPropertyChanged("Major");
                }
            }
        }

        [Description("Gets or sets the minor increment type.")]
        public IncrementType Minor
        {
            get { return _Minor; }
            set
            {
                if (_Minor != value)
                {
                    _Minor = value;
                    OnPropertyChanged("Minor");
                }
            }
        }

        [Description("Gets or sets the build increment type.")]
        public IncrementType Build
        {
            get { return _Build; }
            set
            {
                if (_Build != value)
                {
                    _Build = value;
                    OnPropertyChanged("Build");
                }
            }
        }

        [Description("Gets or sets the revision increment type.")]
        public IncrementType Revision
        {
            get { return _Revision; }
            set
            {
                if (_Revision != value)
                {
                    _Revision = value;
                    OnPropertyChanged("Revision");
                }
            }
        }

        /// <summary>
        /// NoneWithAutoReset counts as a value; only all four parts at None gives false.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return this.Major != IncrementType.None ||
                    this.Minor != IncrementType.None ||
                    this.Build != IncrementType.None ||
                    this.Revision != IncrementType.None;
            }
        }

        // Create the OnPropertyChanged method to raise the event 
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Build and Revision are optional, so two to four parts match; with three parts the third
        /// fills Build and Revision stays empty.
        /// </summary>
        private static readonly Regex VersionMatch = new Regex(@"^(?<Major>\w+)\.(?<Minor>\w+)(?:\.(?<Build>\w+))?(?:\.(?<Revision>\w+))?$", RegexOptions.Compiled);

        public static VersionSettings Parse(string str)
        {
            // Unlike SemVerIncrementSettings.Parse, blank or mismatched input yields null here, so
            // callers must test the result.
            VersionSettings result = null;

            // If any match, overlap missing bits by default values
            if (!string.IsNullOrWhiteSpace(str) && VersionMatch.IsMatch(str))
            {
                var m = VersionMatch.Match(str);
                result = new VersionSettings();

                result.Major = m.Groups["Major"].Value.ParseValueOrNull<IncrementType>() ?? IncrementType.NoneWithAutoReset;
                result.Minor = m.Groups["Minor"].Value.ParseValueOrNull<IncrementType>() ?? IncrementType.NoneWithAutoReset;
                // An unmatched optional group has an empty Value, which still goes through
                // ParseValueOrNull; a null result becomes NoneWithAutoReset.
                result.Build = m.Groups["Build"].Value.ParseValueOrNull<IncrementType>() ?? IncrementType.NoneWithAutoReset;
                result.Revision = m.Groups["Revision"].Value.ParseValueOrNull<IncrementType>() ?? IncrementType.NoneWithAutoReset;
            }

            return result;
        }
    }
    /// <summary>
    /// Defines a semantic version
    /// </summary>
    /// <example>
    /// MAJOR.MINOR.PATCH or M.m.p
    /// </example>
    internal class SemVer
    {
        public bool isValid;
        /// <summary>
        /// With Major at 1 and the rest at zero or None, new SemVer() describes 1.0.0 with no
        /// pre-release.
        /// </summary>
        public int Major { get; set; } = 1;
        public int Minor { get; set; }
        public int Patch { get; set; }
        public PreReleaseType PreReleaseMain { get; set; } = PreReleaseType.None;
        public int PreReleaseVersion { get; set; }
        /// <summary>
        /// Worked case: "2.3.4-beta.5" splits on '-' into "2.3.4" and "beta.5", and then on '.'
        /// into Major 2, Minor 3, Patch 4, label Beta and counter 5.
        /// </summary>
        public SemVer(string stringVersion)
        {
            try {
                // A null stringVersion fails at this Split, and the exception reaches the caller.
                var kMajMinPatRelease = stringVersion.Split('-');
                var kMajMinPatch = kMajMinPatRelease[0].Split('.');
                // Split always returns at least one piece, so index 0 exists; absent Minor or
                // Patch pieces keep 0.
                Major = (kMajMinPatch[0].ParseValueOrNull<int>()) ?? 1;
                if (kMajMinPatch.Length > 1)
                    Minor = (kMajMinPatch[1].ParseValueOrNull<int>()) ?? 0;
                if (kMajMinPatch.Length > 2)
                    Patch = (kMajMinPatch[2].ParseValueOrNull<int>()) ?? 0;

                if (kMajMinPatRelease.Length > 1)
                {
                    var kPreReleaseType = kMajMinPatRelease[1].Split('.');
                    
                    // Three dash pieces are the ToSemVer1String form, for example "1.2.4-beta-05":
                    // the label is the second piece and the counter comes from the third; any
                    // later pieces are ignored.
                    if(kMajMinPatRelease.Length > 2)
                    {
                        PreReleaseMain = StringToPreRelease.ContainsKey(kMajMinPatRelease[1]) ? StringToPreRelease[kMajMinPatRelease[1]] : PreReleaseType.None;
                        PreReleaseVersion = (kMajMinPatRelease[2].ParseValueOrNull<int>()) ?? 0;
                    }
                   else if (kPreReleaseType.Length > 1)
                    {
                        // The dot form written by ToSemVer2String, for example "1.2.4-beta.5",
                        // gives Beta and 5.
                        PreReleaseMain = StringToPreRelease.ContainsKey(kPreReleaseType[0]) ? StringToPreRelease[kPreReleaseType[0]] : PreReleaseType.None;
                        PreReleaseVersion = (kPreReleaseType[1].ParseValueOrNull<int>()) ?? 0;
                    }
                    else
                    {
                        // A bare label such as "1.2.4-rc" gives ReleaseCandidate with counter 0.
                        PreReleaseMain = StringToPreRelease.ContainsKey(kMajMinPatRelease[1]) ? StringToPreRelease[kMajMinPatRelease[1]] : PreReleaseType.None;
                        PreReleaseVersion = 0;
                    }

                } else
                {
                    PreReleaseMain = PreReleaseType.None;
                    PreReleaseVersion = 0;
                }

            } catch(Exception e)
            {
                throw e;
            }
        }

        public SemVer(){}

        public SemVer(SemVer other)
        {
            Major = other.Major;
            Minor = other.Minor;
            Patch = other.Patch;
            PreReleaseMain = other.PreReleaseMain;
            PreReleaseVersion = other.PreReleaseVersion;
        }

        /// <summary>
        /// Main increment call, gets new SemVer based on instructions SemVerIncrementSettings
        /// </summary>
        /// <param name="incrementSettings"></param>
        /// <param name="parentVersion"></param>
        /// <returns>SemVer</returns>
        public SemVer IncrementVersion(SemVerIncrementSettings incrementSettings, string parentVersion)
        {
            // Starts at 1.0.0 with counter 0. Major, minor, patch and label are all overwritten
            // below, so only the counter's 0 survives when the labels differ.
            var resultSemVer = new SemVer();

            Version parentVer;
            // Version.TryParse needs two to four numeric parts, so null, "" or "1.2.3-beta" fall
            // back to 1.0.0.0.
            Version parentSemVerVersion = Version.TryParse(parentVersion, out parentVer) ? parentVer : new Version(1, 0, 0, 0);

            resultSemVer.Major = (incrementSettings.MajorMinor == MajorMinorType.None) ? this.Major : parentSemVerVersion.Major;
            resultSemVer.Minor = (incrementSettings.MajorMinor == MajorMinorType.None) ? this.Minor : parentSemVerVersion.Minor;
            // Uses this version's patch before any reset. Worked case: with
            // IncrementWithAutoReset, this 1.2.3 and parent "1.3", the patch becomes 4 here, and
            // the reset below makes 1.3.0 because the minor rose.
            resultSemVer.Patch = SemVer.IncrementPatch(this.Patch, incrementSettings.Patch);
            // The label comes from the settings, not from this version.
            resultSemVer.PreReleaseMain = incrementSettings.PreRelease;

            // If using AutoReset, check for value increase before setting reset!
            if (incrementSettings.Patch == PatchType.IncrementWithAutoReset ||
                incrementSettings.Patch == PatchType.NoneWithAutoReset)
                if (resultSemVer.MajorMinorIsGreaterThan(this))
                    resultSemVer.ResetPatch();

            // PreRelease Unit: Increment version if prerelase is the same
            if (PreReleaseMain == resultSemVer.PreReleaseMain)
                resultSemVer.PreReleaseVersion = PreReleaseVersion + 1;

            // Reset Preview Version if value is greater than last time
            if (resultSemVer.SimpleIsGreaterThan(this))
                resultSemVer.PreReleaseVersion = 0;

            // Worked case: this 1.2.3-beta.4 with MajorMinor None, Patch IncrementOnce and
            // PreRelease Beta gives patch 4 and counter 5, then 1.2.4 exceeds 1.2.3, so the
            // counter resets and the result is 1.2.4-beta. With both labels None the counter still
            // moves, though neither string form prints it.
            return resultSemVer;
        }

        /// <summary>
        /// None maps to null, so PreReleaseMainStr is null for a release; both string methods
        /// return before using it in that case.
        /// </summary>
        private static Dictionary<PreReleaseType, string> PreReleaseToString =
            new Dictionary<PreReleaseType, string>
            {
                 { PreReleaseType.Alpha, "alpha" },
                 { PreReleaseType.Beta, "beta" },
                 { PreReleaseType.Preview, "preview" },
                 { PreReleaseType.ReleaseCandidate, "rc" },
                 { PreReleaseType.None, null },
            };

        /// <summary>
        /// Only lowercase labels are keys, and the default string comparer is case-sensitive, so
        /// "RC" or "dev" parse to None.
        /// </summary>
        private static Dictionary<string, PreReleaseType> StringToPreRelease =
            new Dictionary<string, PreReleaseType>
            {
                { "alpha", PreReleaseType.Alpha },
                { "beta", PreReleaseType.Beta },
                { "preview", PreReleaseType.Preview },
                { "rc", PreReleaseType.ReleaseCandidate },
            };

        /// <summary>
        /// A PreReleaseMain outside the five members throws KeyNotFoundException.
        /// </summary>
        public virtual string PreReleaseMainStr { get => PreReleaseToString[PreReleaseMain]; }


        public string ToSemVer1String()
        {
            var mmp = ToSimpleVersionString();

            if (PreReleaseMain == PreReleaseType.None)
                return mmp;

            if (PreReleaseVersion == 0)
                return mmp + "-" + PreReleaseMainStr;

            // {2:00} pads to at least two digits: 1.2.4, Beta, 5 gives "1.2.4-beta-05", while 123
            // stays "123".
            return string.Format("{0}-{1}-{2:00}", mmp, PreReleaseMainStr, PreReleaseVersion);
        }

        public string ToSemVer2String()
        {
            var mmp = ToSimpleVersionString();

            if (this.PreReleaseMain == PreReleaseType.None)
                return mmp;

            if (PreReleaseVersion == 0)
                return mmp + "-" + PreReleaseMainStr;

            // For example "1.2.4-beta.5"; the string constructor reads both this form and the
            // SemVer 1 form back.
            return string.Format("{0}-{1}.{2}", mmp, PreReleaseMainStr, PreReleaseVersion);
        }

        public string ToSimpleVersionString() 
        {
            return string.Format("{0}.{1}.{2}", Major, Minor, Patch);
        }

        public override string ToString()
        {
            return ToSemVer2String();
        }

        /// <summary>
        /// Resets minor and patch versions
        /// </summary>
        public void ResetBeforeMajor()
        {
            // Leaves Major and the pre-release label and counter untouched.
            this.Minor = 0;
            this.Patch = 0;
        }

        /// <summary>
        /// Sets Patch version of zero
        /// </summary>
        public void ResetPatch()
        {
            this.Patch = 0;
        }

        public bool SimpleIsGreaterThan(SemVer other)
        {
            // Pre-release label and counter are ignored, and equal versions give false. Example:
            // 1.3.0 against 1.2.9 is true.
            if (this.Major != other.Major) return this.Major > other.Major;
            if (this.Minor != other.Minor) return this.Minor > other.Minor;
            if (this.Patch > other.Patch) return true;

            return false;
        }

        public bool MajorMinorIsGreaterThan(SemVer other)
        {
            // Patch is ignored, so 1.2.9 against 1.2.0 gives false.
            if (this.Major != other.Major) return this.Major > other.Major;
            if (this.Minor > other.Minor) return true;

            return false;
        }

        /// <summary>
        /// This overload does not override object.Equals, so object equality and hashing of SemVer
        /// stay by reference.
        /// </summary>
        public bool Equals(SemVer other)
        {
            return Major == other.Major
                && Minor == other.Minor
                && Patch == other.Patch
                && this.PreReleaseMain == other.PreReleaseMain
                && this.PreReleaseVersion == other.PreReleaseVersion;
        }

        /// <summary>
        /// The increasing rules add one; in the default unchecked context int.MaxValue wraps to
        /// int.MinValue.
        /// </summary>
        public static int IncrementPatch(int currentVersion, PatchType updateRule)
        {
            switch (updateRule)
            {
                case PatchType.Increment:
                case PatchType.IncrementOnce:
                case PatchType.IncrementWithAutoReset:
                    return currentVersion + 1;
                case PatchType.NoneWithAutoReset:
                case PatchType.None:
                    return currentVersion;
                // Only a value outside the five members, such as an integer cast to PatchType,
                // reaches this branch.
                default:
                    throw new ArgumentException(
                        string.Format("The PatchType {0} exists but there are no upgrade rules for it", updateRule.GetDisplayName()));
            }
        }
    }
    /// <summary>
    /// Version made of string parts
    /// </summary>
    internal class StringVersion : ICloneable, IComparable<StringVersion>, IEquatable<StringVersion>
    {
        /// <summary>
        /// In IsEquivalent, a missing part (null), "0" and ushort.MaxValue as text, "65535", all
        /// count as the same value.
        /// </summary>
        private static readonly string[] _ZeroValues = { null, "0", ushort.MaxValue.ToString() };

        // Properties

        public string Major { get; private set; }

        public string Minor { get; private set; }

        public string Build { get; private set; }

        public string Revision { get; private set; }

        // Constructors

        public StringVersion()
        {
        }

        /// <summary>
        /// Pieces are not checked to be numeric or non-empty: "1..x" gives Minor "" and Build "x".
        /// "1" or "1.2.3.4.5" throw ArgumentException.
        /// </summary>
        public StringVersion(string value)
            : this()
        {
            if (value == null)
                throw new ArgumentNullException("value");

            var pieces = value.Split('.');

            if (pieces.Length < 2 || pieces.Length > 4)
                throw new ArgumentException("Invalid version format.");

            Major = pieces[0];
            Minor = pieces[1];

            if (pieces.Length > 2)
                Build = pieces[2];

            if (pieces.Length > 3)
                Revision = pieces[3];
        }

        /// <summary>
        /// System.Version reports -1 for an undefined Build or Revision, and that text is kept, so
        /// new Version(1, 2) becomes "1.2.-1.-1"; "-1" is not one of the zero values.
        /// </summary>
        public StringVersion(Version value)
            : this()
        {
            if (value == null)
                throw new ArgumentNullException("value");

            Major = value.Major.ToString();
            Minor = value.Minor.ToString();
            Build = value.Build.ToString();
            Revision = value.Revision.ToString();
        }

        public StringVersion(string major, string minor)
            : this(major, minor, null, null)
        {
        }

        public StringVersion(string major, string minor, string build)
            : this(major, minor, build, null)
        {
        }

        /// <summary>
        /// Null parts are allowed and stand for a missing part.
        /// </summary>
        public StringVersion(string major, string minor, string build, string revision)
            : this()
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        // Methods

        public object Clone()
        {
            return new StringVersion
            {
                Major = Major,
                Minor = Minor,
                Build = Build,
                Revision = Revision,
            };
        }

        /// <summary>
        /// Parts are compared in order, and the first nonzero result wins. Example: "1.10" against
        /// "1.9" compares the minors numerically, 10 against 9, giving 1.
        /// </summary>
        public int CompareTo(StringVersion other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            var result = CompareTo(Major, other.Major);

            if (result == 0)
                result = CompareTo(Minor, other.Minor);

            if (result == 0)
                result = CompareTo(Build, other.Build);

            if (result == 0)
                result = CompareTo(Revision, other.Revision);

            return result;
        }

        /// <summary>
        /// Each part is compared with ordinal, case-insensitive equality, so CompareTo can return 0
        /// where this returns false, as for "1.02" and "1.2".
        /// </summary>
        public bool Equals(StringVersion other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return IsEqual(Major, other.Major) &&
                IsEqual(Minor, other.Minor) &&
                IsEqual(Build, other.Build) &&
                IsEqual(Revision, other.Revision);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StringVersion);
        }

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so equal versions hash alike; null
        /// parts contribute 0.
        /// </summary>
        public override int GetHashCode()
        {
            var hashValues = new[]
            {
                Major == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Major),
                Minor == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Minor),
                Build == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Build),
                Revision == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Revision),
            };

            return BrineRio.Utilities.CombineHashCodes(hashValues);
        }

        public bool IsEquivalent(StringVersion other)
        {
            if (ReferenceEquals(this, other))
                return true;

            return IsCompatible(other) &&
                IsEquivalent(Build, other.Build) &&
                IsEquivalent(Revision, other.Revision);
        }

        /// <summary>
        /// Checks only Major and Minor, with the same zero rule, so "1.2.5" is compatible with
        /// "1.2.7".
        /// </summary>
        public bool IsCompatible(StringVersion other)
        {
            if (ReferenceEquals(this, other))
                return true;

            if (other == null)
                return false;

            return IsEquivalent(Major, other.Major) &&
                IsEquivalent(Minor, other.Minor);
        }

        public override string ToString()
        {
            var result = string.Concat(Major, '.', Minor);

            if (Build != null)
                result += '.' + Build;

            if (Revision != null)
                result += '.' + Revision;

            return result;
        }

        // Statics

        internal static int CompareTo(string value, string other)
        {
            // If either side is not all digits, the parts are compared as text, ignoring case,
            // with the current culture; null sorts before any string. Example: "10" against "9a"
            // puts "10" first.
            if (!IsNumber(value) || !IsNumber(other))
                return string.Compare(value, other, true);

            // Digit-only text too large for int, such as "99999999999", throws OverflowException
            // here.
            var x = int.Parse(value);
            var y = int.Parse(other);

            if (x == y)
                return 0;

            return x <= y ? -1 : 1;
        }

        /// <summary>
        /// Two nulls are equal; a single null is not.
        /// </summary>
        internal static bool IsEqual(string value, string other)
        {
            if (value == null && other == null)
                return true;

            if (value == null)
                return false;

            if (other == null)
                return false;

            return value.Equals(other, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsEquivalent(string value, string other)
        {
            return IsEqual(value, other) ||
                (_ZeroValues.Contains(value) && _ZeroValues.Contains(other));
        }

        /// <summary>
        /// The empty check matters because Utilities.IsNumber returns true for an empty string,
        /// since All over no characters is true.
        /// </summary>
        internal static bool IsNumber(string value)
        {
            return !string.IsNullOrEmpty(value) && Utilities.IsNumber(value);
        }
    }
    /// <summary>
    /// String and object helpers
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// char.IsNumber accepts any Unicode number character, not only '0' to '9'; a null value
        /// throws ArgumentNullException from All.
        /// </summary>
        public static bool IsNumber(this string value)
        {
            return value.All(c => char.IsNumber(c));
        }

        /// <summary>
        /// Turns empty or whitespace-only text into null and returns any other text unchanged.
        /// </summary>
        public static string TextOrNull(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Builds a string of the object's property names and values
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="separator"></param>
        /// <returns></returns>

        public static string ToTraceString (this object obj, char separator = ',')
        {
            // Each property adds "Name: value, " with null shown as N/A, so properties A=1 and
            // B=null give "A: 1, B: N/A" once TrimEnd removes the trailing space and separator;
            // spaces or separators ending the last value are trimmed too.
            string output = string.Empty;
    
            // for each property ... 
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(obj))
            {
                // ... add property name
                // ... add value
                // ... add separator
                output += string.Format("{0}: {1}{2} ",
                    prop.Name,
                    prop.GetValue(obj) == null ? "N/A" : prop.GetValue(obj), // eliminate the null-Object exceptions
                    separator);
            }
    
            // when done: remove traling ' ' and separator
            return output.TrimEnd(' ', separator);
        }

        /// <summary>
        /// Both paths must be absolute, since new Uri throws UriFormatException for a relative
        /// path.
        /// </summary>
        public static string GetRelativePath(string rootPath, string targetPath)
        {
            if (string.IsNullOrWhiteSpace(rootPath) || string.IsNullOrWhiteSpace(targetPath))
                return null;

            // MakeRelativeUri gives an escaped relative URI with forward slashes, which unescaping
            // turns back into plain text, such as "%20" into a space; a target outside the root
            // gains ".." steps, for example "../Other/x.cs".
            var uri = Uri.UnescapeDataString(new Uri(rootPath).MakeRelativeUri(new Uri(targetPath)).OriginalString);

            // Swaps '/' for the platform separator; where the two separators are the same, nothing
            // changes.
            uri = uri.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);

            // Fix Path
            var root = System.IO.Path.GetFileName(
                System.IO.Path.HasExtension(rootPath) ? System.IO.Path.GetDirectoryName(rootPath) : rootPath);

            // When rootPath is a folder with no trailing separator, the relative path starts with
            // that folder's name and a separator, which are swapped for ".\". Root C:\src\App and
            // target C:\src\App\Lib\a.cs give "App\Lib\a.cs", then ".\Lib\a.cs".
            if (uri.StartsWith(root + System.IO.Path.DirectorySeparatorChar))
                uri = "." + uri.Substring(root.Length);

            return uri;
        }
    }
}
