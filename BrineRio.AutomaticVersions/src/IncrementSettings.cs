/*
 * Holds the per-configuration and per-platform choices for which version attributes get updated
 * and how, and reports changes through PropertyChanged for data binding. The scalar properties
 * write their backing field and raise the event only when the value differs. The nested
 * VersionSettings and SemVerIncrementSettings are stored as new instances built by the Set
 * helpers, which also forward each instance's own change events upward. The source properties
 * translate between the Update flags and selectable EnumType items, so choosing a source in a UI
 * flips the flag underneath. Derived classes supply Load, Save, Reset and Clone, and CopyFrom
 * moves settings from another instance without firing events.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BrineRio.AutomaticVersions
{
    /// <summary>
    /// Evaluating HasValue for this display reads the version settings getters, which create
    /// default instances when the fields are unset.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Configuration: {Configuration}, Platform: {Platform}, HasValue: {HasValue}")]
    internal abstract class IncrementSettings : ICloneable, INotifyPropertyChanged
	{
		#region Fields

		/// <summary>
		/// The backing fields are protected so derived classes and CopyFrom can assign them without
		/// raising PropertyChanged.
		/// </summary>
		protected PrimaryVersionType _PrimaryVersionType;
        protected string _Configuration;
        protected string _Platform;
        protected string _AssemblyInfoFilePath;
        protected bool _UpdateAssemblyVersion;
        protected bool _UpdateAssemblyFileVersion;
        protected bool _UpdateAssemblyInfoVersion;
        protected bool _ShouldCreateLogs;
        protected bool _AdvancedSettingsExpanded;
        protected bool _UpdatePackageVersion;
        protected bool _AssemblyInfoVersionUsesSemverSettings;
        /// <summary>
        /// The nested settings fields are assigned through the Set helpers, which hook the stored
        /// object's PropertyChanged; a null field is filled with a default on first read.
        /// </summary>
        protected VersionSettings _AssemblyVersionSettings;
        protected VersionSettings _AssemblyFileVersionSettings;
        protected VersionSettings _AssemblyInfoVersionSettings;
        protected SemVerIncrementSettings _AssemblyInfoVersionSemVerSettings;
        protected SemVerIncrementSettings _PackageVersionSettings;
		protected VersionType _AssemblyInfoVersionType;
		protected WindowsApplicationVersionType _InheritWinAppVersionFrom;

		#endregion Fields

		#region Constructors
		/// <summary>
		/// All fields start at their type defaults, and the nested settings stay null until they
		/// are first read or assigned.
		/// </summary>
		protected IncrementSettings() { }

		#endregion Constructors

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion Events

		#region Methods

		/// <summary>
		/// Returns the typed copy; the explicit ICloneable.Clone forwards to it.
		/// </summary>
		public abstract IncrementSettings Clone();

		public abstract void Load();
		public abstract void Save();

		public abstract void Reset();

		/// <summary>
		/// Writes the backing fields directly, so no PropertyChanged events are raised. Reading
		/// other's version settings creates defaults on it if they were unset. The version and
		/// SemVer settings are all copied.
		/// </summary>
		public virtual void CopyFrom(IncrementSettings other)
		{
			this._Configuration = other.Configuration;
            this._Platform = other.Platform;
            _PrimaryVersionType = other.PrimaryVersionType;
			this._AssemblyInfoFilePath = other.AssemblyInfoFilePath;
			this._AdvancedSettingsExpanded = other.AdvancedSettingsExpanded;
			this._ShouldCreateLogs = other.ShouldCreateLogs;

            // Each Update flag goes straight to its field, while its settings object passes
            // through the Set helper, so this instance gets its own object with its own forwarding
            // handler.
            this._UpdateAssemblyVersion = other.UpdateAssemblyVersion; SetAssemblyVersionSettings(other.AssemblyVersionSettings);
            this._UpdateAssemblyFileVersion = other.UpdateAssemblyFileVersion; SetAssemblyFileVersionSettings(other.AssemblyFileVersionSettings);
            this._UpdateAssemblyInfoVersion = other.UpdateAssemblyInfoVersion; SetAssemblyInfoVersionSettings(other.AssemblyInfoVersionSettings);

            this._UpdatePackageVersion = other.UpdatePackageVersion; SetPackageVersionSettings(other.PackageVersionSettings);
            SetAssemblyInfoVersionSemVerSettings(other.AssemblyInfoVersionSemVerSettings);
            _AssemblyInfoVersionType = other.AssemblyInfoVersionType;
            // Reads the other instance's field directly, unlike the lines above, which go through
            // the public properties.
            _InheritWinAppVersionFrom = other._InheritWinAppVersionFrom;
        }
		#endregion Methods

		#region Properties

		/// <summary>
		/// Like every property here, the setter raises PropertyChanged only when the value differs;
		/// string values are compared ordinally by the != operator.
		/// </summary>
		public string Configuration
		{
			get
			{
				return this._Configuration;
			}
			set
			{
				if (this._Configuration != value)
				{
					this._Configuration = value;
					OnPropertyChanged("Configuration");
				}
			}
		}

		public string Platform
		{
			get
			{
				return this._Platform;
			}
			set
			{
				if (this._Platform != value)
				{
					this._Platform = value;
					OnPropertyChanged("Platform");
				}
			}
		}

		public virtual PrimaryVersionType PrimaryVersionType
		{
			get
			{
				return this._PrimaryVersionType;
			}
			set
			{
				if (this._PrimaryVersionType != value)
				{
					this._PrimaryVersionType = value;
					OnPropertyChanged("PrimaryVersionType");
				}
			}
		}

		public virtual string AssemblyInfoFilePath
		{
			get
			{
				return this._AssemblyInfoFilePath;
			}
			set
			{
				if (this._AssemblyInfoFilePath != value)
				{
					this._AssemblyInfoFilePath = value;
					OnPropertyChanged("AssemblyInfoFilePath");
				}
			}
		}

		public virtual bool UpdateAssemblyVersion
		{
			get
			{
				return this._UpdateAssemblyVersion;
			}
			set
			{
				if (this._UpdateAssemblyVersion != value)
				{
					this._UpdateAssemblyVersion = value;
					OnPropertyChanged("UpdateAssemblyVersion");
				}
			}
		}

		public virtual bool UpdateAssemblyFileVersion
		{
			get
			{
				return this._UpdateAssemblyFileVersion;
			}
			set
			{
				if (this._UpdateAssemblyFileVersion != value)
				{
					this._UpdateAssemblyFileVersion = value;
					OnPropertyChanged("UpdateAssemblyFileVersion");
				}
			}
		}

		public virtual bool UpdateAssemblyInfoVersion
		{
			get
			{
				return this._UpdateAssemblyInfoVersion;
			}
			set
			{
				if (this._UpdateAssemblyInfoVersion != value)
				{
					this._UpdateAssemblyInfoVersion = value;
					OnPropertyChanged("UpdateAssemblyInfoVersion");
				}
			}
		}

		/// <summary>
		/// Reading never returns null: an unset field is replaced by a new default without raising
		/// PropertyChanged. Assigning stores a new instance built from the value, never the
		/// caller's object, and assigning null makes the next read create a default. Nested edits
		/// come back as a change named AssemblyVersion, not as this property's name.
		/// </summary>
		public virtual VersionSettings AssemblyVersionSettings
		{
			get
			{
				if (this._AssemblyVersionSettings == null)
					SetAssemblyVersionSettings(new VersionSettings());
				return this._AssemblyVersionSettings;
			}
			set
			{
				if (this._AssemblyVersionSettings != value)
				{
					SetAssemblyVersionSettings(value);
					OnPropertyChanged("AssemblyVersionSettings");
				}
			}
		}

		/// <summary>
		/// Same pattern as AssemblyVersionSettings, with nested edits surfacing as
		/// AssemblyFileVersion.
		/// </summary>
		public virtual VersionSettings AssemblyFileVersionSettings
		{
			get
			{
				if (this._AssemblyFileVersionSettings == null)
					SetAssemblyFileVersionSettings(new VersionSettings());
				return this._AssemblyFileVersionSettings;
			}
			set
			{
				if (this._AssemblyFileVersionSettings != value)
				{
					SetAssemblyFileVersionSettings(value);
					OnPropertyChanged("AssemblyFileVersionSettings");
				}
			}
		}

		/// <summary>
		/// Same pattern as AssemblyVersionSettings, with nested edits surfacing as
		/// AssemblyInfoVersion.
		/// </summary>
		public virtual VersionSettings AssemblyInfoVersionSettings
		{
			get
			{
				if (this._AssemblyInfoVersionSettings == null)
					SetAssemblyInfoVersionSettings(new VersionSettings());
				return this._AssemblyInfoVersionSettings;
			}
			set
			{
				if (this._AssemblyInfoVersionSettings != value)
				{
					SetAssemblyInfoVersionSettings(value);
					OnPropertyChanged("AssemblyInfoVersionSettings");
				}
			}
		}

		/// <summary>
		/// Unlike the VersionSettings properties, nested edits to this object surface under this
		/// property's own name.
		/// </summary>
		public virtual SemVerIncrementSettings AssemblyInfoVersionSemVerSettings
		{
			get
			{
				if (this._AssemblyInfoVersionSemVerSettings == null)
					SetAssemblyInfoVersionSemVerSettings(new SemVerIncrementSettings());
				return this._AssemblyInfoVersionSemVerSettings;
			}
			set
			{
				if (this._AssemblyInfoVersionSemVerSettings != value)
				{
					SetAssemblyInfoVersionSemVerSettings(value);
					OnPropertyChanged("AssemblyInfoVersionSemVerSettings");
				}
			}
		}

		/// <summary>
		/// Lazily defaulted like the other nested settings; nested edits surface as
		/// PackageVersionSettings.
		/// </summary>
		public virtual SemVerIncrementSettings PackageVersionSettings
        {
            get
            {
                if (this._PackageVersionSettings == null)
                    SetPackageVersionSettings(new SemVerIncrementSettings());
                return this._PackageVersionSettings;
            }
            set
            {
                if (this._PackageVersionSettings != value)
                {
                    SetPackageVersionSettings(value);
                    OnPropertyChanged("PackageVersionSettings");
                }
            }
        }

        public virtual bool ShouldCreateLogs
		{
			get
			{
				return this._ShouldCreateLogs;
			}
			set
			{
				if (this._ShouldCreateLogs != value)
				{
					this._ShouldCreateLogs = value;
					OnPropertyChanged("ShouldCreateLogs");
				}
			}
		}

		public virtual bool AdvancedSettingsExpanded
		{
			get
			{
				return this._AdvancedSettingsExpanded;
			}
			set
			{
				if (this._AdvancedSettingsExpanded != value)
				{
					this._AdvancedSettingsExpanded = value;
					OnPropertyChanged("AdvancedSettingsExpanded");
				}
			}
		}

		/// <summary>
		/// The package version counts; the SemVer rule settings themselves are not considered.
		/// </summary>
		public virtual bool HasValue
		{
			// Reading the three VersionSettings properties can create default instances as a side
			// effect. With every Update flag false, the result rests only on
			// VersionSettings.HasValue.
			get
			{
				return UpdateAssemblyVersion ||
					UpdateAssemblyFileVersion ||
					UpdateAssemblyInfoVersion ||
					UpdatePackageVersion ||
					AssemblyVersionSettings.HasValue ||
					AssemblyFileVersionSettings.HasValue ||
					AssemblyInfoVersionSettings.HasValue;
			}
		}
		
		#region Callers

		/// <summary>
		/// Explicit implementation, so ICloneable callers get the same typed copy as Clone().
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}
		
		/// <summary>
		/// Raising is skipped when nobody has subscribed.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		
		#endregion Callers

		/// <summary>
		/// A null value stays null; otherwise the new instance's changes are forwarded as
		/// AssemblyVersion, with a handler that refers back to this object.
		/// </summary>
		protected void SetAssemblyVersionSettings(VersionSettings value)
		{
			this._AssemblyVersionSettings = value != null ? new VersionSettings(value) : null;
			if (this._AssemblyVersionSettings != null)
			{
				this._AssemblyVersionSettings.PropertyChanged += (sender, e) =>
				{
					OnPropertyChanged("AssemblyVersion");
				};
			}
		}

		/// <summary>
		/// Same as SetAssemblyVersionSettings, forwarding as AssemblyFileVersion.
		/// </summary>
		protected void SetAssemblyFileVersionSettings(VersionSettings value)
		{
			this._AssemblyFileVersionSettings = value != null ? new VersionSettings(value) : null;
			if (this._AssemblyFileVersionSettings != null)
			{
				this._AssemblyFileVersionSettings.PropertyChanged += (sender, e) =>
				{
					OnPropertyChanged("AssemblyFileVersion");
				};
			}
		}

		/// <summary>
		/// Same as SetAssemblyVersionSettings, forwarding as AssemblyInfoVersion.
		/// </summary>
		protected void SetAssemblyInfoVersionSettings(VersionSettings value)
		{
			this._AssemblyInfoVersionSettings = value != null ? new VersionSettings(value) : null;
			if (this._AssemblyInfoVersionSettings != null)
			{
				this._AssemblyInfoVersionSettings.PropertyChanged += (sender, e) =>
				{
					OnPropertyChanged("AssemblyInfoVersion");
				};
			}
		}

		/// <summary>
		/// Stores a copy, like the version settings, so the caller's instance is not shared.
		/// </summary>
		protected void SetAssemblyInfoVersionSemVerSettings(SemVerIncrementSettings value)
		{
			this._AssemblyInfoVersionSemVerSettings = value != null ? new SemVerIncrementSettings(value) : null;
			if (this._AssemblyInfoVersionSemVerSettings != null)
			{
				this._AssemblyInfoVersionSemVerSettings.PropertyChanged += (sender, e) =>
				{
					OnPropertyChanged(nameof(AssemblyInfoVersionSemVerSettings));
				};
			}
		}

		public virtual bool UpdatePackageVersion
        {
            get
            {
                return this._UpdatePackageVersion;
            }
            set
            {
                if (this._UpdatePackageVersion != value)
                {
                    this._UpdatePackageVersion = value;
                    OnPropertyChanged("UpdatePackageVersion");
                }
            }
        }

        /// <summary>
        /// Stores a copy, so the caller's instance is not shared.
        /// </summary>
        protected void SetPackageVersionSettings(SemVerIncrementSettings value)
        {
            this._PackageVersionSettings = value != null ? new SemVerIncrementSettings(value) : null;
            if (this._PackageVersionSettings != null)
            {
                this._PackageVersionSettings.PropertyChanged += (sender, e) =>
                {
                    OnPropertyChanged(nameof(PackageVersionSettings));
                };
            }
        }

        /// <summary>
        /// Selects between the settings-based version and SemVer1 or SemVer2 for the informational
        /// version.
        /// </summary>
        public virtual VersionType AssemblyInfoVersionType
        {
            get
            {
                return _AssemblyInfoVersionType;
            }
            set
            {
                if (this._AssemblyInfoVersionType != value)
                {
                    this._AssemblyInfoVersionType = value;
                    OnPropertyChanged("AssemblyInfoVersionType");
                }
            }
        }

		public virtual WindowsApplicationVersionType InheritWinAppVersionFrom
		{
			get
			{
				return this._InheritWinAppVersionFrom;
			}
			set
			{
				if (this._InheritWinAppVersionFrom != value)
				{
					this._InheritWinAppVersionFrom = value;
					OnPropertyChanged("InheritWinAppVersionFrom");
				}
			}
		}

		/// <summary>
		/// Both SemVer1 and SemVer2 count; any other VersionType is treated as a settings-based
		/// version.
		/// </summary>
		public virtual bool AssemblyInfoTypeIsSemVer()
        {
            return AssemblyInfoVersionType == VersionType.SemVer1 || AssemblyInfoVersionType == VersionType.SemVer2;
        }

        /// <summary>
        /// When UpdateAssemblyInfoVersion is set, exactly one of this method and
        /// UpdateAssemblyinfoMSVersion is true; when it is clear, both are false.
        /// </summary>
        public virtual bool UpdateAssemblyinfoSemVer()
        {
            return UpdateAssemblyInfoVersion && AssemblyInfoTypeIsSemVer();
        }

        public virtual bool UpdateAssemblyinfoMSVersion()
        {
            return UpdateAssemblyInfoVersion && !AssemblyInfoTypeIsSemVer();
        }

		/// <summary>
		/// Presents UpdateAssemblyVersion as a source choice: true maps to the CustomSystemVersion
		/// item, and false maps to null, which IncrementSettingsSourceInherits counts as
		/// inheriting. First throws if GetItems has no such item.
		/// </summary>
		public virtual EnumType<IncrementSettingsSourceType> AssemblySettingsSource
		{
			get
			{
				if (UpdateAssemblyVersion)
					return EnumType.GetItems<IncrementSettingsSourceType>().First(q => q.EnumItem == IncrementSettingsSourceType.CustomSystemVersion);
				return null;
			}
			set
			{
				// A null selection is ignored rather than clearing the flag.
				if (value == null)
					return;
				// Any choice other than CustomSystemVersion clears the flag. The three
				// notifications below are raised even when the flag already had that value, so
				// bindings on the derived Inherits properties refresh.
				switch (value.EnumItem)
				{
					case IncrementSettingsSourceType.CustomSystemVersion:
						this.UpdateAssemblyVersion = true;
						break;
					default:
						this.UpdateAssemblyVersion = false;
						break;
				}
				OnPropertyChanged(nameof(AssemblySettingsSource));
				OnPropertyChanged(nameof(AssemblySourceInherits));
				OnPropertyChanged(nameof(NotAssemblySourceInherits));
			}
		}

		/// <summary>
		/// Same mapping as AssemblySettingsSource, applied to UpdateAssemblyFileVersion.
		/// </summary>
		public virtual EnumType<IncrementSettingsSourceType> AssemblyFileSettingsSource
		{
			get
			{
				if (UpdateAssemblyFileVersion)
					return EnumType.GetItems<IncrementSettingsSourceType>().First(q => q.EnumItem == IncrementSettingsSourceType.CustomSystemVersion);
				return null;
			}
			set
			{
				if (value == null)
					return;
				switch (value.EnumItem)
				{
					case IncrementSettingsSourceType.CustomSystemVersion:
						this.UpdateAssemblyFileVersion = true;
						break;
					default:
						this.UpdateAssemblyFileVersion = false;
						break;
				}
				OnPropertyChanged(nameof(AssemblyFileSettingsSource));
				OnPropertyChanged(nameof(AssemblyFileSourceInherits));
				OnPropertyChanged(nameof(NotAssemblyFileSourceInherits));
			}
		}
		public virtual EnumType<IncrementSettingsSourceType> AssemblyInfoSettingsSource
		{
			get
			{
				// The settings-version check runs first, and both checks need
				// UpdateAssemblyInfoVersion. A SemVer2 type also reports the
				// CustomSemanticVersion1 item, since AssemblyInfoTypeIsSemVer accepts both.
				if (UpdateAssemblyinfoMSVersion())
					return EnumType.GetItems<IncrementSettingsSourceType>().First(q => q.EnumItem == IncrementSettingsSourceType.CustomSystemVersion);
				else if (UpdateAssemblyinfoSemVer())
					return EnumType.GetItems<IncrementSettingsSourceType>().First(q => q.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1);
				return null;
			}
			set
			{
				if (value == null)
					return;
				switch (value.EnumItem)
				{
					// Choosing a custom source also sets the version type. CustomSemanticVersion1
					// always writes SemVer1, so a stored SemVer2 becomes SemVer1 when it is
					// reselected, and inherit choices reset the type to SettingsVersion.
					case IncrementSettingsSourceType.CustomSystemVersion:
						this.UpdateAssemblyInfoVersion = true;
						this.AssemblyInfoVersionType = VersionType.SettingsVersion;
						break;
					case IncrementSettingsSourceType.CustomSemanticVersion1:
						this.UpdateAssemblyInfoVersion = true;
						this.AssemblyInfoVersionType = VersionType.SemVer1;
						break;
					default:
						this.UpdateAssemblyInfoVersion = false;
						this.AssemblyInfoVersionType = VersionType.SettingsVersion;
						break;
				}
				OnPropertyChanged(nameof(AssemblyInfoSettingsSource));
				OnPropertyChanged(nameof(AssemblyInfoSourceInherits));
				OnPropertyChanged(nameof(NotAssemblyInfoSourceInherits));
			}
		}
		/// <summary>
		/// Package versions offer only the semantic source: true maps to CustomSemanticVersion1,
		/// and choosing anything else clears UpdatePackageVersion.
		/// </summary>
		public virtual EnumType<IncrementSettingsSourceType> PackageSettingsSource
		{
			get
			{
				if (UpdatePackageVersion)
					return EnumType.GetItems<IncrementSettingsSourceType>().First(q => q.EnumItem == IncrementSettingsSourceType.CustomSemanticVersion1);
				return null;
			}
			set
			{
				if (value == null)
					return;
				switch (value.EnumItem)
				{
					case IncrementSettingsSourceType.CustomSemanticVersion1:
						this.UpdatePackageVersion = true;
						break;
					default:
						this.UpdatePackageVersion = false;
						break;
				}
				OnPropertyChanged(nameof(PackageSettingsSource));
				OnPropertyChanged(nameof(PackageSourceInherits));
				OnPropertyChanged(nameof(NotPackageSourceInherits));
			}
		}
		/// <summary>
		/// Each Inherits flag is true whenever its source getter yields null, which happens
		/// whenever the matching Update flag is off. The Not forms are plain negations that the
		/// source setters notify alongside.
		/// </summary>
		public virtual bool AssemblySourceInherits { get { return IncrementSettingsSourceInherits(AssemblySettingsSource?.EnumItem); } }
		public virtual bool AssemblyFileSourceInherits { get { return IncrementSettingsSourceInherits(AssemblyFileSettingsSource?.EnumItem); } }
		public virtual bool AssemblyInfoSourceInherits { get { return IncrementSettingsSourceInherits(AssemblyInfoSettingsSource?.EnumItem); } }
		public virtual bool PackageSourceInherits { get { return IncrementSettingsSourceInherits(PackageSettingsSource?.EnumItem); } }
		public virtual bool NotAssemblySourceInherits { get { return !AssemblySourceInherits; } }
		public virtual bool NotAssemblyFileSourceInherits { get { return !AssemblyFileSourceInherits; } }
		public virtual bool NotAssemblyInfoSourceInherits { get { return !AssemblyInfoSourceInherits; } }
		public virtual bool NotPackageSourceInherits { get { return !PackageSourceInherits; } }

		/// <summary>
		/// Null counts as inheriting, along with the three Inherit values, and every other value is
		/// custom. Example: AssemblySettingsSource is null when UpdateAssemblyVersion is false,
		/// giving true; the CustomSystemVersion item gives false.
		/// </summary>
		public bool IncrementSettingsSourceInherits(IncrementSettingsSourceType? sourceType)
		{
			if (sourceType == null || (
				sourceType == IncrementSettingsSourceType.InheritGlobal ||
				sourceType == IncrementSettingsSourceType.InheritParent ||
				sourceType == IncrementSettingsSourceType.InheritSolution))
				return true;
			return false;
		}
		#endregion Properties
	}
}
