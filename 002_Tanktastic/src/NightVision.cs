/*
 * Full-screen night vision effect: each rendered frame is blitted through a material whose
 * brighten factor and tint are refreshed from the public fields, so inspector changes show at
 * once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class NightVision : PostProcessBase {
	public static NightVision Instance;
	public float brightenFactor = 12;
	public Color visionColor = Color.green;
	
	void Awake () {
		Instance = this;

		material.SetFloat("_BrightenFactor", brightenFactor);
		material.SetColor("_VisionColor", visionColor);
	}
	
	void OnEnable () {
		// Switches off thermal vision, whose own OnEnable switches this effect off in the same
		// way.
		ThermalVision.Instance.enabled = false;
		shader = Shader.Find ("Tanktastic/Night Vision");
	}
	
	void OnDisable () {

	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		material.SetFloat("_BrightenFactor", brightenFactor);
		material.SetColor("_VisionColor", visionColor);

		Graphics.Blit(source, destination, material);
	}
}
