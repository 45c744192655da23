// Capture-the-flag flag: one per team at its base; the server moves it between base, carrier and ground.
using System.Collections.Generic;
using UnityEngine;

public class Flag : MonoBehaviour {
	public enum State : byte {
		AtBase,
		Held,
		Dropped
	}

	private static readonly List<Flag> flags = new List<Flag>();

	public byte team;
	public Vector3 basePosition;
	public State state;
	// Player id of the enemy carrying the flag, -1 when nobody does.
	public int carrierId = -1;
	// Whether the flag belongs to the local player's team.
	public bool friendly;

	// Team 1 guards the first base, team 2 the second.
	public static void Create(Vector3 firstBase, Vector3 secondBase) {
		flags.Clear();
		Add(1, firstBase);
		Add(2, secondBase);
	}

	private static void Add(byte team, Vector3 position) {
		Flag flag = new GameObject("Flag" + team).AddComponent<Flag>();
		flag.team = team;
		flag.basePosition = position;
		flag.ChangeStateDefault();
		flags.Add(flag);
	}

	public static Flag GetFriendlyFlag(byte team) {
		return flags.Find(flag => flag.team == team);
	}

	public static void ResetTeamAffiliation(byte team) {
		foreach (Flag flag in flags)
			flag.friendly = flag.team == team;
	}

	public void ChangeStateDefault() {
		state = State.AtBase;
		carrierId = -1;
		transform.position = basePosition;
	}

	public void ChangeStateHoldingBaseReasonRespawn() {
		ChangeStateDefault();
	}

	public void ChangeStateHoldingBaseReasonReturned() {
		ChangeStateDefault();
		ShowMessage(Localization.Get("flag-returned"));
	}

	public void ChangeStateHoldingBaseReasonDelivered() {
		ChangeStateDefault();
		ShowMessage(Localization.Get("flag-delivered"));
	}

	public void ChangeStateHoldingEnemy(int playerId) {
		state = State.Held;
		carrierId = playerId;
		Player carrier = Player.Get(playerId);
		ShowMessage((carrier != null ? carrier.profile.username + " " : "") + Localization.Get("flag-taken"));
	}

	public void ChangeStateDropped(Vector3 position) {
		state = State.Dropped;
		carrierId = -1;
		transform.position = position;
		ShowMessage(Localization.Get("flag-dropped"));
	}

	// A carried flag rides on its carrier's unit.
	void LateUpdate() {
		if (state != State.Held)
			return;
		Player carrier = Player.Get(carrierId);
		if (carrier != null && carrier.online.unitGameLogic != null)
			transform.position = carrier.online.unitGameLogic.transform.position;
	}

	void OnDestroy() {
		flags.Remove(this);
	}

	// The message is coloured by whose flag it is.
	private void ShowMessage(string message) {
		Game.Instance.ShowMessageOnFlag(message, friendly ? Player.Colors.FriendlyTeam : Player.Colors.EnemyTeam);
	}
}
