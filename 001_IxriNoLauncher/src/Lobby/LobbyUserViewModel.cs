/*
 * Wraps a chat user for the lobby view. It strips a marker prefix from launcher users' nicknames
 * and starts a background avatar load for them when the object is constructed. The load looks the
 * user up by the stripped nickname through the users model, then has the media provider load the
 * image from the returned URI. Setting Avatar raises change notification so the view picks up the
 * image once it arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using IxriNo.Common.IRC;
using IxriNo.Common.Users;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Media;

namespace IxriNo.Launcher.Lobby
{
	public class LobbyUserViewModel : ViewModelBase
	{
		private readonly IUsersModel mUsersModel;
		private readonly IMediaProvider mMediaProvider;
		private ImageSource mAvatar;

		public IUser User { get; }

		/// <summary>
		/// Drops the three-character "|L|" prefix only for launcher users, so "|L|Player1" shows as
		/// "Player1"; other nicknames pass through unchanged.
		/// </summary>
		public string Nickname => IsLauncherUser ? User.Nickname.Substring(3) : User.Nickname;

		public ImageSource Avatar
		{
			get => mAvatar;
			private set
			{
				mAvatar = value;
				NotifyPropertyChanged(nameof(Avatar));
			}
		}

		/// <summary>
		/// Ordinal, case-sensitive match on the literal prefix.
		/// </summary>
		public bool IsLauncherUser => User.Nickname.StartsWith("|L|", StringComparison.Ordinal);

		public LobbyUserViewModel(IUser user, IUsersModel usersModel, IMediaProvider mediaProvider)
		{
			User = user ?? throw new ArgumentNullException(nameof(user));
			mUsersModel = usersModel ?? throw new ArgumentNullException(nameof(usersModel));
			mMediaProvider = mediaProvider ?? throw new ArgumentNullException(nameof(mediaProvider));

			// The load is started but not awaited; the fault-only continuation reads the exception
			// so it counts as observed, and Avatar stays null.
			LoadUserAvatarAsync().ContinueWith(t =>
			{
				if (t.IsFaulted)
				{
					// Observe the exception; a missing avatar is not treated as an error.
					_ = t.Exception;
				}
			}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
		}

		private async Task LoadUserAvatarAsync()
		{
			if(!IsLauncherUser)
			{
				return; // this is a game user, so it doesnt have an avatar.
			}

			var user = await mUsersModel.GetUserByUsername(Nickname).ConfigureAwait(false);

			// A user that isn't found, or has no avatar URI, leaves Avatar null.
			if(user?.AvatarUri != null)
			{
				Avatar = await mMediaProvider.LoadImageFromUriAsync(user.AvatarUri).ConfigureAwait(false);
			}
		}
	}
}
