// Stand-in for UnityEngine.Camera, Light and RenderSettings: they keep the values set and answer with real perspective
// projection maths (screen = Screen.width x Screen.height); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public Camera() { all.Add(this); }
        public static Camera main { get { all.RemoveAll(c => c.destroyed); return all.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")); } }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float[] layerCullDistances { get; set; } = new float[32];
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        /// <summary>
        /// Aspect is private here and always derived from pixelRect; Unity's Camera.aspect is
        /// public and can be set.
        /// </summary>
        float aspect => pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f;

        Matrix4x4 ViewProjection
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane, t = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                var p = new Matrix4x4 { m00 = t / aspect, m11 = t, m22 = -(f + n) / (f - n), m23 = -2 * f * n / (f - n), m32 = -1 };
                return p * Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
            }
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = ViewProjection * new Vector4(p.x, p.y, p.z, 1);
            float w = c.w == 0 ? 1 : c.w;
            var r = pixelRect;
            return new Vector3(r.x + (c.x / w + 1) / 2 * r.width, r.y + (c.y / w + 1) / 2 * r.height, transform.InverseTransformPoint(p).z);
        }
        public Ray ViewportPointToRay(Vector3 v)
        {
            var inv = ViewProjection.inverse;
            var a = inv.MultiplyPoint(new Vector3(2 * v.x - 1, 2 * v.y - 1, -1));
            var b = inv.MultiplyPoint(new Vector3(2 * v.x - 1, 2 * v.y - 1, 1));
            return new Ray(a, b - a);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var r = pixelRect;
            return ViewportPointToRay(new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, 0));
        }
    }

    /// <summary>
    /// Light has no members in this stub, unlike Unity's Light, which carries type, color,
    /// intensity and range.
    /// </summary>
    public sealed class Light : Behaviour { }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1);
    }
}
