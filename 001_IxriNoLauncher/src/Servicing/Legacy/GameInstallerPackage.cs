/*
 * Describes one downloadable legacy game package. Its archive name gets a .zip suffix, and its
 * category and id come from the owning application. It also carries the files it requires and the
 * version it patches from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxriNo.Common.Applications;
using IxriNo.Backend.Packages;

namespace IxriNo.Launcher.Servicing.Legacy
{
    public class GameInstallerPackage : Package
    {
        public string FriendlyName => Path.GetFileNameWithoutExtension(Name);

        public IApplication Application { get; }

        public List<string> RequiredFiles { get; }

        public Version PatchesFrom { get; }

        public GameInstallerPackage(string name, IApplication application, Version version, List<string> requiredFiles, Version patchesFrom)
            : base(name + @".zip", application.Category, application.Id, version)
        {
            Application = application;
            RequiredFiles = requiredFiles;
            PatchesFrom = patchesFrom;
        }
    }
}
