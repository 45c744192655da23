// Clan manager: the client side of the lobby's clan requests, after AccountManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using uLobby;
using UnityEngine;

namespace Tanktastic {
	public class ClanManager : MonoBehaviour {
		/// <summary>
		/// A pending request: the caller's callback stored as object, plus the shape of data it
		/// expects, which tells Complete which delegate type to cast it back to.
		/// </summary>
		public class Operation {
			// Keep the spellings: Clans.cs names them so.
			public enum Result : byte {
				Success,
				Timeout,
				AlreadyRunning,
				Unknown,
				AlreadyInClan,
				ClanAlreadyExists,
				NotEnoughRank,
				NotEnoughCoins,
				NotInClan,
				ClanDoesntExist,
				NotLeader,
				NotApplicant,
				ClanIsFull,
				AlreadyAppiled
			}

			public enum Type : byte {
				Empty,
				One,
				Many
			}

			public object action;
			public Type type;
			public Guid guid;

			public Operation(object action, Type type, Guid guid) {
				this.action = action;
				this.type = type;
				this.guid = guid;
			}

			// Ends the operation with a result and no data.
			public void Complete(Result result) {
				// One and Many callbacks get null data here, so a timeout reaches a FindOne
				// callback as (Timeout, null).
				switch (type) {
					case Type.Empty:
						(action as Action<Result>)(result);
						break;
					case Type.One:
						(action as Action<Result, Clan>)(result, null);
						break;
					case Type.Many:
						(action as Action<Result, List<Clan>>)(result, null);
						break;
				}
			}
		}

		private static ClanManager _instance;
		/// <summary>
		/// Pending operations keyed by their Guid. Whichever comes first, the lobby's answer or the
		/// timeout, takes the entry out through Take, so each callback runs at most once.
		/// </summary>
		private static readonly Dictionary<Guid, Operation> _operations = new Dictionary<Guid, Operation>(new GuidComparer());

		// The player's clan, or null. It changes before OnClanSync fires and before the result of
		// the request that changed it arrives, as the lobby sends the sync first.
		public static Clan clan { get; private set; }
		public static event Action<Clan> OnClanSync;

		/// <summary>
		/// The first call creates a hidden object that survives scene loads, then registers it for
		/// lobby RPCs and for login and logout events. Later calls only run Reset, which drops
		/// pending operations: their timeouts then find nothing, and their callbacks never run.
		/// </summary>
		public static void Initialize(LobbyPeerType type) {
			if (_instance != null) {
				Reset();
				return;
			}
			var obj = new GameObject("Clan Manager");
			obj.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(obj);
			_instance = obj.AddComponent<ClanManager>();
			Lobby.AddListener(_instance);
			AccountManager.OnAccountLoggedIn += OnAccountLoggedIn;
			AccountManager.OnAccountLoggedOut += OnAccountLoggedOut;
		}

		public static void Load(ushort offset, byte count, Sort sort, Action<Operation.Result, List<Clan>> callback) {
			Send("CLM_Load", callback, Operation.Type.Many, offset, count, sort);
		}

		public static void FindOne(string code, Action<Operation.Result, Clan> callback) {
			Send("CLM_FindOne", callback, Operation.Type.One, code);
		}

		public static void Create(string code, string name, Clan.Perk perk, Action<Operation.Result> callback) {
			Send("CLM_Create", callback, Operation.Type.Empty, code, name, perk);
		}

		public static void Join(ObjectId clanId, Action<Operation.Result> callback) {
			Send("CLM_Join", callback, Operation.Type.Empty, clanId);
		}

		public static void Upgrade(Action<Operation.Result> callback) {
			Send("CLM_Upgrade", callback, Operation.Type.Empty);
		}

		public static void Invest(Currency currency, uint amount, Action<Operation.Result> callback) {
			Send("CLM_Invest", callback, Operation.Type.Empty, currency, amount);
		}

