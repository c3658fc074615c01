/*
 * Extends a lobby event with the lobby user who sent it.
 */
namespace IxriNo.Launcher.Lobby
{
	public class LobbyMessageViewModel : LobbyEventViewModel
	{
		public LobbyUserViewModel Sender { get; internal set; }
	}
}
