// AI unit (bot): its health, team and the guns its behaviour tree fires.
using UnityEngine;

public class NPC : MonoBehaviour {
	public float health = 100f;
	public byte team;
	public WeaponController secondaryWeapon;
	public WeaponController tertiaryWeapon;
}
