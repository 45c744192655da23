/*
 * Forwards room requests to the lobby over uLobby RPCs and tracks one pending server-start request
 * at a time. StartServer hands its callback to SetAction, which tags it with a fresh Guid, sends
 * that Guid as the last RPC argument and starts a 10-second timer. A matching RM_Result reply from
 * the lobby invokes the callback and clears the request. Otherwise CheckTimeout reports Timeout.
 * Initialize must run first, since SetAction starts its coroutine on _instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uLobby;
using UnityEngine;

public class RoomsManager : MonoBehaviour
{
	public class Operation
	{
		public enum Result : byte
		{
			Success = 0,
			Timeout = 1,
			AlreadyRunning = 2,
			Unknown = 3
		}

		public enum Type : byte
		{
			Empty = 0
		}

		public object action;
		public Type type;
		public Guid guid;

		public Operation(object action, Type type, Guid guid)
		{
			this.action = action;
			this.type = type;
			this.guid = guid;
		}

		/// <summary>
		/// The callback is cast to Action&lt;Result&gt; and called only when type is Empty; for any
		/// other type nothing is signalled.
		/// </summary>
		public void Timeout()
		{
			if (type == Type.Empty)
			{
				(action as Action<Result>).Invoke(Result.Timeout);
			}
		}
	}

	/// <summary>
	/// The pending request; null means none is running, which is what lets StartServer send a new
	/// one.
	/// </summary>
	private static Operation _operation;
	private static RoomsManager _instance;

	private static readonly List<LobbyPeer> subscriptions = new List<LobbyPeer>();

	/// <summary>
	/// A repeat call builds no second object and only drops the pending request and subscriptions.
	/// The first call makes a hidden object kept across scene loads and registers it with Lobby so
	/// RM_Result can arrive.
	/// </summary>
	public static void Initialize(LobbyPeerType type)
	{
		if (_instance != null)
		{
			Reset();
			return;
		}

		var go = new GameObject("Rooms Manager") { hideFlags = HideFlags.HideAndDontSave };
		DontDestroyOnLoad(go);
		_instance = go.AddComponent<RoomsManager>();
		Lobby.AddListener(_instance);
	}

	public static void Subscribe()
	{
		Lobby.RPC("RM_Subscribe", Lobby.lobby, new object[0]);
	}

	public static void Unsubscribe()
	{
		Lobby.RPC("RM_Unsubscribe", Lobby.lobby, new object[0]);
	}

	public static void StartServer(string roomName, byte gameMode, byte maxPlayers, byte map, bool autoteambalance, string password, ushort timeLimit, ushort goal, byte creatorCEI, byte timeMode, bool aviation, string creatorId, Action<Operation.Result> action)
	{
		// While a request is pending, the new callback gets AlreadyRunning at once and no RPC is
		// sent.
		if (_operation == null)
		{
			Lobby.RPC("RM_StartServer", Lobby.lobby, new object[]
			{
				roomName, gameMode, maxPlayers, map, autoteambalance, password, timeLimit, goal, creatorCEI, timeMode, aviation, creatorId,
				SetAction(action, Operation.Type.Empty)
			});
		}
		else
		{
			action(Operation.Result.AlreadyRunning);
		}
	}

	public static void StopServer(string id)
	{
		Lobby.RPC("RM_StopServer", Lobby.lobby, new object[] { id });
	}

	[RPC]
	protected void RM_Result(Guid guid, Operation.Result result)
	{
		// Replies for a replaced or timed-out request carry another Guid and are dropped, so each
		// callback fires at most once.
		if (_operation == null || _operation.guid != guid)
			return;

		var callback = _operation.action as Action<Operation.Result>;
		if (callback != null)
			callback(result);

		_operation = null;
	}

	private static void Reset()
	{
		_operation = null;
		subscriptions.Clear();
	}

	private static Guid SetAction(object callback, Operation.Type type)
	{
		var guid = Guid.NewGuid();
		_operation = new Operation(callback, type, guid);
		_instance.StartCoroutine(CheckTimeout(10f, guid));
		return guid;
	}

	private static IEnumerator CheckTimeout(float time, Guid guid)
	{
		yield return new WaitForSeconds(time);

		// Example: a request sent at t=0 with no reply still holds the same Guid at t=10, so
		// Timeout is reported and the slot cleared; a reply or newer request ends the timer
		// silently.
		if (_operation == null || _operation.guid != guid)
			yield break;

		_operation.Timeout();
		_operation = null;
	}
}
