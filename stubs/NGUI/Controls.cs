// Stand-in for NGUI's controls (UIButton, UIEventTrigger, UIInput, UIToggle, UISlider, UIPopupList, UITextList): they keep their values, buttons run their onClick lists when clicked, popup lists their onChange lists when their value changes, and triggers hold their onClick (and onPress/onRelease) lists; no input is read.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;
	bool mOn = true;

	// As NGUI, the button's state is its collider's; without one it is kept here.
	public bool isEnabled {
		get {
			if (!enabled) return false;
			Collider2D c2 = GetComponent<Collider2D>();
			if (c2 != null) return c2.enabled;
			Collider c = GetComponent<Collider>();
			if (c != null) return c.enabled;
			return mOn;
		}
		set {
			mOn = value;
			Collider2D c2 = GetComponent<Collider2D>();
			if (c2 != null) { c2.enabled = value; return; }
			Collider c = GetComponent<Collider>();
			if (c != null) c.enabled = value;
		}
	}

	protected void OnClick() {
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

public class UIEventTrigger : MonoBehaviour {
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
}

public class UIInput : MonoBehaviour {
	string mValue = "";

	public string value {
		get { return mValue; }
		set { mValue = value ?? ""; }
	}
}

public class UIToggle : MonoBehaviour {
	public bool value;
}

public class UISlider : MonoBehaviour {
	// The game's slider foregrounds are sprites (it casts them to UISprite).
	[SerializeField] UISprite mFG;
	float mValue = 1f;

	public UIWidget foregroundWidget {
		get { return mFG; }
		set { mFG = value as UISprite; }
	}

	public float value {
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}

	public float sliderValue {
		get { return value; }
		set { this.value = value; }
	}
}

public class UIPopupList : MonoBehaviour {
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	// As NGUI, a new value runs the onChange list.
	public string value {
		get { return mSelectedItem; }
		set {
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UITextList : MonoBehaviour {
	public UILabel textLabel;
	public int paragraphHistory = 100;
	List<string> mLines = new List<string>();

	public void Add(string text) {
		mLines.Add(text);
		if (mLines.Count > paragraphHistory) mLines.RemoveAt(0);
		Show();
	}

	public void Clear() {
		mLines.Clear();
		Show();
	}

	void Show() {
		if (textLabel == null) textLabel = GetComponent<UILabel>();
		if (textLabel != null) textLabel.text = string.Join("\n", mLines);
	}
}
