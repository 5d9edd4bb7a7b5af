/*
 * Event payload describing an animation request for a peep: which kind of animation to play, how
 * long it lasts, an optional path of points to follow, and a cost value.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AI.Peeps.Events
{
    public class AnimateEventArgs : EventArgs
    {
        public enum AnimType
        {
            Walk,
            Hide,
            Show,
            Wave,
            Clean
        }

        public AnimateEventArgs()
            : base()
        {
        }

        public AnimType type { get; set; }
        public float duration { get; set; }
        public Vector3[] path { get; set; }
        public float cost { get; set; }
    }
}
