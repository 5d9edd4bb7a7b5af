// Stand-in for Dreamteck Splines (Dreamteck.Splines): the spline component, computing positions, directions, lengths and projections from its points.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// A spline through control points kept in the object's local space. Each segment between two points takes
    /// an equal share of percent (0..1). A closed spline keeps its last point on its first point, and the
    /// curve runs smoothly through that join.
    /// </summary>
    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World, Local }

        const int SamplesPerSegment = 16;

        [SerializeField] SplinePoint[] points = new SplinePoint[0];
        [SerializeField] bool closed;
        public Spline.Type type = Spline.Type.CatmullRom;

        /// <summary>Goes up on every change of the points, so users know to rebuild.</summary>
        internal int version;

        // World-space samples, evenly spaced in percent, with the length run up to each.
        Vector3[] samplePositions;
        float[] sampleLengths;
        int sampledVersion = -1;
        Spline.Type sampledType;
        Matrix4x4 sampledMatrix;

        public bool isClosed { get { return closed; } }

        public int pointCount { get { return points.Length; } }

        public SplinePoint[] GetPoints(Space space = Space.World)
        {
            var copy = new SplinePoint[points.Length];
            for (int i = 0; i < copy.Length; i++) copy[i] = space == Space.World ? ToWorld(points[i]) : points[i];
            return copy;
        }

        public SplinePoint GetPoint(int index, Space space = Space.World)
        {
            return space == Space.World ? ToWorld(points[index]) : points[index];
        }

        public void SetPoints(SplinePoint[] newPoints, Space space = Space.World)
        {
            points = new SplinePoint[newPoints.Length];
            for (int i = 0; i < points.Length; i++) points[i] = space == Space.World ? ToLocal(newPoints[i]) : newPoints[i];
            if (closed) JoinEnds(0);
            version++;
        }

        /// <summary>Sets one point (an index past the end adds points up to it).</summary>
        public void SetPoint(int index, SplinePoint point, Space space = Space.World)
        {
            if (index >= points.Length) Array.Resize(ref points, index + 1);
            points[index] = space == Space.World ? ToLocal(point) : point;
            if (closed && (index == 0 || index == points.Length - 1)) JoinEnds(index);
            version++;
        }

        /// <summary>Closes the loop: the last point moves onto the first.</summary>
        public void Close()
        {
            closed = true;
            JoinEnds(0);
            version++;
        }

        /// <summary>Opens the loop; the points stay where they are.</summary>
        public void Break()
        {
            closed = false;
            version++;
        }

        /// <summary>Copies the shape of end point <paramref name="from"/> onto the other end; colour and node stay.</summary>
        void JoinEnds(int from)
        {
            int last = points.Length - 1;
            if (last < 1) return;
            int to = from == 0 ? last : 0;
            points[to].position = points[from].position;
            points[to].tangent = points[from].tangent;
            points[to].tangent2 = points[from].tangent2;
            points[to].normal = points[from].normal;
            points[to].size = points[from].size;
        }

        SplinePoint ToWorld(SplinePoint p)
        {
            Transform t = transform;
            p.position = t.TransformPoint(p.position);
            p.tangent = t.TransformPoint(p.tangent);
            p.tangent2 = t.TransformPoint(p.tangent2);
            p.normal = t.TransformDirection(p.normal);
            return p;
        }

        SplinePoint ToLocal(SplinePoint p)
        {
            Transform t = transform;
            p.position = t.InverseTransformPoint(p.position);
            p.tangent = t.InverseTransformPoint(p.tangent);
            p.tangent2 = t.InverseTransformPoint(p.tangent2);
            p.normal = t.InverseTransformDirection(p.normal);
            return p;
        }

        // ---- evaluation

        /// <summary>The place at <paramref name="percent"/> (0..1) along the spline, in world space.</summary>
        public SplineResult Evaluate(double percent)
        {
            var result = new SplineResult();
            percent = percent < 0 ? 0 : percent > 1 ? 1 : percent;
            result.percent = percent;
            if (points.Length == 0) return result;
            Transform t = transform;
            if (points.Length == 1)
            {
                result.position = t.TransformPoint(points[0].position);
                result.normal = Direction(t.TransformDirection(points[0].normal), Vector3.up);
                return result;
            }
            int segment;
            float s;
            Locate(percent, out segment, out s);
            result.position = t.TransformPoint(LocalPosition(segment, s));
            Vector3 tangent = LocalTangent(segment, s);
            if (tangent.sqrMagnitude < 1e-10f) tangent = points[segment + 1].position - points[segment].position;
            result.direction = Direction(t.TransformDirection(tangent), Vector3.forward);
            Vector3 normal = points[segment].normal + (points[segment + 1].normal - points[segment].normal) * s;
            result.normal = Direction(t.TransformDirection(normal), Vector3.up);
            return result;
        }

        static Vector3 Direction(Vector3 v, Vector3 fallback)
        {
            return v.sqrMagnitude < 1e-10f ? fallback : v.normalized;
        }

        void Locate(double percent, out int segment, out float s)
        {
            int segments = points.Length - 1;
            double at = percent * segments;
            segment = Math.Min((int)at, segments - 1);
            s = (float)(at - segment);
        }

        Vector3 LocalPosition(int i, float s)
        {
            Vector3 p1 = points[i].position, p2 = points[i + 1].position;
            switch (type)
            {
                case Spline.Type.Linear:
                    return p1 + (p2 - p1) * s;
                case Spline.Type.Bezier:
                    Vector3 c1 = points[i].tangent2, c2 = points[i + 1].tangent;
                    float u = 1f - s;
                    return p1 * (u * u * u) + c1 * (3f * u * u * s) + c2 * (3f * u * s * s) + p2 * (s * s * s);
                default:
                    Vector3 p0 = Before(i), p3 = After(i + 1);
                    return 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s)
                        + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
            }
        }

        Vector3 LocalTangent(int i, float s)
        {
            Vector3 p1 = points[i].position, p2 = points[i + 1].position;
            switch (type)
            {
                case Spline.Type.Linear:
                    return p2 - p1;
                case Spline.Type.Bezier:
                    Vector3 c1 = points[i].tangent2, c2 = points[i + 1].tangent;
                    float u = 1f - s;
                    return (c1 - p1) * (3f * u * u) + (c2 - c1) * (6f * u * s) + (p2 - c2) * (3f * s * s);
                default:
                    Vector3 p0 = Before(i), p3 = After(i + 1);
                    return 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * s)
                        + (3f * p1 - p0 - 3f * p2 + p3) * (3f * s * s));
            }
        }

        /// <summary>The point before point i: its neighbour, across the join when closed, else mirrored.</summary>
        Vector3 Before(int i)
        {
            if (i > 0) return points[i - 1].position;
            int n = points.Length;
            if (closed && n > 2) return points[n - 2].position;
            return 2f * points[0].position - points[1].position;
        }

        Vector3 After(int i)
        {
            int n = points.Length;
            if (i < n - 1) return points[i + 1].position;
            if (closed && n > 2) return points[1].position;
            return 2f * points[n - 1].position - points[n - 2].position;
        }

        // ---- samples: length, travel, projection

        void Sample()
        {
            Matrix4x4 matrix = transform.localToWorldMatrix;
            if (sampledVersion == version && sampledType == type && sampledMatrix == matrix && samplePositions != null) return;
            int count = points.Length < 2 ? 1 : (points.Length - 1) * SamplesPerSegment + 1;
            samplePositions = new Vector3[count];
            sampleLengths = new float[count];
            for (int i = 0; i < count; i++)
            {
                samplePositions[i] = Evaluate(count == 1 ? 0.0 : (double)i / (count - 1)).position;
                sampleLengths[i] = i == 0 ? 0f : sampleLengths[i - 1] + (samplePositions[i] - samplePositions[i - 1]).magnitude;
            }
            sampledVersion = version;
            sampledType = type;
            sampledMatrix = matrix;
        }

        /// <summary>The world-space length of the spline between two percents, from its samples.</summary>
        /// <param name="resolution">Kept for the callers; the stand-in always takes its own sample density.</param>
        public float CalculateLength(double from = 0.0, double to = 1.0, double resolution = 1.0)
        {
            Sample();
            return Math.Abs(LengthAt(to) - LengthAt(from));
        }

        float LengthAt(double percent)
        {
            int last = sampleLengths.Length - 1;
            if (last == 0) return 0f;
            double at = Math.Max(0.0, Math.Min(1.0, percent)) * last;
            int i = Math.Min((int)at, last - 1);
            return sampleLengths[i] + (sampleLengths[i + 1] - sampleLengths[i]) * (float)(at - i);
        }

        /// <summary>The percent that lies <paramref name="distance"/> world units along the spline from its start.</summary>
        internal double Travel(float distance)
        {
            Sample();
            int last = sampleLengths.Length - 1;
            if (last == 0) return 0.0;
            float target = distance;
            if (target <= 0f) return 0.0;
            if (target >= sampleLengths[last]) return 1.0;
            int lo = 0, hi = last;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (sampleLengths[mid] < target) lo = mid; else hi = mid;
            }
            float span = sampleLengths[hi] - sampleLengths[lo];
            double f = span > 0f ? (target - sampleLengths[lo]) / span : 0.0;
            return (lo + f) / last;
        }

        /// <summary>The percent of the place on the spline (between <paramref name="from"/> and <paramref name="to"/>)
        /// nearest to a world-space point; <paramref name="subdivide"/> sets how finely the nearest sample is refined.</summary>
        public double Project(Vector3 point, int subdivide = 4, double from = 0.0, double to = 1.0)
        {
            Sample();
            int last = samplePositions.Length - 1;
            if (last == 0) return 0.0;
            int first = (int)Math.Floor(from * last), end = (int)Math.Ceiling(to * last);
            int best = first;
            float bestDistance = float.MaxValue;
            for (int i = Math.Max(0, first); i <= Math.Min(last, end); i++)
            {
                float d = (samplePositions[i] - point).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = i; }
            }
            // Narrows in on the nearest place between the neighbouring samples.
            double lo = Math.Max(from, (double)(best - 1) / last), hi = Math.Min(to, (double)(best + 1) / last);
            for (int step = 0; step < Math.Max(1, subdivide) * 6; step++)
            {
                double a = lo + (hi - lo) / 3, b = hi - (hi - lo) / 3;
                if ((Evaluate(a).position - point).sqrMagnitude < (Evaluate(b).position - point).sqrMagnitude) hi = b;
                else lo = a;
            }
            return (lo + hi) / 2;
        }
    }
}
