// Stand-in for the Time of Day sky package: keeps the values the game sets; TOD_Camera shares the camera position.
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
	public TOD_LightParameters Day = new TOD_LightParameters();
	public TOD_LightParameters Night = new TOD_LightParameters();
}

public class TOD_CycleParameters
{
	public float Hour = 12f;
}

public class TOD_LightParameters
{
	public float ShadowStrength = 1f;
}

public class TOD_Time : MonoBehaviour
{
}

public class TOD_Weather : MonoBehaviour
{
	public enum CloudType { None }

	public CloudType Clouds;
	public float FadeTime = 10f;
}

// Every frame, after the camera has moved, its position is shared for distance checks (x, z in the 2D one).
public class TOD_Camera : MonoBehaviour
{
	public static Vector3 cameraPos3D;
	public static Vector2 cameraPos2D;

	protected void LateUpdate() {
		cameraPos3D = transform.position;
		cameraPos2D = new Vector2(cameraPos3D.x, cameraPos3D.z);
	}
}
