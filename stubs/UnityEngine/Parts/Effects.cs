// Stand-in for Unity's ParticleSystem, Animation and AnimationCurve: particles and clips keep their state; curves evaluate.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float emissionRate = 10f;
		public bool enableEmission = true;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }

		/// <summary>
		/// This stub always returns true and sets isPlaying, with no clip needed, while Unity
		/// returns false when there is no clip it can play.
		/// </summary>
		public bool Play() { isPlaying = true; return true; }
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) {
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public int length { get { return keys.Length; } }

		public Keyframe this[int index] { get { return keys[index]; } }

		public float Evaluate(float time) {
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++) {
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
					+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
