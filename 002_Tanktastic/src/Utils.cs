// Helper class: input validation, rounding, and the object pools behind Spawn/Despawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Utils
{
	public static bool isEmailValid(string email)
	{
		return email != null && email.Length <= 64 && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}

	// Account and room names (the default room name is "Room <n>"): 3 to 16 letters, digits, inner spaces, '_', '-' or '.'.
	public static bool isUsernameValid(string name)
	{
		return IsName(name, 3, 16, " _-.");
	}

	public static bool isPasswordValid(string password)
	{
		if (password == null || password.Length < 6 || password.Length > 32)
			return false;
		foreach (char c in password)
			if (char.IsWhiteSpace(c) || char.IsControl(c))
				return false;
		return true;
	}

	public static bool IsClanNameValid(string name)
	{
		return IsName(name, 3, 24, " _-.");
	}

	// The clan tag shown as "[TAG] name": 3 or 4 letters or digits, any case (it is sent upper-cased).
	public static bool IsClanShortNameValid(string code)
	{
		return IsName(code, 3, 4, "");
	}

	static bool IsName(string name, int min, int max, string extra)
	{
		if (name == null || name.Length < min || name.Length > max)
			return false;
		foreach (char c in name)
			if (!char.IsLetterOrDigit(c) && extra.IndexOf(c) < 0)
				return false;
		return name.Trim().Length == name.Length;
	}

	// e.g. 1234 -> 1200, 56.7 -> 57, 5.3 -> 5.
	public static int Round2SignificantInt(float value)
	{
		if (value == 0)
			return 0;
		double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) - 1);
		return (int)Math.Round(Math.Round(value / scale) * scale);
	}

	// No address database is shipped, so every address is of unknown country ("--", as a new Profile has).
	public static Country GetCountry(string ip)
	{
		return new Country("--", "Unknown");
	}

	// Pools ("Ammo", "Particles", "Misc", "Crate", "Sounds"): a despawned instance is deactivated and reused by the next Spawn of the same prefab.
	static readonly Dictionary<string, List<PoolItem>> free = new Dictionary<string, List<PoolItem>>();

	public static Transform Spawn(string pool, string prefabName, Vector3 pos, Quaternion rot)
	{
		string key = pool + "/" + prefabName;
		List<PoolItem> list;
		if (!free.TryGetValue(key, out list))
			free[key] = list = new List<PoolItem>();
		list.RemoveAll(e => e == null);
		PoolItem item;
		if (list.Count > 0) {
			item = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		} else {
			GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(key));
			go.name = prefabName;
			item = go.AddComponent<PoolItem>();
			item.key = key;
		}
		Transform instance = item.transform;
		instance.position = pos;
		instance.rotation = rot;
		item.spawned = true;
		item.count++;
		instance.gameObject.SetActive(true);
		instance.SendMessage("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
		return instance;
	}

	public static void Despawn(Transform instance, float delay = 0f)
	{
		PoolItem item = instance == null ? null : instance.GetComponent<PoolItem>();
		if (item == null || !item.spawned)
			return;
		if (delay > 0) {
			item.StartCoroutine(DespawnLater(item, delay, item.count));
			return;
		}
		item.spawned = false;
		instance.SendMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
		instance.gameObject.SetActive(false);
		free[item.key].Add(item);
	}

	// A delayed despawn is dropped if the instance was despawned (and maybe spawned again) meanwhile.
	static IEnumerator DespawnLater(PoolItem item, float delay, int count)
	{
		yield return new WaitForSeconds(delay);
		if (item.count == count)
			Despawn(item.transform);
	}

	class PoolItem : MonoBehaviour
	{
		public string key;
		public bool spawned;
		public int count;
	}
}
