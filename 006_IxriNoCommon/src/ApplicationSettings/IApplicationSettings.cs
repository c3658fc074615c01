using System;
using System.Collections.Generic;
using IxriNo.Common.Applications;

namespace IxriNo.Common.ApplicationSettings
{
    /// <summary>
    ///     Defines a set of application settings and their definitions.
    ///     An interface should be derived for each application that has settings which can be viewed/modified.
    /// </summary>
    public interface IApplicationSettings
    {
        /// <summary>
        ///     Get the full list of settings available.
        /// </summary>
        IEnumerable<IApplicationSetting> ApplicationSettings { get; }

        /// <summary>
        ///     Persist the values of the <see cref="IApplicationSetting" /> objects contained in
        ///     <see cref="ApplicationSettings" />.
        /// </summary>
        /// <param name="channel">The application channel.</param>
        /// <exception cref="NotSupportedException">Not yet supported on all platforms.</exception>
        void SaveSettings(IApplicationChannel channel);

        /// <summary>
        ///     Load the values stored externally into the <see cref="ApplicationSettings" /> list of
        ///     <see cref="IApplicationSetting" /> objects.
        /// </summary>
        /// <param name="channel">The application channel.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="channel"/> is null.</exception>
        void LoadSettings(IApplicationChannel channel);
    }
}
