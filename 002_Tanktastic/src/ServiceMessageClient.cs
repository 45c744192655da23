/*
 * Shows short capture-objective notices in one label, with each notice type appearing at most once
 * and expiring after its own delay. Each public method first removes the notices that its event
 * replaces, then adds its own, and the label is rebuilt after every change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServiceMessageClient : MonoBehaviour {
	private enum MessageTypes : byte {
		TakeoverTarget
		,TargetCaptured
		,TargetLost
	}
	/// <summary>
	/// Keyed by the byte value of MessageTypes, which is what keeps each notice type unique.
	/// </summary>
	private Dictionary<byte, string> _dmessageItems = new Dictionary<byte, string>();
	public static ServiceMessageClient Instance { get; private set; }

	private void Awake() {
		Instance = this;
	}

	public void MessageTakeoverTarget() {
		RemoveMessage(MessageTypes.TargetLost);
		AddMessage(MessageTypes.TakeoverTarget, Localization.Get("TakeoverTarget"));
	}

	public void MessageTargetCaptured() {
		RemoveMessage(MessageTypes.TakeoverTarget);
		AddMessage(MessageTypes.TargetCaptured, Localization.Get("TargetCaptured"));
	}

	public void MessageTargetLost() {
		RemoveMessage(MessageTypes.TakeoverTarget);
		RemoveMessage(MessageTypes.TargetCaptured);
		AddMessage(MessageTypes.TargetLost, Localization.Get("TargetLost"));
	}

	private void AddMessage(MessageTypes id, string message) {
		// A notice that is already shown is not re-added, and its expiry timer is not restarted.
		if (_dmessageItems.ContainsKey((byte)id)) {
			return;
		}
		_dmessageItems.Add((byte)id, message);
		ShowMessages();

		switch (id) {
			case MessageTypes.TakeoverTarget:
				// The coroutines are started by name so that RemoveMessage can stop them by name.
				StartCoroutine("RemoveMessageTakeoverTarget", MessageTypes.TakeoverTarget);
				break;
			case MessageTypes.TargetCaptured:
				StartCoroutine("RemoveMessageTargetCaptured", MessageTypes.TargetCaptured);
				break;
			case MessageTypes.TargetLost:
				StartCoroutine("RemoveMessageTargetLost", MessageTypes.TargetLost);
				break;
		}
	}

	private void RemoveMessage(MessageTypes id) {
		_dmessageItems.Remove((byte)id);
		// "RemoveMessage" plus the enum name matches the coroutine method names, so this cancels
		// any pending expiry along with the entry.
		StopCoroutine("RemoveMessage" + id.ToString());
		ShowMessages();
	}

	private IEnumerator RemoveMessageTakeoverTarget(MessageTypes id) {
		// A takeover notice lasts 10 seconds, a capture notice 20 and a lost notice 2.
		yield return new WaitForSeconds(10);
		_dmessageItems.Remove((byte)id);
		ShowMessages();
	}

	private IEnumerator RemoveMessageTargetCaptured(MessageTypes id) {
		yield return new WaitForSeconds(20);
		_dmessageItems.Remove((byte)id);
		ShowMessages();
	}

	private IEnumerator RemoveMessageTargetLost(MessageTypes id) {
		yield return new WaitForSeconds(2);
		_dmessageItems.Remove((byte)id);
		ShowMessages();
	}

	public UILabel lblText;
	private void ShowMessages() {
		// The label is rebuilt from the dictionary each time, one notice per line.
		lblText.text = string.Empty;
		foreach (KeyValuePair<byte, string> kvp in _dmessageItems) {
			lblText.text += kvp.Value + "\n";
		}
	}
}
