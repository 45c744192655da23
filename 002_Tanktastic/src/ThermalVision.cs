/*
 * Full-screen thermal effect that renders each frame through a material fed a thermal texture, and
 * mirrors its on/off state in the static Enabled flag. Enabling it switches off NightVision and
 * looks up its shader; enabling and disabling both raise OnSwitch with the new state.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class ThermalVision : PostProcessBase {
	public Texture2D thermalTex;

	public static ThermalVision Instance;
	public static Boolean Enabled = false;

    public static event Action<bool> OnSwitch;

    protected void Awake () {
    	Enabled = false;
        
    	Instance = this;
        // Clears every subscriber, so handlers must be added after this Awake to receive switches.
        OnSwitch = null;
		material.SetTexture("_ThermalTex", thermalTex);
	}
	
    protected void OnEnable()
    {
        Enabled = true;

        NightVision.Instance.enabled = false;
        
        shader = Shader.Find("Tanktastic/Thermal Vision");

		if(OnSwitch != null) {
			OnSwitch (Enabled);
		}
    }

    protected void OnDisable()
    {
		Enabled = false;

        if (OnSwitch != null)
        {
            OnSwitch(Enabled);
        }
    }

	protected void OnDestroy() {
		Enabled = false;

		Instance = null;
	}
	
	protected void OnRenderImage (RenderTexture source, RenderTexture destination) {
		material.SetTexture("_ThermalTex", thermalTex);

		Graphics.Blit(source, destination, material);
	}
}
