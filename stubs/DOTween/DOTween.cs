// Stand-in for DOTween (DG.Tweening): tweens driven by the engine stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween: after its delay it runs its loops, each <c>duration</c> seconds long (scaled by timeScale),
    /// and takes its start value on the frame it starts. A tween that is not inside a sequence is killed
    /// when it completes.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        public float timeScale = 1f;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal TweenCallback onStart, onComplete, onKill;
        internal Sequence parent;
        internal bool killed, started, completed, playing = true;
        float delayElapsed;

        /// <summary>Delay plus all loops; an endless tween counts one loop.</summary>
        internal float FullDuration { get { return delay + duration * Math.Max(loops, 1); } }

        /// <summary>Reads the start value and returns nothing; called once, on the frame the tween starts.</summary>
        internal abstract void Startup();

        /// <summary>Applies the eased progress (plus the loop index for incremental loops).</summary>
        internal abstract void Apply(float t);

        internal void Advance(float dt)
        {
            if (killed || !playing) return;
            dt *= timeScale;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            Goto(position + dt);
        }

        internal float position;

        /// <summary>Moves to <paramref name="p"/> seconds after the delay, firing OnStart and OnComplete.</summary>
        internal void Goto(float p)
        {
            if (!started)
            {
                started = true;
                Startup();
                if (onStart != null) onStart();
                if (killed) return;
            }
            position = p;
            bool done = loops >= 0 && (duration <= 0f || p >= duration * loops);
            int loop;
            float x;
            if (done)
            {
                loop = Math.Max(loops, 1) - 1;
                x = 1f;
            }
            else if (duration <= 0f)
            {
                loop = 0;
                x = 1f;
            }
            else
            {
                loop = (int)(p / duration);
                x = (p - loop * duration) / duration;
            }
            Render(loop, x);
            if (!done) completed = false;
            else if (!completed)
            {
                completed = true;
                if (onComplete != null) onComplete();
                if (parent == null) Kill();
            }
        }

        /// <summary>Shows loop number <paramref name="loop"/> at linear progress <paramref name="x"/> (0..1).</summary>
        internal virtual void Render(int loop, float x)
        {
            bool backwards = loopType == LoopType.Yoyo && (loop & 1) == 1;
            float t = EaseCurves.Evaluate(ease, backwards ? 1f - x : x, overshoot);
            if (loopType == LoopType.Incremental) t += loop;
            Apply(t);
        }

        /// <summary>Back to the start value (used when a sequence restarts a loop).</summary>
        internal virtual void Rewind()
        {
            position = 0f;
            completed = false;
            if (started) Render(0, 0f);
        }

        /// <summary>Jumps to the end and fires OnComplete; an endless tween goes to the end of its current loop.</summary>
        public void Complete()
        {
            if (killed) return;
            if (loops < 0)
            {
                if (!started) Goto(0f);
                Render(duration > 0f ? (int)(position / duration) : 0, 1f);
                return;
            }
            Goto(duration * Math.Max(loops, 1));
        }

        /// <summary>Stops the tween for good (completing it first if asked) and fires OnKill.</summary>
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Complete();
            if (killed) return;
            killed = true;
            playing = false;
            DOTween.Remove(this);
            OnKilled();
            if (onKill != null) onKill();
        }

        internal virtual void OnKilled() { }

        public bool IsPlaying() { return !killed && playing && !completed; }

        public bool IsComplete() { return completed; }

        /// <summary>For coroutines: waits until the tween has completed or been killed.</summary>
        public YieldInstruction WaitForCompletion()
        {
            return DOTween.Runner.StartCoroutine(WaitRoutine());
        }

        IEnumerator WaitRoutine()
        {
            while (!killed && !completed) yield return null;
        }
    }

    /// <summary>A tween of one value, read and written through the delegates that the shortcut made.</summary>
    public sealed class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> apply;

        /// <param name="setup">Called when the tween starts: reads the start value and returns the
        /// setter of progress t (0 = start value, 1 = end value, unclamped).</param>
        internal Tweener(object target, float duration, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.setup = setup;
            DOTween.Add(this);
        }

        internal override void Startup() { apply = setup(); }

        internal override void Apply(float t) { apply(t); }
    }

    /// <summary>A timeline of tweens and intervals, played one after another.</summary>
    public sealed class Sequence : Tween
    {
        struct Entry { public float start; public Tween tween; }

        readonly List<Entry> entries = new List<Entry>();
        int lastLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
            DOTween.Add(this);
        }

        public Sequence Append(Tween t)
        {
            if (t == null || t.killed) return this;
            DOTween.Remove(t);
            t.parent = this;
            entries.Add(new Entry { start = duration, tween = t });
            duration += t.FullDuration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Startup() { lastLoop = 0; }

        internal override void Apply(float t) { }

        internal override void Render(int loop, float x)
        {
            if (loop != lastLoop)
            {
                // A new loop: the one before ends (its tweens complete), then everything goes back to the start.
                RenderAt(loopType == LoopType.Yoyo && (lastLoop & 1) == 1 ? 0f : duration);
                if (loopType == LoopType.Restart)
                    for (int i = entries.Count - 1; i >= 0; i--)
                        if (!entries[i].tween.killed) entries[i].tween.Rewind();
                lastLoop = loop;
            }
            bool backwards = loopType == LoopType.Yoyo && (loop & 1) == 1;
            RenderAt((backwards ? 1f - x : x) * duration);
        }

        void RenderAt(float time)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                Tween t = entries[i].tween;
                if (t.killed) continue;
                float local = time - entries[i].start;
                float full = t.FullDuration;
                if (local < 0f || (local == 0f && full > 0f))
                {
                    if (t.started && (t.position > 0f || t.completed)) t.Rewind();
                    continue;
                }
                if (t.completed && local >= full) continue;
                local = Math.Min(local, full);
                if (local < t.delay) continue;
                t.Goto(local - t.delay);
            }
        }

        internal override void Rewind()
        {
            base.Rewind();
            for (int i = entries.Count - 1; i >= 0; i--)
                if (!entries[i].tween.killed) entries[i].tween.Rewind();
            lastLoop = 0;
        }

        internal override void OnKilled()
        {
            foreach (Entry e in entries)
            {
                e.tween.killed = true;
                e.tween.playing = false;
            }
        }
    }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    /// <summary>The tween manager: keeps the running tweens and advances them once a frame.</summary>
    public static class DOTween
    {
        static readonly List<Tween> active = new List<Tween>();
        static TweenRunner runner;

        sealed class Settings : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
            {
                if (active.Capacity < tweenersCapacity + sequencesCapacity)
                    active.Capacity = tweenersCapacity + sequencesCapacity;
                return this;
            }
        }

        /// <summary>Creates the frame-loop runner. The recycling, safe-mode and log settings change nothing here.</summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            TweenRunner r = Runner;
            return new Settings();
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills every running tween whose target is <paramref name="target"/>; returns how many.</summary>
        public static int Kill(object target)
        {
            int count = 0;
            foreach (Tween t in active.ToArray())
            {
                if (t.killed || !ReferenceEquals(t.target, target)) continue;
                t.Kill();
                count++;
            }
            return count;
        }

        internal static TweenRunner Runner
        {
            get
            {
                if (runner == null)
                {
                    var go = new GameObject("[DOTween]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<TweenRunner>();
                }
                return runner;
            }
        }

        internal static void Add(Tween t)
        {
            TweenRunner r = Runner;
            active.Add(t);
        }

        internal static void Remove(Tween t)
        {
            active.Remove(t);
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                if (t.killed || t.parent != null) continue;
                try
                {
                    t.Advance(deltaTime);
                }
                catch (Exception e)
                {
                    // The tween's target or callback failed: it stops, as the error is logged.
                    Debug.LogException(e);
                    t.killed = true;
                    active.Remove(t);
                }
            }
        }
    }

    /// <summary>The hidden object whose Update drives every tween.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <param name="overshoot">How far the Back eases go past the end (1.70158 by default).</param>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.ease = ease;
            t.overshoot = overshoot;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <param name="loops">-1 loops for ever.</param>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onKill = action;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!t.killed) t.playing = true;
            return t;
        }
    }
}
