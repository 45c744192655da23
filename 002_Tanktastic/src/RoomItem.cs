/*
 * Attaches a ServerInstance reference to a game object, with no logic.
 */
using UnityEngine;
using Tanktastic;

public class RoomItem : MonoBehaviour
{
	public ServerInstance serverInstance;
}
