// Stand-in for NGUI's tweens (UITweener, TweenColor, TweenScale, TweenPosition, TweenRotation, UIPlayTween): an enabled tween runs in its own Update over its duration, then calls its finish targets; a clicked UIPlayTween plays its target's tweens.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;
	float mFactor;
	float mDirection = 1f;

	/// <summary>
	/// Sample receives the raw linear factor in this stub, unlike NGUI's UITweener, which first
	/// passes it through the tween's animation curve.
	/// </summary>
	protected abstract void Sample(float factor);

	// A tween that a scene's widget holds for its button to play is saved disabled; a placeholder's is too.
	protected void Awake() {
		if (gameObject.placeholder) enabled = false;
	}

	public void Play() { Play(true); }

	public void Play(bool forward) {
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void ResetToBeginning() {
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor);
	}

	protected void Update() {
		mFactor += duration > 0f ? mDirection * Time.deltaTime / duration : mDirection;
		if (style == Style.Loop) {
			mFactor -= Mathf.Floor(mFactor);
		} else if (style == Style.PingPong) {
			if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -mDirection; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
		} else if (mFactor >= 1f || mFactor <= 0f) {
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor);
			enabled = false;
			EventDelegate.Execute(onFinished);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, SendMessageOptions.DontRequireReceiver);
			return;
		}
		Sample(mFactor);
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void Sample(float factor) {
		UIWidget w = GetComponent<UIWidget>();
		// Only a UIWidget is tinted in this stub, unlike NGUI's TweenColor, which can also colour
		// a Light or a renderer's material.
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample(float factor) {
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor) {
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}

public class TweenRotation : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor) {
		transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
	}
}

public class UIPlayTween : MonoBehaviour {
	public GameObject tweenTarget;

	void OnClick() {
		foreach (UITweener tween in tweenTarget.GetComponents<UITweener>()) tween.Play(true);
	}
}
