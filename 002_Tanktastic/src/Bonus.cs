// Bonus crate on the battlefield: its kind names the prefab in pool "Crate", its id is the server's.
using UnityEngine;

public class Bonus : MonoBehaviour {
	public enum Type : byte {
		Health,
		Ammo,
		Silver
	}

	public ulong id;
}
