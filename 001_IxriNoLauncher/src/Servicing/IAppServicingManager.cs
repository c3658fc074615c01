/*
 * Contract for starting and tracking game servicing jobs: CreateAppServicer returns a
 * GameVersionInstaller for a channel and install type, while the events report creation,
 * completion and changes to the active list.
 */
using System;
using System.Collections.Generic;
using IxriNo.Common.Applications;
using IxriNo.Launcher.Servicing.Legacy;

namespace IxriNo.Launcher.Servicing
{
    public interface IAppServicingManager
    {
        event EventHandler<AppServicerEventArgs> AppServicerCreated;

        event EventHandler<AppServicerEventArgs> AppServicerCompleted;

        event EventHandler ActiveAppServicersChanged;

        IReadOnlyList<GameVersionInstaller> ActiveAppServicers { get; }

        GameVersionInstaller CreateAppServicer(IApplicationChannel channel, GameVersionInstaller.InstallType serviceType);
    }
}
