/*
 * Wraps one game server player so its nickname and score can be bound, reading through to
 * whichever model was last supplied.
 */
using System;
using IxriNo.Common.GameServers;

namespace IxriNo.Launcher.Pages.ServerBrowser
{
	class GameServerPlayerViewModel : UIToolkit.ViewModelBase
	{
		IGameServerPlayer mModel;

		public string Nickname => mModel.Nickname;

		public int Score => mModel.Score;

		public GameServerPlayerViewModel(IGameServerPlayer model)
		{
			mModel = model;
		}

		internal void Update(IGameServerPlayer model)
		{
			mModel = model ?? throw new ArgumentNullException(nameof(model));
			// A null property name tells bindings that every property changed.
			NotifyPropertyChanged(null);
		}
	}
}
