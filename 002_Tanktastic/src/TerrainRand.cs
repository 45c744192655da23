/*
 * Holds scatter settings, namely prefabs, count, rotation and scale ranges and bounds, with no
 * behaviour of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainRand : MonoBehaviour
{
	public int prefabsCount;

	public GameObject[] prefabs = new GameObject[0];
	
	public int count = 1000;
	
	public Vector3 randomRotation = Vector3.zero;
	
	public Vector2 randomScale = Vector2.zero;
	
	public Bounds bounds = new Bounds();
}
