// Stand-in for Dreamteck Splines (Dreamteck.Splines): plain serializable copies of a vector and a colour, as spline data is saved in JSON.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    [Serializable]
    public class S_Vector3
    {
        public float x, y, z;

        public Vector3 vector { get { return new Vector3(x, y, z); } }
    }

    [Serializable]
    public class S_Color
    {
        public float r, g, b, a;

        public Color color { get { return new Color(r, g, b, a); } }
    }
}
