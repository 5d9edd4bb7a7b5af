// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitWhile, ...), run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool doneFlag;
        public bool isDone => doneFlag;
        public float progress => progressValue;
        /// <summary>
        /// Here allowSceneActivation is only stored, and nothing in this class holds progress at
        /// 0.9 or keeps isDone false when it is false, as Unity does.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        internal void Finish() { progressValue = 1f; doneFlag = true; }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator e)
        {
            var c = new Coroutine { owner = owner, root = e };
            c.stack.Push(e);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in running.ToArray())
                if (c.owner == (object)owner && !c.done && match(c)) Finish(c);
        }

        static void Finish(Coroutine c) { c.done = true; c.stack.Clear(); running.Remove(c); }

        static void Advance(Coroutine c)
        {
            c.wait = null;
            while (c.stack.Count > 0 && !c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = cur;
                c.frame = Time.frameCount;
                if (cur is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
            if (!c.done) Finish(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case Coroutine other: return !endOfFrame && (other.done || !Object.Alive(other.owner));
                case AsyncOperation op: return !endOfFrame && op.isDone;
                case WaitForSeconds _: return !endOfFrame && c.frame < Time.frameCount && Time.time >= c.until;
                default: return !endOfFrame && c.frame < Time.frameCount;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
        }
    }

}
