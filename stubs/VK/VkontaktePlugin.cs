// Stand-in for the VK (VKontakte) sign-in plugin for Android, the Java class galletix.libs.VkontaktePlugin reached through
// AndroidJavaClass: it answers authorize through UnitySendMessage with access denied. Only a test's own call (Grant, internal to the
// stand-ins and the tests) makes the next authorize answer with an access token and a user id.
using com.unity3d.player;

namespace galletix.libs
{
	public static class VkontaktePlugin
	{
		static string receiver;
		static string grantedToken, grantedUserId;

		public static void initialize(string appId, string objectName) {
			receiver = objectName;
		}

		public static void authorize(string scope) {
			if (grantedToken == null) {
				UnityPlayer.UnitySendMessage(receiver, "onAccessDenied", "access denied");
				return;
			}
			UnityPlayer.UnitySendMessage(receiver, "onReceiveNewAccessToken", grantedToken);
			UnityPlayer.UnitySendMessage(receiver, "onReceiveNewToken", grantedUserId);
			grantedToken = grantedUserId = null;
		}

		// The user signs in: the next authorize answers with this token and user id.
		internal static void Grant(string accessToken, string userId) {
			grantedToken = accessToken;
			grantedUserId = userId;
		}
	}
}
