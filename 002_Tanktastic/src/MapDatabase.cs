/*
 * A ScriptableObject asset that holds one map's data: a viewpoint spawner, day and night time
 * values, spawner lists for deathmatch and for each of two teams, two base coordinates and bonus
 * spawn positions. Its lists start empty, not null.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapDatabase : ScriptableObject
{
    public Spawner beautifulView            = new Spawner();
    public float dayTime                    = 12.0f;
    public float nightTime                  = 1.0f;

    public List<Spawner> deathmatchSpawners = new List<Spawner>();

    public List<Spawner> firstTeamSpawners     = new List<Spawner>();
    public List<Spawner> secondTeamSpawners = new List<Spawner>();

    public Vector3 firstBaseCoordinates     = Vector3.zero;
    public Vector3 secondBaseCoordinates    = Vector3.zero;

    public List<Vector3> bonusSpawners      = new List<Vector3>();
}
