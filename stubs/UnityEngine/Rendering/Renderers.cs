// Stand-in for UnityEngine renderers and meshes (Renderer, MeshRenderer, MeshFilter, Mesh, CombineInstance,
// StaticBatchingUtility): they keep the values set and combine real vertex data; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// A renderer with no override reports an empty box at its own position, not the drawn
        /// extent Unity gives.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = (Material[])(value ?? new Material[0]).Clone(); }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) { var m = new Material(shared[i]); m.name = shared[i].name + " (Instance)"; shared[i] = m; }
        }
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { sharedMaterials = value; instanced = true; }
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) block = null; else { block = block ?? new MaterialPropertyBlock(); properties.CopyTo(block); } }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                var m = GetComponent<MeshFilter>()?.sharedMesh;
                if (m == null) return base.bounds;
                var b = m.bounds;
                var c = transform.TransformPoint(b.center);
                var r = new Bounds(c, Vector3.zero);
                foreach (var sx in new[] { -1, 1 }) foreach (var sy in new[] { -1, 1 }) foreach (var sz in new[] { -1, 1 })
                    r.Encapsulate(transform.TransformPoint(b.center + Vector3.Scale(b.extents, new Vector3(sx, sy, sz))));
                return r;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m;
        bool instanced;
        public Mesh sharedMesh { get => m; set { m = value; instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (!instanced) { instanced = true; var n = new Mesh { name = (m != null ? m.name : "") + " Instance" }; if (m != null) n.CopyFrom(m); m = n; }
                return m;
            }
            set { m = value; instanced = true; }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])(value ?? new Color[0]).Clone(); }
        /// <summary>
        /// Setting triangles leaves bounds unchanged here, whereas Unity recalculates them on this
        /// assignment; here only the vertices setter and CombineMeshes update them.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? new int[0]).Clone(); }
        public void RecalculateBounds()
        {
            var b = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
        internal void CopyFrom(Mesh o)
        {
            verts = (Vector3[])o.verts.Clone(); norms = (Vector3[])o.norms.Clone(); uv0 = (Vector2[])o.uv0.Clone();
            cols = (Color[])o.cols.Clone(); tris = (int[])o.tris.Clone(); bounds = o.bounds;
        }
        internal override Object CloneAsset() { var c = (Mesh)base.CloneAsset(); c.CopyFrom(this); return c; }
        public void CombineMeshes(CombineInstance[] combine)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>(); var t = new List<int>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int off = v.Count;
                v.AddRange(m.verts.Select(p => ci.transform.MultiplyPoint3x4(p)));
                n.AddRange(m.norms.Length == m.verts.Length ? m.norms.Select(p => ci.transform.MultiplyVector(p).normalized) : new Vector3[m.verts.Length]);
                u.AddRange(m.uv0.Length == m.verts.Length ? m.uv0 : new Vector2[m.verts.Length]);
                c.AddRange(m.cols.Length == m.verts.Length ? m.cols : Enumerable.Repeat(Color.white, m.verts.Length));
                t.AddRange(m.tris.Select(i => i + off));
            }
            verts = v.ToArray(); norms = n.ToArray(); uv0 = u.ToArray(); cols = c.ToArray(); tris = t.ToArray();
            RecalculateBounds();
        }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>
        /// Does nothing here, unlike Unity, which combines the static meshes under the root for
        /// batching.
        /// </summary>
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
