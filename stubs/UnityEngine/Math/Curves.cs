// Stand-in for UnityEngine.Gradient and LayerMask: gradients (linear between keys) really evaluate.
using System;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha; public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] ck = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        GradientAlphaKey[] ak = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            ck = colorKeys.OrderBy(k => k.time).ToArray();
            ak = alphaKeys.OrderBy(k => k.time).ToArray();
        }
        public Color Evaluate(float time)
        {
            var c = Sample(ck.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
            var a = Sample(ak.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }
        /// <summary>
        /// Always blends linearly between neighbouring keys, unlike Unity's Gradient, which also
        /// offers a Fixed mode that steps from one key to the next.
        /// </summary>
        static Vector4 Sample((float t, Vector4 v)[] keys, float time)
        {
            if (keys.Length == 0) return new Vector4(1, 1, 1, 1);
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].t) return Vector4.Lerp(keys[i - 1].v, keys[i].v, (time - keys[i - 1].t) / Math.Max(1e-6f, keys[i].t - keys[i - 1].t));
            return keys[keys.Length - 1].v;
        }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
    }
}
