// Stand-in for the HUDText add-on of NGUI: floating text is not drawn, so added text is dropped.
using UnityEngine;

public class HUDText : MonoBehaviour
{
	public void Add(string text, Color color, float stayDuration) { }
}
