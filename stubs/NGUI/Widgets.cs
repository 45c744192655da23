// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIFont, UIAtlas): they keep their values; nothing is drawn.
using UnityEngine;

public class UIRect : MonoBehaviour {
	public class AnchorPoint {
		public Transform target;
		public float relative;
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public UIRect parent {
		get {
			for (Transform t = transform.parent; t != null; t = t.parent) {
				UIRect r = t.GetComponent<UIRect>();
				if (r != null) return r;
			}
			return null;
		}
	}
}

public class UIWidget : UIRect {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int depth;
	public int width = 100;
	public int height = 100;

	/// <summary>
	/// Does nothing in this stub; NGUI fits the widget's box collider to the widget's size.
	/// </summary>
	public void ResizeCollider() { }
}

public class UILabel : UIWidget {
	string mText = "";
	public UIFont bitmapFont;
	public int fontSize = 16;

	public string text {
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public UIFont font {
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}
}

public class UISprite : UIWidget {
	public UIAtlas atlas;
	public string spriteName;
	float mFill = 1f;

	public float fillAmount {
		get { return mFill; }
		set { mFill = Mathf.Clamp01(value); }
	}
}

public class UITexture : UIWidget {
	public Material material;
}

public class UIPanel : UIRect {
	public Vector2 clipOffset;
	public Vector4 clipRange;
}

public class UIFont : MonoBehaviour { }

public class UIAtlas : MonoBehaviour { }
