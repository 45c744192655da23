/*
 * Base for shader image effects: it builds the material from shader on first access and destroys
 * it on disable, so the next access rebuilds it. Start disables the component where image effects
 * or the shader are unsupported.
 */
using UnityEngine;

[AddComponentMenu("")]
public class PostProcessBase : MonoBehaviour {
	public Shader shader;
	private Material m_Material;
	
	protected Material material {
		get {
			if (m_Material == null) {
				m_Material = new Material (shader);
				m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
			return m_Material;
		}
	}
	
	protected void Start () {
		if (!SystemInfo.supportsImageEffects) {
			enabled = false;
			return;
		}
		
		if (!shader || !shader.isSupported) {
			enabled = false;
		}
	}
	
	protected void OnDisable () {
		if (m_Material) {
			DestroyImmediate(m_Material);
		}
	}
}
