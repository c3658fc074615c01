using System;
using IxriNo.Utilities.Registry;

namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines an application setting which fetches or persists to the registry.
    /// </summary>
    /// <seealso cref="ApplicationSettingBase" />
    /// <remarks>
    ///     This class and derivatives should be used where access to a registry key/value is required.
    ///     It is not a general purpose class used to access any registry setting, it is specific to setting
    ///     IxriNo.Common.ApplicationSettings.IApplicationSetting objects.
    /// </remarks>
    public class RegistryApplicationSetting : ApplicationSettingBase
    {
        /// <summary>
        ///     Registry instance instance used to fetch/persist the value.
        /// </summary>
        private readonly IRegistry mRegistry;

        /// <summary>
        ///     The registry path of this setting.
        /// </summary>
        private readonly string mPath;

        /// <summary>
        ///     This setting's registry value name.
        /// </summary>
        private readonly string mValueName;

        /// <summary>
        ///     The type of registry value.
        /// </summary>
        private readonly RegistryValueKind mValueKind;

        /// <summary>
        ///     The view to use when acquiring keys and values.
        /// </summary>
        private readonly RegistryView mView;

        /// <summary>
        ///     Initialises a new instance of <see cref="RegistryApplicationSetting" />.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="label">The setting label.</param>
        /// <param name="path">The setting registry key.</param>
        /// <param name="valueName">The setting registry value name.</param>
        /// <param name="defaultValue">The setting default value.</param>
        /// <param name="registry">
        ///     An <see cref="IRegistry" /> implementation which is used for reading and persisting the setting value.
        /// </param>
        /// <param name="valueKind">The kind of registry value which is represented.</param>
        /// <param name="view">The <see cref="RegistryView" /> to use when accessing registry methods.</param>
        public RegistryApplicationSetting(string name,
                                          string label,
                                          string path,
                                          string valueName,
                                          object defaultValue,
                                          IRegistry registry,
                                          RegistryValueKind valueKind,
                                          RegistryView view = RegistryView.Default)
        : base(name,
               label,
               defaultValue)
        {
            mPath = path;
            mValueName = valueName;
            mValueKind = valueKind;
            mView = view;
            // The registry must be set before ReadValue runs on the next line.
            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));

            // Fetch the initial value.
            ReadValue();
        }

        /// <summary>
        ///     Read the value from the registry which updates the <see cref="ApplicationSettingBase.Value" /> property.
        /// </summary>
        public void ReadValue()
        {
            // If the key is missing, the value and the modified flag are left as they were. A
            // fresh setting therefore stays at its default and is marked as modified.
            IRegistryKey key = mRegistry.ReadKey(mPath,
                                                 mView);

            if (key == null)
            {
                // Registry key not found.
                return;
            }

            // A missing value name gives the default value.
            object value = key.GetValue(mValueName,
                                        DefaultValue);

            // Use the provided value if it meets validation requirements, otherwise the default value is used.
            Value = ValidateValue(value) ? value : DefaultValue;
            // A value loaded from the registry does not count as a change.
            MarkAsUnmodified();
        }

        /// <summary>
        ///     Write the current <see cref="ApplicationSettingBase.Value" /> changes to the registry.
        /// </summary>
        public void PersistValue()
        {
            // Opened writable. If the key cannot be opened, the write is skipped and the setting
            // stays marked as modified.
            IRegistryKey key = mRegistry.OpenKey(mPath,
                                                 mView,
                                                 true);

            if (key == null)
            {
                // Failed to open key
                return;
            }

            key.SetValue(mValueName,
                         Value,
                         mValueKind);
            MarkAsUnmodified();
        }

        /// <inheritdoc />
        public override bool ValidateValue(object value)
        {
            // Setting kinds other than DWORD accept any value.
            return true;
        }
    }
}
