// World-map region shape: a flat region mesh in the XY plane, hit-tested and coloured.
using UnityEngine;

public class Polygon
{
	readonly Renderer _renderer;
	readonly Vector2[] _points;
	readonly int[] _triangles;

	public Polygon(MeshFilter filter)
	{
		_renderer = filter.GetComponent<Renderer>();
		Mesh mesh = filter.mesh;
		Vector3[] vertices = mesh.vertices;
		_points = new Vector2[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			Vector3 p = filter.transform.TransformPoint(vertices[i]);
			_points[i] = new Vector2(p.x, p.y);
		}
		_triangles = mesh.triangles;
	}

	public void SetColor(Color color)
	{
		_renderer.material.SetColor("_Color", color);
	}

	// Depth is ignored: the point is inside when it lies over one of the mesh's triangles.
	public bool Contains(Vector3 worldPoint)
	{
		Vector2 p = new Vector2(worldPoint.x, worldPoint.y);
		for (int i = 0; i + 2 < _triangles.Length; i += 3)
			if (InTriangle(p, _points[_triangles[i]], _points[_triangles[i + 1]], _points[_triangles[i + 2]]))
				return true;
		return false;
	}

	static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		float d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
		bool negative = d1 < 0 || d2 < 0 || d3 < 0;
		bool positive = d1 > 0 || d2 > 0 || d3 > 0;
		return !(negative && positive);
	}

	static float Cross(Vector2 a, Vector2 b, Vector2 p)
	{
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}
}
