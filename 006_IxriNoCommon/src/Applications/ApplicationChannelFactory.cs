/*
 * Picks the channel subclass from the application's Type string and resolves each channel's
 * dependencies from the Unity container at creation time. "talrovex-game" gets the standard game
 * channel with diagnostics, "talrovex-game-ecw" gets the ECW channel, and any other type gets the
 * unknown channel, so Create never returns null.
 */
using System;
using System.Collections.Concurrent;
using Unity;
using IxriNo.Backend;
using IxriNo.Utilities;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Environment;
using IxriNo.Utilities.Registry;
using IRegistry = IxriNo.Utilities.Registry.IRegistry;
using Version = System.Version;

namespace IxriNo.Common.Applications
{
    internal class ApplicationChannelFactory : IApplicationChannelFactory
    {
        private readonly IUnityContainer mContainer;

        public ApplicationChannelFactory(IUnityContainer container)
        {
            mContainer = container ?? throw new ArgumentNullException(nameof(container));
        }

        public IApplicationChannel Create(Application application, string id, string name)
        {
            var appType = application.Type;
            // Uses ordinal, case-sensitive exact matching. "talrovex-game-ecw" therefore does not
            // match this first branch, and "Talrovex-Game" falls through to the unknown channel.
            if (appType.Equals("talrovex-game", StringComparison.Ordinal))
            {
                return new TALROVEXGameApplicationChannel(application, id, name,
                    mContainer.Resolve<IFileIo>(), mContainer.Resolve<IRegistry>(), mContainer.Resolve<IApplicationPaths>(), mContainer.Resolve<Utilities.Diagnostics.IDiagnostics>());
            }
            else if (appType.Equals("talrovex-game-ecw", StringComparison.Ordinal))
            {
                return new EcwApplicationChannel(application, id, name,
                    mContainer.Resolve<IFileIo>(), mContainer.Resolve<IRegistry>(), mContainer.Resolve<IApplicationPaths>());
            }
            else
            {
                return new UnknownApplicationChannel(application, id, name,
                    mContainer.Resolve<IFileIo>(), mContainer.Resolve<IRegistry>(), mContainer.Resolve<IApplicationPaths>());
            }
        }
    }
}
