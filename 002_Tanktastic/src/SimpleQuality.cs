/*
 * At startup, destroys or deactivates its game object when the current quality level index is
 * below requiredLevel; at or above it, nothing changes.
 */
using UnityEngine;

public class SimpleQuality : MonoBehaviour
{
	public enum QualityLevel : int
	{
		Lowest,
		Low,
		Normal,
		High,
		VeryHigh,
		Fantastic
	}

	public enum Action : byte
	{
		Destroy,
		Deactivate = 2
	}

	public QualityLevel requiredLevel;
	
	public Action requiredAction;

	public void Awake()
	{
		if (QualitySettings.GetQualityLevel() >= (int) requiredLevel)
			return;

		switch (requiredAction)
		{
			case Action.Destroy:
				Destroy(gameObject);
				break;
			case Action.Deactivate:
				gameObject.SetActive(false);
				Destroy(this);
				break;
			// Any other value only removes this component and leaves the object as it is.
			default:
				Destroy(this);
				break;
		}
	}
}
