// Stand-in for Dreamteck Splines (Dreamteck.Splines): lays copies of meshes along a spline into the object's MeshFilter.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// Bends its source meshes along the spline: each is laid <c>repeat</c> times end to end, its Z axis running
    /// along the spline and its X/Y across it (turned by <c>rotation</c> degrees about the spline's direction).
    /// It builds again on the frame after its spline or settings change.
    /// </summary>
    public class ExtrudeMesh : SplineUser
    {
        readonly List<Mesh> meshes = new List<Mesh>();
        int repeatCount = 1;
        float rotationAngle;
        bool dirty = true;
        SplineComputer builtComputer;
        int builtVersion = -1;

        public int repeat
        {
            get { return repeatCount; }
            set { value = Mathf.Max(1, value); if (value != repeatCount) { repeatCount = value; dirty = true; } }
        }

        public float rotation
        {
            get { return rotationAngle; }
            set { if (value != rotationAngle) { rotationAngle = value; dirty = true; } }
        }

        public int GetMeshCount() { return meshes.Count; }

        public void AddMesh(Mesh mesh)
        {
            meshes.Add(mesh);
            dirty = true;
        }

        public void RemoveMesh(int index)
        {
            meshes.RemoveAt(index);
            dirty = true;
        }

        /// <summary>Builds now rather than on the next frame (the spline is always read afresh).</summary>
        public void RebuildImmediate(bool sampleComputer = true)
        {
            Build();
        }

        void Update()
        {
            if (computer != null && (dirty || computer != builtComputer || computer.version != builtVersion)) Build();
        }

        void Build()
        {
            dirty = false;
            builtComputer = computer;
            builtVersion = computer != null ? computer.version : -1;
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            bool withNormals = true, withUvs = true;
            if (computer != null && computer.pointCount > 1)
            {
                Quaternion turn = Quaternion.AngleAxis(rotationAngle, Vector3.forward);
                foreach (Mesh mesh in meshes)
                {
                    if (mesh == null) continue;
                    Vector3[] v = mesh.vertices;
                    Vector3[] n = mesh.normals;
                    Vector2[] uv = mesh.uv;
                    int[] tris = mesh.triangles;
                    if (v.Length == 0) continue;
                    withNormals &= n != null && n.Length == v.Length;
                    withUvs &= uv != null && uv.Length == v.Length;
                    float minZ = float.MaxValue, maxZ = float.MinValue;
                    foreach (Vector3 p in v) { minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z); }
                    float length = maxZ - minZ > 1e-6f ? maxZ - minZ : 1f;
                    for (int r = 0; r < repeatCount; r++)
                    {
                        int first = vertices.Count;
                        for (int k = 0; k < v.Length; k++)
                        {
                            SplineResult s = computer.Evaluate((r + (v[k].z - minZ) / length) / repeatCount);
                            Quaternion frame = Quaternion.LookRotation(s.direction, s.normal) * turn;
                            vertices.Add(transform.InverseTransformPoint(s.position + frame * new Vector3(v[k].x, v[k].y, 0f)));
                            if (withNormals) normals.Add(transform.InverseTransformDirection(frame * n[k]));
                            if (withUvs) uvs.Add(uv[k]);
                        }
                        foreach (int t in tris) triangles.Add(first + t);
                    }
                }
            }
            var built = new Mesh();
            built.name = "ExtrudeMesh";
            built.vertices = vertices.ToArray();
            if (withNormals && normals.Count == vertices.Count) built.normals = normals.ToArray();
            if (withUvs && uvs.Count == vertices.Count) built.uv = uvs.ToArray();
            built.triangles = triangles.ToArray();
            built.RecalculateBounds();
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
            filter.mesh = built;
        }
    }
}
