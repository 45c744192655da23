/*
 * Receives notification RPCs from the lobby and hands each one either straight to its event's
 * subscribers or, when none are attached, to a static queue. There are three kinds: generic
 * notifications, new-rank indexes and daily rewards. Nothing here drains the queues except Reset,
 * which empties all three.
 */
using System;
using System.Collections.Generic;
using uLobby;
using UnityEngine;

namespace Tanktastic {
	public class NotificationManager : MonoBehaviour {
		#region Events
		public static event Action<Notification> OnNotification;
		public static event Action<NewRankNotification> OnNewRankNotification;
		public static event Action<DailyRewardNotification> OnDailyRewardNotification;
		#endregion
		#region Fields
		private static NotificationManager _instance;
		public static readonly List<Notification> notifications = new List<Notification>();
		public static readonly List<DailyRewardNotification> dailynotifications = new List<DailyRewardNotification>();
		public static readonly List<NewRankNotification> ranknotifications = new List<NewRankNotification>();
		#endregion
		#region Methods
		public static void Initialize(LobbyPeerType type) {
			// Unity's bool conversion of the component makes repeat calls return early while the
			// instance exists.
			if(_instance) return;
			var obj = new GameObject("Notification Manager"); obj.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(obj); _instance = obj.AddComponent<NotificationManager>();
			Lobby.AddListener(_instance);
		}
		public static void Reset() {
			notifications.Clear();
			dailynotifications.Clear();
			ranknotifications.Clear();
		}
		#endregion
		#region RPCs
		/// <summary>
		/// The RPC delivers currency before amount, but DailyRewardNotification takes amount before
		/// currency, so the arguments are reordered here.
		/// </summary>
		[RPC] protected void NNM_NotifyDailyReward(byte index, Currency currency, ushort amount) {
			// Delivery and queuing exclude each other. With a subscriber nothing is stored, so a
			// queue only holds items that arrived while no one listened.
			if(OnDailyRewardNotification != null) OnDailyRewardNotification(new DailyRewardNotification(index, amount, currency));
			else dailynotifications.Add(new DailyRewardNotification(index, amount, currency));
		}
		[RPC] protected void NNM_NotifyNewRank(byte index) {
			if(OnNewRankNotification != null) OnNewRankNotification(new NewRankNotification(index));
			else ranknotifications.Add(new NewRankNotification(index));
		}
		[RPC] protected void NNM_Notify(Notification notification) {
			if(OnNotification != null) OnNotification(notification);
			else notifications.Add(notification);
		}
		#endregion
	}
	public class NewRankNotification {
		public byte index;

		public NewRankNotification(byte index) {
			this.index = index;
		}
	}
	public class DailyRewardNotification {
		public byte index;
		public ushort amount;
		public Currency currency;

		public DailyRewardNotification(byte index, ushort amount, Currency currency) {
			this.index = index;
			this.amount = amount;
			this.currency = currency;
		}
	}
	public class Notification {
		public string icon = string.Empty;
		public string title = string.Empty;
		public string content = string.Empty;

		public Notification() { }
		public Notification(string icon, string title, string content) {
			this.icon = icon;
			this.title = title;
			this.content = content;
		}

		/// <summary>
		/// Writes icon, title and content in this order. Deserializer reads them back in the same
		/// order, so the two must change together.
		/// </summary>
		public static void Serializer(uLink.BitStream stream, object value, params object[] codecOptions) {
			Notification notification = (Notification)value;
			stream.WriteString(notification.icon);
			stream.WriteString(notification.title);
			stream.WriteString(notification.content);
		}

		public static object Deserializer(uLink.BitStream stream, params object[] codecOptions) {
			// Object initializer members are evaluated in written order, so the reads follow
			// Serializer's write order.
			return new Notification {
				icon = stream.ReadString(),
				title = stream.ReadString(),
				content = stream.ReadString()
			};
		}
	}
}
