/*
 * Plays the animation after a random 0–3 second delay, then removes this component.
 */
using UnityEngine;
using System.Collections;

public class Pumpjack : MonoBehaviour {
	IEnumerator Start()
	{
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 3f));
		animation.Play();
		Destroy(this);
	}
}
