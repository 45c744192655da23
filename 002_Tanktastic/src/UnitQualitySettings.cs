/*
 * Picks the renderer's material from the saved unit graphics setting once on wake, then removes
 * itself.
 */
using UnityEngine;

public class UnitQualitySettings : MonoBehaviour
{
    public Material advancedMat, basicMat;
    public Renderer rend;

    // Use this for initialization
    protected void Awake()
    {
        // If the setting is missing, it defaults to 1, the advanced material.
        byte unitQuality = (byte)PlayerPrefs.GetInt("settings.graphics.units", 1); //1-advanced; other - basic
        rend.material = unitQuality == 1 ? advancedMat : basicMat;

        Destroy(this);
    }
}
