// Stand-in for UnityEngine.Input (legacy input manager): a touch screen that the frame loop's driver (UnityStandIn.TouchScreen)
// touches; no key or button is ever down.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
    }

    public enum KeyCode { None = 0, UpArrow = 273, DownArrow = 274 }

    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        // With multi-touch off only the first finger is reported.
        public static int touchCount => multiTouchEnabled ? touches.Count : Math.Min(1, touches.Count);
        public static Touch GetTouch(int index) => index >= 0 && index < touchCount ? touches[index] : throw new ArgumentException("Index out of bounds.");
        public static bool GetKey(KeyCode key) => false;
        public static bool GetButton(string buttonName) => false;

        // At the end of a frame: a finger that began or moved rests, a lifted one is gone.
        internal static void EndFrame()
        {
            touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < touches.Count; i++)
                if (touches[i].phase != TouchPhase.Stationary) touches[i] = new Touch { position = touches[i].position, phase = TouchPhase.Stationary };
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    /// <summary>The device's touch screen, one finger: what a finger does is seen by Input on the next frame.</summary>
    public static class TouchScreen
    {
        public static void Press(Vector2 position) { Input.touches.Clear(); Input.touches.Add(new Touch { position = position, phase = TouchPhase.Began }); }
        public static void MoveTo(Vector2 position) => Set(position, TouchPhase.Moved);
        public static void Release() { if (Input.touches.Count > 0) Set(Input.touches[0].position, TouchPhase.Ended); }
        static void Set(Vector2 position, TouchPhase phase) { if (Input.touches.Count > 0) Input.touches[0] = new Touch { position = position, phase = phase }; }

        /// <summary>A tap: the finger down for a frame and lifted on the next.</summary>
        public static void Tap(Vector2 position) { Press(position); EngineLoop.Step(); Release(); EngineLoop.Step(); }
    }
}
