// Stand-in for Dreamteck Splines (Dreamteck.Splines): the components that work along a SplineComputer, and the follower that moves along it.
using UnityEngine;

namespace Dreamteck.Splines
{
    /// <summary>A component that reads a spline, in the frame-loop step that updateMethod names.</summary>
    public class SplineUser : MonoBehaviour
    {
        public enum UpdateMethod { Update, FixedUpdate, LateUpdate }

        public UpdateMethod updateMethod = UpdateMethod.Update;
        public SplineComputer computer;

        protected void Update() { if (updateMethod == UpdateMethod.Update) Run(Time.deltaTime); }

        protected void LateUpdate() { if (updateMethod == UpdateMethod.LateUpdate) Run(Time.deltaTime); }

        protected void FixedUpdate() { if (updateMethod == UpdateMethod.FixedUpdate) Run(Time.fixedDeltaTime); }

        internal virtual void Run(float deltaTime) { }
    }

    /// <summary>
    /// Keeps a place on its spline (result). While autoFollow is on it travels followSpeed world units a second
    /// (looping on a closed spline, stopping at the ends of an open one) and carries its transform along.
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
            if (computer != null) SetPercent(computer.Travel(0.0, distance));
        }

        public void Restart(double startPosition = 0.0)
        {
            SetPercent(startPosition);
        }

        internal override void Run(float deltaTime)
        {
            if (!autoFollow || computer == null || followSpeed == 0f) return;
            float length = computer.CalculateLength();
            if (length <= 0f) return;
            float distance = computer.CalculateLength(0.0, current.percent) + followSpeed * deltaTime;
            if (computer.isClosed) distance = Mathf.Repeat(distance, length);
            SetPercent(computer.Travel(0.0, distance));
            transform.position = current.position;
            transform.rotation = Quaternion.LookRotation(current.direction, current.normal);
        }
    }
}
