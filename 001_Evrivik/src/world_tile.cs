/*
 * Builds one flat square quad of the given size at the given height, with full 0 to 1 UVs and red
 * vertex colours, and assigns it to the attached MeshFilter.
 */
using UnityEngine;

public class world_tile : MonoBehaviour {

	protected int m_size;
	protected float m_height;

	public void makeTile(float height, int size)
	{
		m_size = size;
		m_height = height;
		
		Vector3[] verticies;
		// size/2 is integer division, so an odd size such as 5 puts the corners at ±2, a 4-unit
		// square.
		verticies = new Vector3[]
		{
			new Vector3(-m_size/2,m_height,-m_size/2),
			new Vector3(-m_size/2,m_height, m_size/2),
			new Vector3( m_size/2,m_height, m_size/2),
			new Vector3( m_size/2,m_height,-m_size/2)
		};


		int[] triangles;
		// The two triangles 0-1-2 and 0-2-3 are clockwise seen from above, so in Unity the quad
		// faces up.
		triangles = new int[]
		{
			0,1,2,0,2,3 
		};

		Vector2[] u;
		u = new Vector2[]
		{
			new Vector2(0,0),
			new Vector2(0,1),
			new Vector2(1,1),
			new Vector2(1,0)
		};

		Color[] c;
		c = new Color[]
		{
			Color.red,
			Color.red,
			Color.red,
			Color.red
		};


		
		Mesh mesh = new Mesh();
		
		mesh.vertices = verticies;
		mesh.triangles = triangles;
		mesh.uv = u;
		mesh.colors = c;

		mesh.RecalculateNormals ();
		
		// Throws if no MeshFilter is attached, since GetComponent then returns null.
		GetComponent<MeshFilter>().mesh = mesh;
	}

}
