// Stand-in for the USpeak voice chat and its uLink sender: no voice is recorded or played, so nobody talks.
using System.Collections.Generic;

public class USpeaker : uLink.MonoBehaviour
{
	public static List<USpeaker> USpeakerList = new List<USpeaker>();

	public bool IsTalking {
		get { return false; }
	}

	protected void Awake() {
		USpeakerList.Add(this);
	}

	protected void OnDestroy() {
		USpeakerList.Remove(this);
	}
}

public static class ULinkNetworkUSpeakSender
{
	public static void Switch(bool on) { }
}
