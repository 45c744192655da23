// World-map asset: Resources/World, the static data of the 24 regions by index.
using System.Collections.Generic;
using UnityEngine;

public class WorldDatabase : ScriptableObject {
	public List<WorldManager.Region> regions = new List<WorldManager.Region>();
}
