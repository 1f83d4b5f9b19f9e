/*
 * Keeps an in-memory cache of `IncrementSettings` keyed by project ID, configuration and platform,
 * with names compared ignoring case. Each entry holds the value loaded from storage and, once
 * edited, a modified value. Writes marked as original replace the whole entry and drop any edit;
 * other writes record an edit. Reads ask for the original, the modified, or the current value (the
 * modified one when present, else the original). Everything lives in one static dictionary shared
 * by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineRio.AutomaticVersions
{
    internal static class SettingsManager
    {
        public static IEnumerable<IncrementSettings> Get(Guid? projectID, ValueType valueType = ValueType.Current)
        {
            // Includes settings without a value.
            return Get(projectID, true, valueType);
        }

        public static IEnumerable<IncrementSettings> Get(Guid? projectID, bool allowSettingsWithNoValue, ValueType valueType = ValueType.Current)
        {
            // A null `projectID` matches only keys whose ID is also null. The matching keys are
            // copied to an array when enumeration begins, and each entry is looked up as it is
            // reached.
            var settingKeys = SettingsCache.Keys.Where(q => q.ProjectID == projectID);
            var resultSettings = settingKeys.ToArray();

            foreach (CacheSettingsKey settingKey in resultSettings)
            {
                var settings = SettingsCache[settingKey].GetValue(valueType);

                // Skips entries that lack the requested kind of value, for example entries never
                // edited when asking for `ModifiedValue`.
                if (settings == null)
                {
                    continue;
                }

                if (allowSettingsWithNoValue || settings.HasValue)
                {
                    yield return settings;
                }
            }
        }

        public static IncrementSettings Get(Guid? projectID, string configuration, string platform, ValueType valueType = ValueType.Current)
        {
            var settingKey = new CacheSettingsKey
            {
                Configuration = configuration,
                Platform = platform,
                ProjectID = projectID
            };

            // Requires an exact key match; gives null when the key is absent or the chosen value
            // is null.
            if (SettingsCache.ContainsKey(settingKey))
            {
                return SettingsCache[settingKey].GetValue(valueType);
            }

            return null;
        }

        public static void Set(Guid? projectID, IncrementSettings value, bool isOriginalValue = false)
        {
            var key = new CacheSettingsKey
            {
                Configuration = value.Configuration,
                Platform = value.Platform,
                ProjectID = projectID
            };

            // A new entry always starts with `value` as its original. A non-original write also
            // stores a clone as the modified value, so later edits to the modified value are made
            // on that clone.
            if (!SettingsCache.ContainsKey(key))
            {
                var newValue = new CacheSettingsContainer(value);

                if (!isOriginalValue)
                {
                    newValue.ModifiedValue = value.Clone();
                }

                SettingsCache.Add(key, newValue);
            }
            else
            {
                if (isOriginalValue)
                {
                    // Reloading an original discards any pending modification for that key.
                    SettingsCache[key] = new CacheSettingsContainer(value);
                }
                else
                {
                    // This stores the caller's instance itself, not a clone.
                    SettingsCache[key].ModifiedValue = value;
                }
            }

            Logger.Log("Settings loaded. Key '{0}'. Value '{1}'.", key.ToTraceString(), value.ToTraceString());
        }

        public static bool Contains(Guid? projectID)
        {
            var settingKeys = SettingsCache.Keys.Where(q => q.ProjectID == projectID);
            return settingKeys.Any();
        }

        public static bool Contains(Guid? projectID, string configuration, string platform)
        {
            var settingKey = new CacheSettingsKey
            {
                Configuration = configuration,
                Platform = platform,
                ProjectID = projectID
            };

            return SettingsCache.ContainsKey(settingKey);
        }

        public static bool HasModifications(Guid? projectID)
        {
            // True when at least one entry for the project has a non-null modified value, because
            // `Get` skips null values.
            return SettingsManager.Get(projectID, ValueType.ModifiedValue).Any();
        }

        public static bool HasModifications(Guid? projectID, string configuration, string platform)
        {
            return SettingsManager.Get(projectID, configuration, platform, ValueType.ModifiedValue) != null;
        }

        public static void Remove(Guid? projectID)
        {
            var settingKeys = SettingsCache.Keys.Where(q => q.ProjectID == projectID);

            // The keys are copied first, because removing from a dictionary while enumerating its
            // keys would throw.
            foreach (CacheSettingsKey settingKey in settingKeys.ToArray())
            {
                SettingsCache.Remove(settingKey);
            }
        }

        public static void Remove(Guid? projectID, string configuration, string platform)
        {
            var settingKey = new CacheSettingsKey
            {
                Configuration = configuration,
                Platform = platform,
                ProjectID = projectID
            };

            if (SettingsCache.ContainsKey(settingKey))
            {
                SettingsCache.Remove(settingKey);
            }
        }

        public static void Clear()
        {
            SettingsCache.Clear();
        }

        /// <summary>
        /// This is the single shared store behind every method above. Entries stay until they are
        /// removed or cleared.
        /// </summary>
        private static Dictionary<CacheSettingsKey, CacheSettingsContainer> SettingsCache = new Dictionary<CacheSettingsKey, CacheSettingsContainer>();

        private class CacheSettingsKey : IEquatable<CacheSettingsKey>
        {
            public Guid? ProjectID { get; set; }
            public string Configuration { get; set; }
            public string Platform { get; set; }

            #region IEquatable<CacheSettingsKey> Members

            public bool Equals(CacheSettingsKey other)
            {
                if (other == null)
                {
                    return false;
                }

                // `==` on this class is reference equality, giving a fast path for the same
                // instance.
                if (this == other)
                {
                    return true;
                }

                // The project IDs compare as nullables, and the two names compare ignoring case,
                // with null equal only to null.
                var result = ProjectID == other.ProjectID && (Configuration == null ? other.Configuration == null : Configuration.Equals(other.Configuration, StringComparison.OrdinalIgnoreCase)) && (Platform == null ? other.Platform == null : Platform.Equals(other.Platform, StringComparison.OrdinalIgnoreCase));

                return result;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as CacheSettingsKey);
            }

            /// <summary>
            /// The hashes ignore case like Equals, so keys differing only in case match.
            /// </summary>
            public override int GetHashCode()
            {
                // Null names hash like empty strings. Null and "" are still different keys,
                // because `Equals` tells them apart.
                var configurationHashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(Configuration ?? string.Empty);
                var platformHashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(Platform ?? string.Empty);
                var projectIDGuidHashCode = ProjectID.GetHashCode();
                return BrineRio.Utilities.CombineHashCodes(configurationHashCode, platformHashCode, projectIDGuidHashCode);
            }

            #endregion IEquatable<CacheSettingsKey> Members
        }

        private class CacheSettingsContainer
        {
            public IncrementSettings OriginalValue { get; private set; }
            public IncrementSettings ModifiedValue { get; set; }

            public CacheSettingsContainer(IncrementSettings original, IncrementSettings modified = null)
            {
                OriginalValue = original;
                ModifiedValue = modified;
            }

            /// <summary>
            /// Any value outside the two named cases is treated as `Current`.
            /// </summary>
            public IncrementSettings GetValue(ValueType valueType = ValueType.Current)
            {
                switch (valueType)
                {
                    case ValueType.OriginalValue:
                        {
                            return OriginalValue;
                        }

                    case ValueType.ModifiedValue:
                        {
                            return ModifiedValue;
                        }

                    case ValueType.Current:
                    default:
                        {
                            // Returns the edit when there is one; otherwise it returns the loaded
                            // original, which may itself be null.
                            return ModifiedValue ?? OriginalValue;
                        }
                }
            }
        }
    }
}
