/*
 * Holds the ECW settings, currently a single DWORD render distance stored under the channel's user
 * registry key plus "\Render". LoadSettings builds the list, and each setting reads the registry
 * as it is constructed; DrawDistance then re-reads on every get and writes through on every set.
 * Before LoadSettings the list is null, so the getter returns 750 and the setter does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Common.Applications;
using IxriNo.Utilities.Registry;

namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines the settings available for ECW.
    /// </summary>
    /// <seealso cref="IApplicationSettings" />
    public class EcwApplicationSettings : IApplicationSettings
    {
        /// <summary>
        /// Used both as the registry default and as the fallback when no setting has been loaded.
        /// </summary>
        public const int cRenderDistanceDefault = 750;

        private List<IApplicationSetting> mSettings;

        private readonly IRegistry mRegistry;

        /// <inheritdoc />
        public IEnumerable<IApplicationSetting> ApplicationSettings => mSettings;

        /// <summary>
        ///     Maximum render distance.
        /// </summary>
        public int DrawDistance
        {
            get
            {
                // Re-read so the value reflects registry changes made since the last load.
                DWordRegistryApplicationSetting setting = FindSetting<DWordRegistryApplicationSetting>("RenderDistance");
                setting?.ReadValue();

                return setting?.Value ?? cRenderDistanceDefault;
            }
            set
            {
                DWordRegistryApplicationSetting setting = FindSetting<DWordRegistryApplicationSetting>("RenderDistance");

                // Without a loaded setting the assignment is silently dropped.
                if (setting != null)
                {
                    setting.Value = value;
                    // Writes immediately; if the key cannot be opened, the registry is left
                    // unchanged.
                    setting.PersistValue();
                }
            }
        }

        /// <summary>
        ///     Initialises a new instance of <see cref="EcwApplicationSettings" />.
        /// </summary>
        public EcwApplicationSettings(IRegistry registry)
        {
            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        /// <inheritdoc />
        public void SaveSettings(IApplicationChannel channel)
        {
            // Always throws; the DrawDistance setter persists its value directly through
            // PersistValue.
            throw new NotSupportedException("Saving settings is not supported.");
        }

        /// <inheritdoc />
        public void LoadSettings(IApplicationChannel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Load settings from the registry
            mSettings = new List<IApplicationSetting>
                        {
                            new DWordRegistryApplicationSetting("RenderDistance",
                                                                "Render Distance",
                                                                channel.UserRegistryKey + "\\Render",
                                                                "RenderDistance",
                                                                cRenderDistanceDefault,
                                                                mRegistry)
                        };
        }

        /// <summary>
        /// The name match is ordinal and case-sensitive, and a match of another type yields null
        /// through the as cast.
        /// </summary>
        private T FindSetting<T>(string name) where T : class, IApplicationSetting
        {
            return mSettings?.FirstOrDefault(s => s.Name.Equals(name,
                                                                StringComparison.Ordinal)) as T;
        }
    }
}
