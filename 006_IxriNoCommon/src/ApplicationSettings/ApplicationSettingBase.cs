using System;

namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines the base properties and methods for an application setting.
    /// </summary>
    /// <seealso cref="IApplicationSetting" />
    public abstract class ApplicationSettingBase : IApplicationSetting
    {
        /// <summary>
        ///     Setting value.
        /// </summary>
        private object mValue;

        private bool mIsModified;

        /// <inheritdoc />
        public string Name { get; }

        /// <inheritdoc />
        public string Label { get; }

        /// <inheritdoc />
        public virtual object Value
        {
            get => mValue;
            set
            {
                // A value that fails validation throws and leaves both the value and the modified
                // flag unchanged.
                if (!ValidateValue(value))
                {
                    throw new ArgumentException($"Value does not meet valiation requirements",
                                                nameof(value));
                }

                mValue = value;
                // Any assignment marks the setting as modified, even one that sets the same value
                // again.
                mIsModified = true;
            }
        }

        /// <inheritdoc />
        public virtual bool IsModified => mIsModified;

        /// <summary>
        ///     Default value.
        /// </summary>
        public object DefaultValue { get; }

        /// <summary>
        ///     Initialises a new instance of <see cref="ApplicationSettingBase" />.
        /// </summary>
        /// <param name="name">Setting name.</param>
        /// <param name="label">Setting label.</param>
        /// <param name="defaultValue">Default setting value.</param>
        protected ApplicationSettingBase(string name,
                                         string label,
                                         object defaultValue)
        {
            Name = name;
            Label = label;
            DefaultValue = defaultValue;
            // This runs through the virtual setter, so a derived ValidateValue override runs
            // before the derived constructor has run. The setting also starts out marked as
            // modified.
            Value = DefaultValue;
        }

        /// <inheritdoc />
        public virtual bool ValidateValue(object value)
        {
            // No known restrictions.
            return true;
        }

        /// <summary>
        ///     Mark the setting as having changed.
        /// </summary>
        protected void MarkAsModified()
        {
            mIsModified = true;
        }

        /// <summary>
        ///     Mark the setting as not having changed.
        /// </summary>
        protected void MarkAsUnmodified()
        {
            mIsModified = false;
        }
    }
}
