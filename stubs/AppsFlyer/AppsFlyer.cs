// Stand-in for the AppsFlyer SDK: logs the calls it is given.
using UnityEngine;

public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key) {
		Debug.Log("[AppsFlyer] setAppsFlyerKey " + key);
	}

	public static void trackAppLaunch() {
		Debug.Log("[AppsFlyer] trackAppLaunch");
	}

	public static void setCustomerUserID(string id) {
		Debug.Log("[AppsFlyer] setCustomerUserID " + id);
	}
}
