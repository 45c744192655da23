/*
 * Swaps terrain splat materials by camera distance and sets cull distances for three camera
 * layers. With the saved terrain setting at 0, every splat gets the basic material and the
 * component removes itself. Otherwise Start records each splat's material and ground-plane centre.
 * Update then checks a quarter of the splats per frame in round robin, giving the advanced
 * material within distance and the basic one beyond.
 */
using UnityEngine;

public class TerrainSettings : MonoBehaviour
{
	public Material advancedMaterial;
	public Material basicMaterial;
	public MeshRenderer[] splats;

	public float distance = 100f;
    public float CloseView = 60f;
    public float NormalView = 150f;
    public float FarView = 250f;

	private Vector2[] positions;
	private bool[] flags;
	
	private Material[] materials;

	private int counter;

	private bool _close;

	protected void Start()
	{
		if (PlayerPrefs.GetInt("settings.graphics.terrain", 1) == 0)
		{
		    foreach (var splat in splats)
		    {
				splat.sharedMaterial = basicMaterial;
			}
			enabled = false;
		    Destroy(this);
		}
		else
		{
			positions = new Vector2[splats.Length];
			flags = new bool[splats.Length];
			materials = new Material[splats.Length];
		    for (int i = 0; i < splats.Length; i++)
		    {
				materials[i] = splats[i].sharedMaterial;
			    positions[i] = new Vector2(splats[i].bounds.center.x, splats[i].bounds.center.z);
				// Flags start true, so splats beyond distance switch to basic on their first check
				// while near ones keep their current material.
				flags[i] = true;
		    }
		}

		// This runs in both branches, so cull distances are set even when the component removes
		// itself.
		var camera = FindObjectOfType(typeof (TOD_Camera)) as TOD_Camera;
		
        // The array is edited and assigned back as a whole, which is how the camera picks up the
        // new distances for layers 26 to 28.
        var ranges = camera.camera.layerCullDistances;
        ranges[26] = CloseView;
        ranges[27] = NormalView;
        ranges[28] = FarView;
		camera.camera.layerCullDistances = ranges;
	}

	protected void Update()
	{
        if (splats == null || splats.Length == 0)
            return;

		// Example: 20 splats give 5 checks per frame, so each is rechecked every 4 frames; fewer
		// than 4 splats give 0 checks.
		for (int i = 0; i < splats.Length / 4; i++)
		{
			_close = Vector2.Distance(positions[counter], TOD_Camera.cameraPos2D) < distance;
				
		    if (_close && !flags[counter])
		    {
				splats[counter].sharedMaterial = materials[counter] = advancedMaterial;
				flags[counter] = true;
		    }
		    else if (!_close && flags[counter])
		    {
				splats[counter].sharedMaterial = materials[counter] = basicMaterial;
				flags[counter] = false;
		    }

		    if (++counter >= splats.Length)
				counter = 0;
		}
	}
}
