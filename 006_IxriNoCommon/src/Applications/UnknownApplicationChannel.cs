/*
 * Fallback channel for unrecognised application types. It can still hold state and extended data
 * but always reports itself as not serviceable. Asking it for its executable name or launch info
 * throws NotSupportedException.
 */
using System;
using System.Diagnostics;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;

namespace IxriNo.Common.Applications
{
    internal class UnknownApplicationChannel : ApplicationChannelBase
    {
        internal UnknownApplicationChannel(Application application, string id, string name, IFileIo fileIo, IRegistry registry, IApplicationPaths paths)
            : base(application, id, name, fileIo, registry, paths)
        {
        }

        public override bool IsServicable => false;

        public override string ExeFilename => throw new NotSupportedException("Unknown application type has no executable");

        public override ProcessStartInfo CreateProcessStartInfo()
        {
            throw new NotSupportedException("Unknown application type cannot be launched");
        }
    }
}
