using System;
using IxriNo.Backend.Abstractions;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// Represents a type that can create instances of <see cref="IInstaller"/> that are used to install applications
    /// represented by the specified application channel
    /// </summary>
    public interface IInstallerFactory
    {
        /// <summary>
        /// Creates a new <see cref="IInstaller"/> instance for the specified application channel
        /// </summary>
        /// <param name="channel">
        /// The <see cref="IApplicationChannel"/> representing the application channel to be installed
        /// </param>
        /// <param name="version">
        /// The version of the application to be installed
        /// </param>
        /// <returns>
        /// The created <see cref="IInstaller"/> instance
        /// </returns>
        IInstaller CreateInstaller(IApplicationChannel channel, Version version);
    }
}
