// Stand-in for the lobby server's profile updates from a game server: a round's experience and silver are added to the
// account (half again for premium, as the client shows them), and its rank follows.
using System;
using MongoDB.Bson;
using Tanktastic;
using uLobby;

namespace Servers
{
	public partial class LobbyServer
	{
		// What a game server of this lobby sends (AccountManager.UpdateAccount).
		public void AM_UpdateProfile(ObjectId id, uint experience, uint silver)
		{
			Profile profile = AccountOf(id);
			if (profile == null)
				return;
			bool premium = profile.premium > Now;
			profile.experience += premium ? (uint)Math.Round(experience * 1.5) : experience;
			profile.silver += premium ? (uint)Math.Round(silver * 1.5) : silver;
			LobbyPeer peer = PeerOf(profile);
			if (peer == null)
				return;
			Lobby.SendTo(peer, "AM_Sync", profile);
			CheckRank(peer, profile);
		}
	}
}
