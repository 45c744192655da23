/*
 * Connects a Unity game to an Android Java plugin for VK login. Initialize creates a hidden,
 * persistent GameObject named "VKManager" and passes that name to the plugin, which calls back the
 * methods below on that object. The callbacks store the user id and token in static fields and
 * raise static events, so Initialize should run before Authorize.
 */
using UnityEngine;

public class VKManager : MonoBehaviour
{
    private static VKManager _instance;

    public static string userId = string.Empty;
    public static string accessToken = string.Empty;

    public static event System.Action<string> OnReceiveNewToken;
    public static event System.Action<string> OnAccessDenied;
    public static event System.Action<string> OnCaptchaError;
    public static event System.Action<string> OnTokenExpired;

    #region Public functions

    public static void Initialize(string appId)
    {
        // Later calls return early, so only one object exists and the plugin is initialized once.
        if (_instance != null)
            return;
        _instance = new GameObject("VKManager").AddComponent<VKManager>();
        _instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
        // Keeps the callback target alive across scene loads.
        DontDestroyOnLoad(_instance.gameObject);

        using (AndroidJavaClass cls = new AndroidJavaClass("galletix.libs.VkontaktePlugin"))
        {
            cls.CallStatic("initialize", appId, "VKManager");
        }
    }

    public static void Authorize(string scope)
    {
        using (AndroidJavaClass cls = new AndroidJavaClass("galletix.libs.VkontaktePlugin"))
        {
            cls.CallStatic("authorize", scope);
        }
    }

    #endregion

    #region JAVA Callbacks

    protected void onReceiveNewAccessToken(string token)
    {
        // Only stores the token and raises no event.
        accessToken = token;
    }

    protected void onReceiveNewToken(string id)
    {
        userId = id;

        // Raises the event with the stored user id, not the token.
        if (OnReceiveNewToken != null)
        {
            OnReceiveNewToken(id);
        }
    }

    protected void onAccessDenied(string error)
    {
        if (OnAccessDenied != null)
        {
            OnAccessDenied(error);
        }
    }

    protected void onCaptchaError(string error)
    {
        if (OnCaptchaError != null)
        {
            OnCaptchaError(error);
        }
    }

    protected void onTokenExpired(string error)
    {
        if (OnTokenExpired != null)
        {
            OnTokenExpired(error);
        }
    }

    #endregion
}
