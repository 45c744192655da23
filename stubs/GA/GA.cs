// Stand-in for the GameAnalytics SDK: logs the user id and events it is given.
using UnityEngine;

namespace GA
{
	public static class SettingsGA
	{
		public static void SetCustomUserID(string customID) {
			Debug.Log("[GA] SetCustomUserID " + customID);
		}
	}

	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName) {
				Debug.Log("[GA] Design " + eventName);
			}

			public static void NewEvent(string eventName, Vector3 position) {
				Debug.Log("[GA] Design " + eventName + " at " + position);
			}
		}

		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount) {
				Debug.Log("[GA] Business " + eventName + " " + amount + " " + currency);
			}
		}
	}
}
