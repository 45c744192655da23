/*
 * On load, a saved sky setting of 0 turns on the weather with no clouds or fading, then this
 * component removes itself.
 */
using UnityEngine;

public class CloudsSettings : MonoBehaviour 
{
  public TOD_Weather weather;
  
  protected void Awake()
  {
    // An unset preference reads as 1, which matches no case, so the weather is left as set up in
    // the scene.
    switch ((byte)PlayerPrefs.GetInt("settings.graphics.skys", 1))
    {
      case 0: // Low.
        weather.enabled = true;
        weather.Clouds = TOD_Weather.CloudType.None;
        weather.FadeTime = 0f;
        break;
    }
    Destroy(this); // Don't need to hang around.
  }
}
