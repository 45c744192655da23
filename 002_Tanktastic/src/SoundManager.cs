/*
 * Moves a few engine sound sources to the reported engines nearest the camera. Callers queue a
 * report through TrackTankEnginePosition, with its distance to the camera taken at call time.
 * Update sorts the reports by distance, puts the idle source on the nearest and the three running
 * sources on the three nearest with pitch from rpm. It then clears the list, so each Update uses
 * only reports queued since the previous one.
 */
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

    private struct EngineReport
    {
        public string name;
        public Vector3 position;
        public float distance;
        public float rpm;
    }
    
    /// <summary>
    /// Static, so reports from all callers share one list.
    /// </summary>
    private static List<EngineReport> engineReports = new List<EngineReport>();

    private static AudioSource engineIdle;
	private static Transform engineIdlexform;

	private static AudioSource[] enginerunningArray;
	private static Transform[] enginerunningxformArray;

	public static void TrackTankEnginePosition(Vector3 position, float averageRPM, string name)
	{
	    engineReports.Add(new EngineReport()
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

    private int DistanceComparison(EngineReport report1, EngineReport report2)
    {
        return report1.distance.CompareTo(report2.distance);
    }

    protected void Start()
    {
		// Unused sources are parked 10000 units up, the same spot Update sends them to when there
		// are too few reports.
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
        engineReports.Sort(DistanceComparison);

	    engineIdlexform.position = engineReports.Count == 0 ? Vector3.up * 10000f : engineReports[0].position;

        for (int i = 0; i < 3; i++)
        {
            if (i >= engineReports.Count)
            {
				// A slot without a report is parked away and reset to pitch 1.
				enginerunningxformArray[i].position = Vector3.up * 10000f;
    	        enginerunningArray[i].pitch = 1f;
    	        continue;
            }
            
            enginerunningxformArray[i].position = engineReports[i].position;
            // Pitch grows linearly with rpm and is capped at 1: rpm 300 gives 0.5, rpm 900 gives
            // 1.
            enginerunningArray[i].pitch = Mathf.Clamp01(engineReports[i].rpm / 600f);
        }

        engineReports.Clear();
	}
}
