/*
 * Switches groups of mesh renderers between up to three detail levels by camera distance. Start
 * caps each entry's highest level by which renderer arrays are empty, hides every renderer, and
 * takes the entry's position from its first LOD0 renderer. Update then checks three entries per
 * frame in round robin, turning off the old level's renderers and on the new level's.
 */
using System;
using UnityEngine;

public class SimpleLOD : MonoBehaviour
{
    public enum LODLevel : byte
    {
        None = 0,
        First,
        Second,
        Third
    }

    [Serializable]
    public class MyLOD
    {
        public Vector3 position;
        public MeshRenderer[] Lod0Renderers;
        public MeshRenderer[] Lod1Renderers;
        public MeshRenderer[] Lod2Renderers;
        public SimpleLOD.LODLevel currentLodLevel;
        public int Lod1Distance = 50;
        public int Lod2Distance = 100;
        public LODLevel maxLodLevel = LODLevel.Third;
    }

	public MyLOD[] lods;

	private int _counter;

	protected void Start()
	{
		foreach (var lod in lods)
		{
			// Checks run from Lod2 down to Lod0 so the lowest empty array wins; an empty Lod1 with
			// a filled Lod2 still caps at First.
			if (lod.Lod2Renderers.Length == 0)
			{
				lod.maxLodLevel = LODLevel.Second;
			}

			if (lod.Lod1Renderers.Length == 0)
			{
				lod.maxLodLevel = LODLevel.First;
			}

			if (lod.Lod0Renderers.Length == 0)
			{
				lod.maxLodLevel = LODLevel.None;
			}

			// With currentLodLevel at its default None, these hidden renderers are switched on by
			// the first Update that reaches the entry.
			foreach (var n in lod.Lod0Renderers)
				n.enabled = false;
			foreach (var n in lod.Lod1Renderers)
				n.enabled = false;
			foreach (var n in lod.Lod2Renderers)
				n.enabled = false;

			if (lod.Lod0Renderers.Length > 0)
				lod.position = lod.Lod0Renderers[0].transform.position;
		}
	}

	protected void Update()
	{
		for (int i = 0; i < 3; i++)
		{
			var lod = lods[_counter];

			if (++_counter >= lods.Length)
				_counter = 0;

			var distance = Vector3.Distance(lod.position, TOD_Camera.cameraPos3D);
			// With the defaults 50 and 100, a distance of 30 gives First, 70 gives Second and 150
			// gives Third; a cap of Second turns that 150 into Second.
			var level = distance < lod.Lod1Distance
				? LODLevel.First
				: distance < lod.Lod2Distance ? LODLevel.Second : LODLevel.Third;

			// A cap of None leaves every renderer of the entry off, since no case enables anything
			// for None.
			if (level > lod.maxLodLevel)
			{
				level = lod.maxLodLevel;
			}

			if (lod.currentLodLevel == level)
				continue;
			
			switch (lod.currentLodLevel)
			{
				case LODLevel.First:
					foreach (var n in lod.Lod0Renderers)
						n.enabled = false;
					break;

				case LODLevel.Second:
					foreach (var n in lod.Lod1Renderers)
						n.enabled = false;
					break;

				case LODLevel.Third:
					foreach (var n in lod.Lod2Renderers)
						n.enabled = false;
					break;
			}
            
			switch (level)
			{
				case LODLevel.First:
					foreach (var n in lod.Lod0Renderers)
						n.enabled = true;
					break;

				case LODLevel.Second:
					foreach (var n in lod.Lod1Renderers)
						n.enabled = true;
					break;

				case LODLevel.Third:
					foreach (var n in lod.Lod2Renderers)
						n.enabled = true;
					break;
			}
            
			lod.currentLodLevel = level;
		}
	}
}
