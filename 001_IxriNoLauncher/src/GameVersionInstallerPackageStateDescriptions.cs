/*
 * Turns a legacy installer package state into a localised status text and inserts optional extra
 * detail through string.Format with the current culture. States without an entry fall back to a
 * plain text that is not localised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxriNo.Launcher
{
    public static class GameVersionInstallerPackageStateDescriptions
    {
        public static string GetDescription(Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState state, string additionalInfo)
        {
            if (msLocalisations.ContainsKey(state))
            {
                // A null additionalInfo is passed as an empty string; a localised text with no
                // placeholder simply ignores it.
                return string.Format(CultureInfo.CurrentCulture, msLocalisations[state], additionalInfo ?? String.Empty);
            }
            // Reached for any state not in the table below, e.g. a newly added enum member, giving
            // "Unknown State: " followed by the enum value's name.
            return $"Unknown State: {state}";
        }

        /// <summary>
        /// Built once at type initialisation with seven entries; PackageError maps to the FAILED
        /// text.
        /// </summary>
        private static Dictionary<Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState, string> msLocalisations =
            new Dictionary<Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState, string>()
        {
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackagePending, Localisation.GVI_PSTATE_PENDING },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageDownloading, Localisation.GVI_PSTATE_DOWNLOADING },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageDownloaded, Localisation.GVI_PSTATE_DOWNLOADED },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageInstalling, Localisation.GVI_PSTATE_INSTALLING },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageValidating, Localisation.GVI_PSTATE_VALIDATING },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageInstalled, Localisation.GVI_PSTATE_INSTALLED },
            { Servicing.Legacy.GameVersionInstaller.PackageWrapper.PackageState.PackageError, Localisation.GVI_PSTATE_FAILED }
        };
    }
}
