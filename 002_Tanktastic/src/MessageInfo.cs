// Message box component on "Scripts": timed info/error/warning messages and the "please wait" block.
using UnityEngine;

public class MessageInfo : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it is null until this component has woken; if several MessageInfo
	/// components wake, the last one to do so is kept.
	/// </summary>
	public static MessageInfo Instance { get; private set; }

	public GameObject panelMessage;
	public UILabel lblMessage;
	public GameObject panelErrorMessage;
	public UILabel lblErrorMessage;
	public GameObject panelWarningMessage;
	public UILabel lblWarningMessage;
	public GameObject panelBlockMessage;
	public UILabel lblBlockMessage;

	/// <summary>
	/// The timed panel on screen and its label, or null when none is shown; the block message never
	/// goes here, so showing or expiring a timed message does not touch it.
	/// </summary>
	GameObject _shownPanel;
	UILabel _shownLabel;
	/// <summary>
	/// Time.time at which Update hides the timed message. Showing at 10 s with seconds 3 gives 13,
	/// and the first frame at or after 13 hides it; seconds 0 hides it on the next frame.
	/// </summary>
	float _hideTime;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (_shownPanel != null && Time.time >= _hideTime)
			HideTimed();
	}

	public void showMessage(string text, int seconds)
	{
		ShowTimed(panelMessage, lblMessage, text, seconds);
	}

	public void showErrorMessage(string text, int seconds)
	{
		ShowTimed(panelErrorMessage, lblErrorMessage, text, seconds);
	}

	public void showWarningMessage(string text, int seconds)
	{
		ShowTimed(panelWarningMessage, lblWarningMessage, text, seconds);
	}

	public void ShowBlockMessage(string text)
	{
		Show(panelBlockMessage, lblBlockMessage, text);
	}

	public void CloseBlockMessage()
	{
		Hide(panelBlockMessage, lblBlockMessage);
	}

	// One timed message at a time: a new one replaces the one still shown.
	void ShowTimed(GameObject panel, UILabel label, string text, int seconds)
	{
		HideTimed();
		Show(panel, label, text);
		_shownPanel = panel;
		_shownLabel = label;
		_hideTime = Time.time + seconds;
	}

	void HideTimed()
	{
		if (_shownPanel != null)
			Hide(_shownPanel, _shownLabel);
		_shownPanel = null;
		_shownLabel = null;
	}

	static void Show(GameObject panel, UILabel label, string text)
	{
		label.text = text;
		panel.SetActive(true);
		// The label is switched on with its panel because Hide turns both off.
		label.gameObject.SetActive(true);
	}

	static void Hide(GameObject panel, UILabel label)
	{
		panel.SetActive(false);
		label.gameObject.SetActive(false);
	}
}