		public static void Aproove(ObjectId accountId, Action<Operation.Result> callback) {
			Send("CLM_Aproove", callback, Operation.Type.Empty, accountId);
		}

		public static void Deny(ObjectId accountId, Action<Operation.Result> callback) {
			Send("CLM_Deny", callback, Operation.Type.Empty, accountId);
		}

		public static void Kick(ObjectId accountId, Action<Operation.Result> callback) {
			Send("CLM_Kick", callback, Operation.Type.Empty, accountId);
		}

		public static void Dismiss(Action<Operation.Result> callback) {
			Send("CLM_Dismiss", callback, Operation.Type.Empty);
		}

		public static void Leave(Action<Operation.Result> callback) {
			Send("CLM_Leave", callback, Operation.Type.Empty);
		}

		// Sends the request with a new operation id as its last argument; without an answer in
		// 10 s the callback gets Timeout.
		private static void Send(string name, object callback, Operation.Type type, params object[] args) {
			Guid guid = Guid.NewGuid();
			// Registered before the RPC goes out, so even an immediate answer finds its entry.
			_operations.Add(guid, new Operation(callback, type, guid));
			// Runs on the manager's own object, so Initialize must have run before any request is
			// sent.
			_instance.StartCoroutine(CheckTimeout(10.0f, guid));
			// The Guid is appended after the caller's arguments, so Join(id, cb) sends CLM_Join
			// with (id, guid); the answer RPCs below carry the same guid back.
			Lobby.RPC(name, Lobby.lobby, args.Concat(new object[] { guid }).ToArray());
		}

		/// <summary>
		/// Removes and returns the entry, or returns null when the answer or the timeout has
		/// already taken it, or Reset has cleared it.
		/// </summary>
		private static Operation Take(Guid guid) {
			Operation operation;
			if (_operations.TryGetValue(guid, out operation))
				_operations.Remove(guid);
			return operation;
		}

		private static IEnumerator CheckTimeout(float time, Guid guid) {
			yield return new WaitForSeconds(time);
			Operation operation = Take(guid);
			if (operation != null)
				operation.Complete(Operation.Result.Timeout);
		}

		private static void OnAccountLoggedIn(Profile profile) {
			// CLM_TrySync carries no guid, so no operation or timeout tracks it; clan changes only
			// when a sync RPC arrives.
			Lobby.RPC("CLM_TrySync", Lobby.lobby);
		}

		private static void OnAccountLoggedOut(Profile profile) {
			// Clears clan without raising OnClanSync.
			clan = null;
		}

		private static void Reset() {
			_operations.Clear();
			clan = null;
		}

		/// <summary>
		/// The answer for requests that carry no data; for One or Many operations, Complete passes
		/// null data.
		/// </summary>
		[RPC] protected void CLM_Result(Guid guid, Operation.Result result) {
			Operation operation = Take(guid);
			if (operation != null)
				operation.Complete(result);
		}

		/// <summary>
		/// Casts straight to the one-clan callback, so this answer fits only operations sent as
		/// Type.One, that is, FindOne.
		/// </summary>
		[RPC] protected void CLM_ResultOne(Guid guid, Operation.Result result, Clan found) {
			Operation operation = Take(guid);
			if (operation != null)
				(operation.action as Action<Operation.Result, Clan>)(result, found);
		}

		/// <summary>
		/// The array is copied into a new List for the Load callback.
		/// </summary>
		[RPC] protected void CLM_ResultMany(Guid guid, Operation.Result result, Clan[] found) {
			Operation operation = Take(guid);
			if (operation != null)
				(operation.action as Action<Operation.Result, List<Clan>>)(result, found.ToList());
		}

		[RPC] protected void CLM_Sync(Clan synced) {
			clan = synced;
			if (OnClanSync != null)
				OnClanSync(clan);
		}

		[RPC] protected void CLM_SyncEmpty() {
			clan = null;
			if (OnClanSync != null)
				OnClanSync(null);
		}
	}
}
