/*
 * A package for one application version whose name gets .zip appended, and which also records a
 * list of required file names and an optional PatchesFrom version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IxriNo.Backend.Packages;
using IxriNo.Common.Applications;



namespace IxriNo.Launcher
{
    public class GamePackage : Package
    {
        public string FriendlyName => Path.GetFileNameWithoutExtension(Name);

        public IApplication Application { get; }
        public List<string> RequiredFiles { get; }
        public Version PatchesFrom { get; }

        /// <summary>
        /// Category and Id are read from application, so a null application throws before the base
        /// constructor runs; requiredFiles is stored as given.
        /// </summary>
        public GamePackage(string name, IApplication application, Version version, List<string> requiredFiles, Version patchesFrom) 
            : base(name + @".zip", application.Category, application.Id, version)
        {
            Application = application;
            RequiredFiles = requiredFiles; 
            PatchesFrom = patchesFrom;
        }
    }
}
