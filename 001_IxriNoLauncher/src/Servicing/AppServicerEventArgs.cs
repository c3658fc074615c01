/*
 * Event data holding a single game version installer, which the constructor guarantees is never
 * null.
 */
using System;
using IxriNo.Launcher.Servicing.Legacy;

namespace IxriNo.Launcher.Servicing
{
	public class AppServicerEventArgs : EventArgs
	{
		public GameVersionInstaller AppServicer { get; }


		public AppServicerEventArgs(GameVersionInstaller appServicer)
		{
			AppServicer = appServicer ?? throw new ArgumentNullException(nameof(appServicer));
		}
	}
}
