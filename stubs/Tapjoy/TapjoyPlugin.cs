// Stand-in for the Tapjoy plug-in: logs the calls it is given; no offer wall is shown.
using UnityEngine;

public static class TapjoyPlugin
{
	public static void RequestTapjoyConnect(string appID, string secretKey) {
		Debug.Log("[Tapjoy] RequestTapjoyConnect " + appID);
	}

	public static void SetUserID(string userID) {
		Debug.Log("[Tapjoy] SetUserID " + userID);
	}

	public static void ShowOffers() {
		Debug.Log("[Tapjoy] ShowOffers");
	}
}
