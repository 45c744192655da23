// Stand-in for Unity's Camera: keeps its settings and does the projection math; renders nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float orthographicSize = 5f;
		public bool orthographic;
		public float depth;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float[] layerCullDistances = new float[32];

		/// <summary>
		/// Unlike Unity, which only looks for a camera tagged MainCamera, this stub falls back to
		/// an object named Main Camera when no tagged camera is found.
		/// </summary>
		public static Camera main {
			get {
				GameObject go = GameObject.FindWithTag("MainCamera");
				Camera c = go != null ? go.GetComponent<Camera>() : null;
				if (c == null) {
					go = GameObject.Find("Main Camera");
					c = go != null ? go.GetComponent<Camera>() : null;
				}
				return c;
			}
		}

		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

		float HalfHeight(float depth) {
			return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight(local.z);
			if (hh == 0f) hh = 1e-6f;
			return new Vector3(
				Screen.width * rect.x + (local.x / (hh * aspect) + 1f) * 0.5f * pixelWidth,
				Screen.height * rect.y + (local.y / hh + 1f) * 0.5f * pixelHeight,
				local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float hh = HalfHeight(position.z);
			float nx = (position.x - Screen.width * rect.x) / pixelWidth * 2f - 1f;
			float ny = (position.y - Screen.height * rect.y) / pixelHeight * 2f - 1f;
			Vector3 local = new Vector3(nx * hh * aspect, ny * hh, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
	}
}
