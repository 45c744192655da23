// Shop manager: in-app purchases and the share bonus, asked of the lobby, which asks the store's billing.
using System;
using System.Collections;
using System.Collections.Generic;
using Tanktastic;
using uLobby;
using UnityEngine;

public class CommerceManager : MonoBehaviour {
	public enum SocialNetwork : byte {
		Twitter,
		Facebook
	}

	public class Operation {
		public enum Result : byte {
			Success,
			Timeout,
			Unknown,
			NotPaid,
			AlreadyUsed
		}
	}

	private static CommerceManager _instance;
	private static readonly Dictionary<Guid, Action<Operation.Result>> _operations = new Dictionary<Guid, Action<Operation.Result>>(new GuidComparer());

	public static void Initialize(LobbyPeerType type) {
		if (_instance != null) {
			_operations.Clear();
			return;
		}
		var obj = new GameObject("Commerce Manager");
		obj.hideFlags = HideFlags.HideAndDontSave;
		DontDestroyOnLoad(obj);
		_instance = obj.AddComponent<CommerceManager>();
		Lobby.AddListener(_instance);
	}

	// Buys a product of the store ("premium.one".."premium.three", "coinpack.one".."coinpack.eight").
	// When it is paid, the lobby credits the account and syncs the profile before the result.
	public static void Purchase(string sku, Action<Operation.Result> callback = null) {
		Send("CMM_Purchase", "Purchase " + sku, callback, new Order(sku));
	}

	// The one-time gold for sharing the game on a social network.
	public static void FreeCoins(SocialNetwork network, Action<Operation.Result> callback = null) {
		Send("CMM_FreeCoins", "FreeCoins " + network, callback, network);
	}

	private static void Send(string name, string what, Action<Operation.Result> callback, object arg) {
		Guid guid = Guid.NewGuid();
		_operations.Add(guid, result => {
			Debug.Log("CommerceManager: " + what + ": " + result);
			if (callback != null)
				callback(result);
		});
		_instance.StartCoroutine(CheckTimeout(10.0f, guid));
		Lobby.RPC(name, Lobby.lobby, arg, guid);
	}

	private static void Complete(Guid guid, Operation.Result result) {
		Action<Operation.Result> action;
		if (!_operations.TryGetValue(guid, out action))
			return;
		_operations.Remove(guid);
		action(result);
	}

	private static IEnumerator CheckTimeout(float time, Guid guid) {
		yield return new WaitForSeconds(time);
		Complete(guid, Operation.Result.Timeout);
	}

	[RPC] protected void CMM_Result(Guid guid, Operation.Result result) {
		Complete(guid, result);
	}
}
