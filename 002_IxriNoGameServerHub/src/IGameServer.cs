namespace IxriNo.GameServerHub
{
	/// <summary>
	/// A game server definition together with its current status.
	/// </summary>
	public interface IGameServer : IGameServerDefinition
	{
		/// <summary>
		/// The current status of the game server.
		/// </summary>
		IGameServerStatus Status { get; }
	}
}
