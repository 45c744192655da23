/*
 * Loads the "DefenceDatabase" asset from Resources on first use and caches it in a static field.
 * Static lookups find a species' entry and return the defence value of the stored body or turret
 * triangle nearest a hit point. GetAbout returns an entry, appending an empty one when the species
 * is absent. A missing asset or list gives 0 or null after a log message.
 */
using UnityEngine;
using System.Collections.Generic;
using static GameData.Vehicles;

[System.Serializable]
public class DefenceDatabase : ScriptableObject
{
	static DefenceDatabase _Instance;
	
	public List<DefenceInfo> defInfo;
	
	static DefenceDatabase Instance
	{
		get
		{
			if (_Instance == null)
				_Instance = Resources.Load("DefenceDatabase", typeof(DefenceDatabase)) as DefenceDatabase;
			return _Instance;
		}
	}
	
	[System.Serializable]
	public class DefenceInfo
	{
		public Species species;
		public Vector3[] bodyTrianglePositions;
		public int[] bodyTriangleDefence;
		public Vector3[] turretTrianglePositions;
		public int[] turretTriangleDefence;
		
		public DefenceInfo(Species species)
		{
			this.species = species;
		}
	}

	public static int GetTriangleValue(int species, bool hitTurret, Vector3[] trVerts, bool logSuspicious = false)
	{
		// Averaging the three vertices gives the triangle's centroid, so trVerts needs at least
		// three elements.
		return GetTriangleValue((Species)species, hitTurret, (trVerts[0] + trVerts[1] + trVerts[2]) / 3f, logSuspicious);
	}

	public static int GetTriangleValue(int species, bool hitTurret, Vector3 trPos, bool logSuspicious = false)
	{
		return GetTriangleValue((Species)species, hitTurret, trPos, logSuspicious); 
	}
	
	public static int GetTriangleValue(Species species, bool hitTurret, Vector3 trPos, bool logSuspicious = false)
	{
		if (Instance == null || Instance.defInfo == null)
		{
			Debug.Log("Smth wrong in Defence Database");
			return 0;
		}
		
		//Main code 
		DefenceInfo di = Instance.defInfo.Find(delegate (DefenceInfo di2) { return di2.species == species;});
		if (di == null)
			return 0;
			
		// Defences and positions are parallel arrays: the index found among positions is used in
		// defences, so triDef must be at least as long as triPos.
		int[] triDef = hitTurret? di.turretTriangleDefence : di.bodyTriangleDefence;
		Vector3[] triPos = hitTurret? di.turretTrianglePositions : di.bodyTrianglePositions;
		
		//to be sure in correct work of code
		if (triDef == null || triPos == null || triDef.Length == 0 || triPos.Length == 0)
			return 0;
		
		//find nearest triangle
		int nearestInd = 0;
		// The strict comparison keeps the first of equally near triangles: distances 0.5, 0.2, 0.2
		// select index 1.
		float oldDistance = float.MaxValue;
		for (short i = 0; i < triPos.Length; i++)
		{
			float newDist = Vector3.Distance(triPos[i], trPos);
			if (newDist < oldDistance)
			{
				oldDistance = newDist;
				nearestInd = i;
			}
		}
		
		//case when we hit that vehicle but didnt hit any etornal triangle
		if (logSuspicious && oldDistance > 0.1f)
			Debug.Log("Suspicious value: " + oldDistance);
		
		return triDef[nearestInd];
	}
	
	public static DefenceInfo GetAbout(Species species)
	{
		if (Instance == null || Instance.defInfo == null)
		{
			Debug.Log("Smth wrong in Defence Database");
			return null;
		}
		
		DefenceInfo di = Instance.defInfo.Find(delegate (DefenceInfo di2) { return di2.species == species;});
		if (di == null)
		{
			// The new entry's arrays are null, so GetTriangleValue returns 0 for this species
			// until they are filled.
			di = new DefenceInfo(species);
			Instance.defInfo.Add(di);
		}
			
		return di;
	}
	
	public static DefenceInfo GetAbout(byte species)
	{
		return GetAbout((Species)species);
	}
	
	public static DefenceInfo GetAbout(int species)
	{
		return GetAbout((Species)species);
	}
}
