// Stand-in for the HUDText add-on's UIFollowTarget: keeps the unit it labels; it draws while it has a target.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
	public MonoBehaviour targetUnitGameLogic;
	public bool npc;
	public byte team;

	public bool isDraw {
		get { return target != null; }
	}
}
