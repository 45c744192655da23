// Track marks behind a vehicle: a ring of mark points joined into strips. Drawing them is the engine's part and is left out.
using UnityEngine;

public class Skidmark : MonoBehaviour {
	public struct Mark {
		public Vector3 position;
		public Vector3 normal;
		public Vector3 left;
		public Vector3 right;
		public float intensity;
		// Index of the mark this one continues, -1 when it starts a strip.
		public int previous;
	}

	public const int MaxMarks = 512;

	public float markWidth = 0.5f;
	// Height above the ground, so marks are not hidden in it.
	public float groundOffset = 0.02f;
	// A new point closer than this to the last one is not added.
	public float minDistance = 0.25f;

	public readonly Mark[] marks = new Mark[MaxMarks];
	public int count;
	private int next;

	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex) {
		if (intensity <= 0)
			return -1;
		Vector3 position = pos + normal * groundOffset;
		if (lastIndex != -1 && (position - marks[lastIndex].position).sqrMagnitude < minDistance * minDistance)
			return lastIndex;

		int index = next;
		Mark mark = new Mark { position = position, normal = normal, intensity = Mathf.Clamp01(intensity), previous = lastIndex };
		if (lastIndex != -1) {
			// The strip's edges lie across the direction of travel, half the width to each side.
			Vector3 side = Vector3.Cross(position - marks[lastIndex].position, normal).normalized * markWidth * 0.5f;
			mark.left = position + side;
			mark.right = position - side;
			if (marks[lastIndex].previous == -1) {
				marks[lastIndex].left = marks[lastIndex].position + side;
				marks[lastIndex].right = marks[lastIndex].position - side;
			}
		} else {
			mark.left = mark.right = position;
		}
		// When the ring is full the oldest mark is overwritten, and the one after it then starts its strip.
		if (count == MaxMarks)
			marks[(index + 1) % MaxMarks].previous = -1;
		else
			count++;
		marks[index] = mark;
		next = (index + 1) % MaxMarks;
		return index;
	}

	public void DestroyTrack() {
		count = 0;
		next = 0;
	}
}
