// Stand-in for the lobby server's notifications: the daily reward on the first login of a server day, the
// new rank (with its gold award) when an account's experience passes the next rank's threshold, and at each login
// the general notices of its data file (notifications.json) that name the account.
using System;
using System.IO;
using System.Text.Json;
using Tanktastic;
using uLobby;

namespace Servers
{
	public partial class LobbyServer
	{
		partial void NotificationsLogIn(LobbyPeer peer, Profile profile)
		{
			DailyReward(peer, profile);
			CheckRank(peer, profile);
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "notifications.json"))))
				foreach (JsonElement item in document.RootElement.EnumerateArray())
					if (string.Equals(item.GetProperty("username").GetString(), profile.username, StringComparison.OrdinalIgnoreCase))
						Lobby.SendTo(peer, "NNM_Notify", new Notification(item.GetProperty("icon").GetString(),
							item.GetProperty("title").GetString(), item.GetProperty("content").GetString()));
		}

		// The next day continues the series (after its last day it starts again), a gap restarts it, the same day gives nothing.
		void DailyReward(LobbyPeer peer, Profile profile)
		{
			DateTime today = Now.Date;
			if (profile.LastDailyBonusDate.Date == today)
				return;
			bool next = profile.LastDailyBonusDate.Date == today.AddDays(-1);
			byte index = (byte)(next ? profile.LastDailyBonus % dailyRewards.Length + 1 : 1);
			ushort amount = (ushort)dailyRewards[index - 1];
			profile.silver += amount;
			profile.LastDailyBonus = index;
			profile.LastDailyBonusDate = Now;
			Lobby.SendTo(peer, "AM_Sync", profile);
			Lobby.SendTo(peer, "NNM_NotifyDailyReward", index, Currency.Silver, amount);
		}

		// Raises the rank for each threshold of Player.ranks that the experience has passed, crediting that rank's gold
		// award; called at login and wherever an account's experience changes.
		public void CheckRank(LobbyPeer peer, Profile profile)
		{
			byte rank = profile.rank;
			while (rank + 1 < Player.ranks.Length && profile.experience >= Player.ranks[rank + 1]) {
				rank++;
				profile.gold += Player.goldAwards[rank];
			}
			if (rank == profile.rank)
				return;
			profile.rank = rank;
			Lobby.SendTo(peer, "AM_Sync", profile);
			Lobby.SendTo(peer, "NNM_NotifyNewRank", rank);
		}
	}
}
