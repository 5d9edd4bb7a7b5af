/*
 * Event payload reporting the result of a walk: whether it succeeded, the distance covered, and
 * the final position reached.
 */
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class WalkingFinishedEventArgs : EventArgs
    {
        public WalkingFinishedEventArgs()
            : base()
        {
        }

        public int Distance { get; set; }
        public bool Result { get; set; }
        public Vector3 FinalPosition { get; set; }
    }
}
