/*
 * Holds a lobby event's text and a time that defaults to construction.
 */
using System;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Lobby
{
	public class LobbyEventViewModel : ViewModelBase
	{
		public string Message { get; internal set; }

		public DateTime Time { get; internal set; } = DateTime.Now;
	}
}
