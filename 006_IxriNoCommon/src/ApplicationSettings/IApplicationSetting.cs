namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines an individual setting for an application.
    /// </summary>
    public interface IApplicationSetting
    {
        /// <summary>
        ///     Get the setting name, programmatically used and recognised.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Get the human readable setting label.
        /// </summary>
        string Label { get; }

        /// <summary>
        ///     Get or set the value of the setting.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        ///     Get a value indicating whether the setting has been changed since the last load/save.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        ///     Evaluate the provided value object to ensure it meets validation requirements.
        /// </summary>
        /// <param name="value">The value to evaluate.</param>
        /// <returns>True if the value meets validation requirements, otherwise false.</returns>
        bool ValidateValue(object value);
    }
}
