using System.Globalization;
using IxriNo.Utilities.Registry;

namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines an <see cref="IApplicationSetting" /> which deals with DWORD registry values.
    /// </summary>
    /// <seealso cref="IApplicationSetting" />
    public class DWordRegistryApplicationSetting : RegistryApplicationSetting
    {
        /// <inheritdoc />
        public new int Value
        {
            // Converts the stored object, so a boxed short or byte from the registry reads back as
            // an int.
            get => System.Convert.ToInt32(base.Value,
                                          CultureInfo.InvariantCulture);
            // Assigning an int always passes ValidateValue.
            set => base.Value = value;
        }

        /// <summary>
        ///     Initialises a new instance of <see cref="DWordRegistryApplicationSetting" />.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="label">The setting label.</param>
        /// <param name="path">The setting registry key.</param>
        /// <param name="valueName">The setting registry value name.</param>
        /// <param name="defaultValue">The setting default value.</param>
        /// <param name="registry">
        ///     An <see cref="IRegistry" /> implementation which is used for reading and persisting the setting value.
        /// </param>
        /// <param name="view">The <see cref="RegistryView" /> to use when accessing registry methods.</param>
        public DWordRegistryApplicationSetting(string name,
                                               string label,
                                               string path,
                                               string valueName,
                                               object defaultValue,
                                               IRegistry registry,
                                               RegistryView view = RegistryView.Default)
        : base(name,
               label,
               path,
               valueName,
               defaultValue,
               registry,
               RegistryValueKind.DWord,
               view) { }

        /// <inheritdoc />
        public override bool ValidateValue(object value)
        {
            // DWORD values are 32-bit unsigned integers
            return value is int || value is short || value is ushort || value is byte || value is sbyte;
        }
    }
}
