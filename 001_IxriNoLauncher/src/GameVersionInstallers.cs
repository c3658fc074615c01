/*
 * Keeps a process-wide, lock-guarded registry of game version installers that other code can
 * search by application channel, and announces each registration through a static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxriNo.Common.Applications;


namespace IxriNo.Launcher
{
    public static class GameVersionInstallers
    {
        public class GameVersionInstallerCreatedEventArgs : EventArgs
        {
            public GameVersionInstaller Installer  { get; }
            
            public GameVersionInstallerCreatedEventArgs( GameVersionInstaller installer )
            {
                Installer = installer ?? throw new ArgumentNullException(@"installer");
            }
        }

        /// <summary>
        /// Duplicates are allowed: each Register call adds an entry, and each Deregister call
        /// removes one occurrence.
        /// </summary>
        private static readonly List<GameVersionInstaller> 
                                    msInstallerInstances = new List<GameVersionInstaller>();
        private static readonly object mInstallerInstancesLock = new object();

        public static event EventHandler<GameVersionInstallerCreatedEventArgs> GameVersionInstallerCreated;

        public static void RegisterGameVersionInstaller(GameVersionInstaller installer)
        {
            lock (mInstallerInstancesLock)
            {
                msInstallerInstances.Add(installer);
            }

            // Raised after the lock is released, on the registering thread with a null sender, so
            // slow handlers do not hold up other threads' lookups. Deregistration raises no event.
            GameVersionInstallerCreated?.Invoke(null, new GameVersionInstallerCreatedEventArgs(installer));
        }

        public static void DeregisterGameVersionInstaller(GameVersionInstaller installer)
        {
            lock (mInstallerInstancesLock)
            {
                msInstallerInstances.Remove(installer);
            }
        }

        /// <summary>
        /// Returns the first registered installer whose channel equals the given one, or null when
        /// none matches.
        /// </summary>
        public static GameVersionInstaller FindGameVersionInstaller(IApplicationChannel channel)
        {
            lock (mInstallerInstancesLock)
            {
                return msInstallerInstances
                        .FirstOrDefault((i) => i.ApplicationChannel == channel);
            }
        }
    }
}
