/*
 * Gives the localised status text for each overall state of the legacy game version installer, the
 * same way the package state table does, and reports unmapped states as "Unknown State".
 */
using System.Collections.Generic;
using System.Globalization;
using static IxriNo.Launcher.Servicing.Legacy.GameVersionInstaller;

namespace IxriNo.Launcher
{
    public static class GameVersionInstallerStateDescriptions
    {
        public static string GetDescription(InstallState state, string additionalInfo)
        {
            if (msLocalisations.ContainsKey(state))
            {
                // additionalInfo fills the text's placeholder, and null is treated as empty.
                return string.Format(CultureInfo.CurrentCulture, msLocalisations[state], additionalInfo ?? string.Empty);
            }
            return $"Unknown State: {state}";
        }

        /// <summary>
        /// Seven states are mapped. An InstallState without an entry here shows the fallback text.
        /// </summary>
        private static Dictionary<InstallState, string> msLocalisations =
        new Dictionary<InstallState, string>()
        {
            { InstallState.Initialising, Localisation.GVI_STATE_INITIALISING },
            { InstallState.GetManifests, Localisation.GVI_STATE_GET_MANIFESTS },
            { InstallState.Prevalidation, Localisation.GVI_STATE_PREVALIDATION },
            { InstallState.Downloading, Localisation.GVI_STATE_DOWNLOADING },
            { InstallState.Installing, Localisation.GVI_STATE_INSTALLING },
            { InstallState.Finished, Localisation.GVI_STATE_FINISHED },
            { InstallState.Failed, Localisation.GVI_STATE_FAILED }
        };
    }
}
