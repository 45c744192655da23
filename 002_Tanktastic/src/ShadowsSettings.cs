/*
 * Sets day and night shadow strength to zero when the saved shadows setting is 0, then removes
 * itself.
 */
using UnityEngine;

public class ShadowsSettings : MonoBehaviour
{
	public TOD_Sky sky;
	
	protected void Start()
	{
	    byte shadowsId = (byte)PlayerPrefs.GetInt("settings.graphics.shadows", 1);
	    if (shadowsId == 0)
	    {
            sky.Day.ShadowStrength = 0f;
            sky.Night.ShadowStrength = 0f;
	    }

		Destroy(this);
	}
}
