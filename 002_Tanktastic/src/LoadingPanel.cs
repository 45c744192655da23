// Loading screen: Close covers the screen, Open uncovers it, each then calls back.
using System;
using System.Collections;
using UnityEngine;

public class LoadingPanel : MonoBehaviour
{
	public float duration = 0.25f;
	public bool closed = true;

	public void Open(Action onDone)
	{
		StartCoroutine(Move(false, onDone));
	}

	public void Close(Action onDone)
	{
		StartCoroutine(Move(true, onDone));
	}

	IEnumerator Move(bool close, Action onDone)
	{
		if (close)
			closed = true;
		yield return new WaitForSeconds(duration);
		closed = close;
		if (onDone != null)
			onDone();
	}
}
