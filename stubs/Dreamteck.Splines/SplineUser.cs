// Stand-in for Dreamteck Splines (Dreamteck.Splines): the components that work along a SplineComputer, and the follower that keeps a place on it.
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>A component that reads a spline.</summary>
    public class SplineUser : MonoBehaviour
    {
        public enum UpdateMethod { Update }

        public UpdateMethod updateMethod = UpdateMethod.Update;
        public SplineComputer computer;
    }

    /// <summary>
    /// Keeps a place on its spline (result), set by the game; it never travels on its own, as the game
    /// switches it off (enabled, autoFollow) before use.
    /// </summary>
    public class SplineFollower : SplineUser
    {
        public bool autoFollow = true;
        public float followSpeed = 1f;
        SplineResult current = new SplineResult();

        public SplineResult result { get { return current; } }

        public void SetPercent(double percent)
        {
            current = computer != null ? computer.Evaluate(percent) : new SplineResult { percent = percent };
        }

        /// <summary>Goes to the place <paramref name="distance"/> world units from the start of the spline.</summary>
        public void SetDistance(float distance)
        {
            if (computer != null) SetPercent(computer.Travel(distance));
        }

        public void Restart(double startPosition = 0.0)
        {
            SetPercent(startPosition);
        }
    }
}
