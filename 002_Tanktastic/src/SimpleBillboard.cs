/*
 * Turns the listed transforms about their own Y axis toward the camera, three per frame in round
 * robin.
 */
using UnityEngine;

public class SimpleBillboard : MonoBehaviour
{
	public Transform[] transforms;

	private int _counter;

	protected void Update()
	{
		for (int i = 0; i < 3; i++)
		{
			var tr = transforms[_counter];

			var vector = tr.InverseTransformPoint(TOD_Camera.cameraPos3D);
			vector.y = 0f;

			var rot = Vector3.Angle(Vector3.forward, vector);
			
			// Vector3.Angle is never negative, so the sign of the local x picks the turning
			// direction.
			if (rot > 0.01f)
				tr.Rotate(0f, rot * (vector.x > 0f ? 1 : -1), 0f);

			if (++_counter >= transforms.Length)
				_counter = 0;
		}
	}
}
