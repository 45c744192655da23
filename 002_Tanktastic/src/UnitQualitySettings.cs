using UnityEngine;

public class UnitQualitySettings : MonoBehaviour
{
    public Material advancedMat, basicMat;
    public Renderer rend;

    // Use this for initialization
    protected void Awake()
    {
        byte skyQuality = (byte)PlayerPrefs.GetInt("settings.graphics.skys", 1); //1-advanced; other - basic
        rend.material = skyQuality == 1 ? advancedMat : basicMat;

        // Removes this component once the material has been chosen.
        Destroy(this);
    }
}
