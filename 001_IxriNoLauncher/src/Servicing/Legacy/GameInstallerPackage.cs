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
    }
}
