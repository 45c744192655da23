/*
 * MapData is a component that keeps a MapDatabase reference and foldout flags hidden from the
 * Inspector. Spawner is a serializable pairing of a position with a rotation.
 */
using UnityEngine;

/// <summary>
/// Makes this component's Unity callbacks run in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode]
public class MapData : MonoBehaviour
{
    
    [HideInInspector]
    public MapDatabase currentDatabase;

    [HideInInspector]
    public bool spawnersFoldout;
    [HideInInspector]
    public bool bonusFoldout;
    
    [HideInInspector]
    public bool deathmatchFoldout;

    [HideInInspector]
    public bool firstTeamFoldout;
    [HideInInspector]
    public bool secondTeamFoldout;
}

[System.Serializable]
public class Spawner
{
    public Vector3 position = Vector3.zero;
    public Quaternion rotation = Quaternion.identity;

    /// <summary>
    /// With no arguments, the spawner keeps its defaults: zero position and identity rotation.
    /// </summary>
    public Spawner() { }
    public Spawner(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
    }
}
