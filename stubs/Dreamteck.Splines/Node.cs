// Stand-in for Dreamteck Splines (Dreamteck.Splines): a node object connected to spline points, with the game's banking (twist) of it.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>
    /// An object that stands for points of splines: each frame that it has moved, its connected points are moved
    /// onto it (their handles with them). It also keeps how far the track is banked at it (TwistAngle, in degrees).
    /// </summary>
    public class Node : MonoBehaviour
    {
        /// <summary>One connected point: its spline and index, and a world-space copy of the point taken by GetConnection.</summary>
        public class Connection
        {
            public SplineComputer computer;
            public int pointIndex;
            public SplinePoint point;
        }

        readonly List<Connection> connections = new List<Connection>();
        Vector3 lastPosition;

        public float TwistAngle;

        public void AddConnection(SplineComputer computer, int pointIndex)
        {
            connections.Add(new Connection { computer = computer, pointIndex = pointIndex });
            lastPosition = transform.position;
        }

        void LateUpdate()
        {
            Vector3 position = transform.position;
            if (position == lastPosition) return;
            lastPosition = position;
            foreach (Connection c in connections)
            {
                if (c.computer == null || c.pointIndex < 0 || c.pointIndex >= c.computer.pointCount) continue;
                SplinePoint point = c.computer.GetPoint(c.pointIndex);
                Vector3 delta = position - point.position;
                point.position += delta;
                point.tangent += delta;
                point.tangent2 += delta;
                c.computer.SetPoint(c.pointIndex, point);
            }
        }

        public void ClearConnections()
        {
            connections.Clear();
        }

        /// <summary>Drops the connection that GetConnection gives.</summary>
        public void RemoveConnection()
        {
            if (connections.Count > 0) connections.RemoveAt(0);
        }

        /// <summary>The first connection, its point read afresh from the spline; null when there is none.</summary>
        public Connection GetConnection()
        {
            if (connections.Count == 0) return null;
            Connection c = connections[0];
            if (c.computer != null && c.pointIndex >= 0 && c.pointIndex < c.computer.pointCount)
                c.point = c.computer.GetPoint(c.pointIndex);
            return c;
        }

        public void InitializeTwistAngle(float angle)
        {
            TwistAngle = angle;
        }

        /// <summary>
        /// Banks by <paramref name="rotation"/> degrees within ±<paramref name="maxBanking"/>; gives the turn actually
        /// made and returns -1 or 1 when the lower or upper limit stopped it, else 0.
        /// </summary>
        public int TwistNode(float rotation, float maxBanking, out float rotationDone)
        {
            float wanted = TwistAngle + rotation;
            float angle = Mathf.Clamp(wanted, -maxBanking, maxBanking);
            rotationDone = angle - TwistAngle;
            TwistAngle = angle;
            return wanted < -maxBanking ? -1 : wanted > maxBanking ? 1 : 0;
        }
    }
}
