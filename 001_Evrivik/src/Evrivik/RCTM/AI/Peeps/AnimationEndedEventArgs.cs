/*
 * Event payload carrying the world position where an animation finished.
 */
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class AnimationEndedEventArgs : EventArgs
    {
        public Vector3 finalPosition;
    }
}
