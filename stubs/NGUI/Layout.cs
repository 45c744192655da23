// Stand-in for NGUI's layout helpers (UIScrollView, UIGrid, SpringPanel, UIAnchor, UIStretch, UIRoot, UIViewport): they keep their values; no layout is run, only SpringPanel moves its panel.
using UnityEngine;

public class UIScrollView : MonoBehaviour {
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public void ResetPosition() { }
}

public class UIGrid : MonoBehaviour {
	public void Reposition() { }
}

public class SpringPanel : MonoBehaviour {
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength) {
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	// Moves the panel toward target (its clipping offset follows) and turns itself off on arrival.
	protected void Update() {
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((after - target).sqrMagnitude < 0.01f) {
			after = target;
			enabled = false;
		}
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - (after.x - before.x), panel.clipOffset.y - (after.y - before.y));
	}
}

public class UIAnchor : MonoBehaviour {
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Camera uiCamera;
	public Side side = Side.Center;
	public Vector2 relativeOffset;
}

public class UIStretch : MonoBehaviour {
	public Camera uiCamera;
	public Vector2 relativeSize = new Vector2(1f, 1f);
}

public class UIRoot : MonoBehaviour {
	public int manualHeight = 720;

	public int activeHeight {
		get { return manualHeight; }
	}

	public float pixelSizeAdjustment {
		get { return (float)activeHeight / Screen.height; }
	}

	public static float GetPixelSizeAdjustment(GameObject go) {
		UIRoot root = NGUITools.FindInParents<UIRoot>(go);
		return root != null ? root.pixelSizeAdjustment : 1f;
	}
}

public class UIViewport : MonoBehaviour {
	public float fullSize = 1f;
}
