using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public enum CollisionSound : byte
	{
		Stone,
		Metal
	}

    /// <summary>
    /// A per-frame report. Distance is taken against the camera position at the moment of
    /// reporting.
    /// </summary>
    private struct Huy
    {
        public string name;
        public Vector3 position;
        public float distance;
        public float rpm;
    }
    
    private static List<Huy> huys = new List<Huy>();

    private static AudioSource engineIdle;
	private static Transform engineIdlexform;

	private static AudioSource[] enginerunningArray;
	private static Transform[] enginerunningxformArray;

	/// <summary>
	/// Reports are cleared every Update, so a tank must call this each frame to stay audible.
	/// </summary>
	public static void TrackTankEnginePosition(Vector3 position, float averageRPM, string name)
	{
	    huys.Add(new Huy()
	    {
	        name = name,
	        position = position,
	        distance = Vector3.Distance(position, TOD_Camera.cameraPos3D),
	        rpm = averageRPM
	    });
	}

	public static void PlayCollision(Vector3 position, CollisionSound sound)
	{
	}

    private int HuyComparison(Huy huy1, Huy huy2)
    {
        return huy1.distance.CompareTo(huy2.distance);
    }

    protected void Start()
    {
		// Unused sources are parked 10000 units up, out of earshot.
		engineIdlexform = Utils.Spawn("Sounds", "Engine01", Vector3.up * 10000f, Quaternion.identity);
		engineIdle = engineIdlexform.audio;
        
		enginerunningxformArray = new Transform[3];
		enginerunningArray = new AudioSource[3];

		for (int i = 0; i < enginerunningArray.Length; i++)
		{
			var enginerunningtr = Utils.Spawn("Sounds", "Engine02", Vector3.up * 10000f, Quaternion.identity);

			enginerunningxformArray[i] = enginerunningtr;
			enginerunningArray[i] = enginerunningtr.audio;
		}
    }

	protected void Update()
	{
        huys.Sort(HuyComparison);

	    // The idle loop follows the nearest tank, and the three running loops follow the three
	    // nearest.
	    engineIdlexform.position = huys.Count == 0 ? Vector3.up * 10000f : huys[0].position;

        for (int i = 0; i < 3; i++)
        {
            if (i >= huys.Count)
            {
				enginerunningxformArray[i].position = Vector3.up * 10000f;
    	        enginerunningArray[i].pitch = 1f;
    	        continue;
            }
            
            enginerunningxformArray[i].position = huys[i].position;
            // Pitch scales with rpm up to 600. For example, 300 rpm gives 0.5, and 600 or more
            // gives 1.
            enginerunningArray[i].pitch = Mathf.Clamp01(huys[i].rpm / 600f);
        }

        huys.Clear();
	}
}
