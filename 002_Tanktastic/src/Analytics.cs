using UnityEngine;

/// <summary>
/// Static wrapper over the analytics SDKs. The event methods do not check that Init has run.
/// </summary>
public static class Analytics {
    private static bool firstLaunch = true;

    public static void Init()
    {
        // The static flag lives for the whole run, so every call after the first returns here and
        // the launch is tracked only once.
        if (!firstLaunch) return;
        // The flag is cleared before any SDK call, so if setup throws, later calls still skip it.
        firstLaunch = false;

        Debug.Log("Analytics Init");

        //Appsflyer init
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.trackAppLaunch();

        //Tapjoy init
        TapjoyPlugin.RequestTapjoyConnect(
            "YOUR_TAPJOY_APP_ID",
            "YOUR_TAPJOY_SECRET_KEY");

    }

    //Add login user event
    public static void Login(string userId)
    {
        //Login with Google Analytics 
        GA.SettingsGA.SetCustomUserID(userId);

        //Login with AppsFlyer
        AppsFlyer.setCustomerUserID(userId);
    }

    //Add kill event
    public static void Kill(string killer, string victim, Vector3 position)
    {
        //Design event 
        GA.API.Design.NewEvent(
            string.Format("Kill:{0}:{1}", killer, victim),
            position);
    }

    //Add purchase event of unit
    public static void PurchaseUnit(string unitType)
    {
        //Design event
        GA.API.Design.NewEvent(string.Format("Purchase:Unit:{0}", unitType));
    }

    //Add purchase event of unit upgrade
    public static void PurchaseUpgrade(string unitType, string upgrade)
    {
        //Design event
        GA.API.Design.NewEvent(string.Format("Purchase:Upgrade:{0}:{1}", unitType, upgrade));
    }

    //Add purchase event of unit camouflage
    public static void PurchaseCamouflage(string unitType, string camouflage)
    {
        //Design event
        GA.API.Design.NewEvent(string.Format("Purchase:Camouflage:{0}:{1}", unitType, camouflage));
    }

    //Add free coins event
    public static void FreeCoins(string type)
    {
        //Design event
        GA.API.Design.NewEvent(string.Format("FreeCoins:{0}", type));
    }

	public static void RateUs (string type)
	{
		// The type becomes the last colon-separated part, e.g. "Later" gives
		// "Rate:GooglePlay:Later".
		GA.API.Design.NewEvent(string.Format("Rate:GooglePlay:{0}", type));
	}

    //Add Purchase coins event
    public static void PurchaseCoins(string sku, int amount)
    {
        //Business event
        GA.API.Business.NewEvent(string.Format("Purchase:Coins:{0}", sku), "USD", amount);
    }

    //Add Purchase premium presets event
    public static void PurchasePremium(string sku, int amount)
    {
        //Business event
        GA.API.Business.NewEvent(string.Format("Purchase:Premium:{0}", sku), "USD", amount);
    }
}
