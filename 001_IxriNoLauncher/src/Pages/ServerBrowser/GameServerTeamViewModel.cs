using System.Collections.Generic;
using System.Collections.ObjectModel;
using IxriNo.Common.GameServers;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	/// <summary>
	/// Holds the players of one team in the order last given to UpdatePlayers, reusing view models
	/// matched by nickname.
	/// </summary>
	class GameServerTeamViewModel : UIToolkit.ViewModelBase
	{
		public byte TeamNumber { get; }
		public string Name { get; }
		public int PlayerCount => Players.Count;
		public ReadOnlyObservableCollection<GameServerPlayerViewModel> Players { get; }

		readonly ObservableCollection<GameServerPlayerViewModel> mPlayers = new ObservableCollection<GameServerPlayerViewModel>();

		public GameServerTeamViewModel(byte teamNumber, string name)
		{
			TeamNumber = teamNumber;
			Name = name;
			Players = new ReadOnlyObservableCollection<GameServerPlayerViewModel>(mPlayers);
		}

		/// <summary>
		/// Update the players in this team to match the given list of players. 
		/// </summary>
		/// <param name="players">Players to update the list with.</param>
		public void UpdatePlayers(IReadOnlyList<IGameServerPlayer> players)
		{
			// After iteration i, positions 0..i match the given list, so the search for each
			// player starts at i.
			for (int i = 0; i < players.Count; ++i)
			{
				var player = players[i];
				GameServerPlayerViewModel playerViewModel = null;

				// Nicknames are matched with ordinal comparison; with duplicate nicknames every
				// later match is also updated and moved to i.
				for (int vmIdx = i; vmIdx < Players.Count; ++vmIdx)
				{
					if (string.Equals(player.Nickname, Players[vmIdx].Nickname, System.StringComparison.Ordinal))
					{
						playerViewModel = Players[vmIdx];
						playerViewModel.Update(player);
						
						if (vmIdx != i)
						{
							// Move to the correct position.
							mPlayers.Move(vmIdx, i);
						}
					}
				}

				if (playerViewModel == null)
				{
					playerViewModel = new GameServerPlayerViewModel(player);
					playerViewModel.Update(player);
					mPlayers.Insert(i, playerViewModel);
				}
			}

			// Remove the rest of the players if we should.
			while (Players.Count > players.Count)
			{
				mPlayers.RemoveAt(Players.Count - 1);
			}

			NotifyPropertyChanged(nameof(PlayerCount));
		}
	}
}
