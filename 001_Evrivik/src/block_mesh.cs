using UnityEngine;

public class block_mesh : MonoBehaviour {

	/// <summary>
	/// Builds a box of the given size (world units) into the MeshFilter on this object: the
	/// footprint is centred on the object and the box stands on it from y 0 to height. The
	/// bottom face is left out, as the box stands on the ground.
	/// </summary>
	public void makeBlock(int width, int height, int depth)
	{
		float x = width / 2f;
		float z = depth / 2f;
		float y = height;

		// Four corners per face: top, front (-z), back (+z), left (-x), right (+x).
		Vector3[] verticies = new Vector3[]
		{
			new Vector3(-x, y, -z), new Vector3(-x, y,  z), new Vector3( x, y,  z), new Vector3( x, y, -z),
			new Vector3(-x, 0, -z), new Vector3(-x, y, -z), new Vector3( x, y, -z), new Vector3( x, 0, -z),
			new Vector3( x, 0,  z), new Vector3( x, y,  z), new Vector3(-x, y,  z), new Vector3(-x, 0,  z),
			new Vector3(-x, 0,  z), new Vector3(-x, y,  z), new Vector3(-x, y, -z), new Vector3(-x, 0, -z),
			new Vector3( x, 0, -z), new Vector3( x, y, -z), new Vector3( x, y,  z), new Vector3( x, 0,  z)
		};

		int[] triangles = new int[30];
		Vector2[] u = new Vector2[20];
		for (int face = 0; face < 5; face++)
		{
			int v = face * 4;
			int t = face * 6;
			triangles[t] = v; triangles[t + 1] = v + 1; triangles[t + 2] = v + 2;
			triangles[t + 3] = v; triangles[t + 4] = v + 2; triangles[t + 5] = v + 3;
			u[v] = new Vector2(0, 0); u[v + 1] = new Vector2(0, 1); u[v + 2] = new Vector2(1, 1); u[v + 3] = new Vector2(1, 0);
		}

		Mesh mesh = new Mesh();

		mesh.vertices = verticies;
		mesh.triangles = triangles;
		mesh.uv = u;

		mesh.RecalculateNormals ();

		// A MeshFilter must be on the same object. Each call builds a new mesh.
		GetComponent<MeshFilter>().mesh = mesh;
	}

}
