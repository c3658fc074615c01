/*
 * Exposes one application setting, the render distance, held as a registry DWORD under the
 * channel's user key. LoadSettings builds the settings list and must run before
 * ApplicationSettings or DrawDistance are used, because the list is only created there.
 * DrawDistance finds that setting by name, reads it from the registry on each get and writes it
 * back on each set. Saving the whole set is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Backend.ECWData;
using IxriNo.Backend.ECWData.Objects;
using IxriNo.Common.Applications;

using IxriNo.Utilities.Registry;
using IxriNo.Utilities.Threading;

namespace IxriNo.Common.ApplicationSettings
{
    public class ECWApplicationSettings : IApplicationSettings
    {
        private readonly IRegistry mRegistry;

        public const int RenderDistanceDefault = 750;

        public ECWApplicationSettings(IRegistry registry)
        {
            this.mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        private List<IApplicationSetting> settings;

        public IEnumerable<IApplicationSetting> ApplicationSettings
        {
            get { return this.settings; }
        }
        
        public void SaveSettings(IApplicationChannel channel)
        {
            throw new NotSupportedException();
        }

        public void LoadSettings(IApplicationChannel channel)
        {
            settings = new List<IApplicationSetting>();
            
            // The value lives under the channel's user key plus "\Render", with value name
            // "RenderDistance" and 750 as its default.
            settings.Add(new DWordRegistryApplicationSetting("RenderDistance", "Render Distance", channel.UserRegistryKey + "\\Render", "RenderDistance", RenderDistanceDefault, mRegistry, Utilities.Registry.RegistryView.Default));
        }

    private T FindSetting<T>(string name)
            where T : class, IApplicationSetting
        {
            // Names are compared case-sensitively; the result is null when no name matches or the
            // match is not a T.
            return this.settings.FirstOrDefault(s => s.Name.Equals(name)) as T;
        }

        public int DrawDistance
        {
            get
            {
                var setting = FindSetting<DWordRegistryApplicationSetting>("RenderDistance");

                // Reads again from the registry on every get, so changes made elsewhere are seen.
                setting?.ReadValue();

                // If the setting is not found, this returns 750.
                return setting?.IntValue ?? RenderDistanceDefault;
            }
            set
            {
                var setting = FindSetting<DWordRegistryApplicationSetting>("RenderDistance");

                // When the setting is missing, the assignment is silently dropped.
                if (setting != null)
                {
                    setting.IntValue = value;
                    setting.PersistValue();
                }
            }
        }
    }
}
