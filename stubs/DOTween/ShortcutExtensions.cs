// Stand-in for DOTween (DG.Tweening): the DO... shortcuts that the game calls on engine objects.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly System.Random shakeRandom = new System.Random();

        // ---- Transform: position

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, V3(() => target.position, v => target.position = v, endValue, snapping));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.position.y,
                v => { Vector3 p = target.position; p.y = v; target.position = p; }, endValue));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, V3(() => target.localPosition, v => target.localPosition = v, endValue, snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.localPosition.x,
                v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.localPosition.y,
                v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue));
        }

        // ---- Transform: rotation

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, Rotation(target, endValue, mode, false));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(target, duration, Rotation(target, endValue, mode, true));
        }

        static Func<Action<float>> Rotation(Transform target, Vector3 endValue, RotateMode mode, bool local)
        {
            return () =>
            {
                Quaternion startRotation = local ? target.localRotation : target.rotation;
                Action<Quaternion> set = q => { if (local) target.localRotation = q; else target.rotation = q; };
                switch (mode)
                {
                    case RotateMode.LocalAxisAdd:
                        return t => target.localRotation = startRotation * Quaternion.Euler(endValue * t);
                    case RotateMode.FastBeyond360:
                        Vector3 startAngles = local ? target.localEulerAngles : target.eulerAngles;
                        Vector3 delta = endValue - startAngles;
                        return t => set(Quaternion.Euler(startAngles + delta * t));
                    default:
                        Quaternion endRotation = Quaternion.Euler(endValue);
                        return t => set(Quaternion.SlerpUnclamped(startRotation, endRotation, t));
                }
            };
        }

        // ---- Transform: scale

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, V3(() => target.localScale, v => target.localScale = v, endValue, false));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.localScale.x,
                v => { Vector3 s = target.localScale; s.x = v; target.localScale = s; }, endValue));
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.localScale.y,
                v => { Vector3 s = target.localScale; s.y = v; target.localScale = s; }, endValue));
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.localScale.z,
                v => { Vector3 s = target.localScale; s.z = v; target.localScale = s; }, endValue));
        }

        /// <summary>
        /// Swings the scale by <paramref name="punch"/> and back, <paramref name="vibrato"/> half-swings over the
        /// duration, fading out to the start scale; <paramref name="elasticity"/> (0..1) scales the swings below it.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t =>
                {
                    float swing = (float)Math.Sin(t * Math.PI * vibrato);
                    if (swing < 0f) swing *= Mathf.Clamp01(elasticity);
                    target.localScale = start + punch * (swing * (1f - t));
                };
            }).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Shakes the local position in its X/Y plane by up to <paramref name="strength"/>, changing direction
        /// <paramref name="vibrato"/> times a second and fading out to the start position.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                int steps = Math.Max(1, (int)(vibrato * duration));
                var offsets = new Vector3[steps + 1];
                for (int i = 1; i < steps; i++)
                {
                    // Each new direction is drawn from the whole circle, unrelated to the one
                    // before; DOTween's own shake takes a randomness argument (90 degrees by
                    // default) that keeps each new direction within that many degrees of the last,
                    // and this stub offers no such argument.
                    double angle = shakeRandom.NextDouble() * Math.PI * 2;
                    offsets[i] = new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0f);
                }
                return t =>
                {
                    float at = Mathf.Clamp01(t) * steps;
                    int i = Math.Min((int)at, steps - 1);
                    Vector3 offset = offsets[i] + (offsets[i + 1] - offsets[i]) * (at - i);
                    target.localPosition = start + offset * (strength * (1f - Mathf.Clamp01(t)));
                };
            }).SetEase(Ease.Linear);
        }

        /// <summary>Kills the running tweens of this object; returns how many.</summary>
        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }

        // ---- Colours

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.color.a,
                v => { Color c = target.color; c.a = v; target.color = c; }, endValue));
        }

        public static Tweener DOFade(this Outline target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.effectColor.a,
                v => { Color c = target.effectColor; c.a = v; target.effectColor = c; }, endValue));
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Color start = target.GetColor(property);
                return t => target.SetColor(property, new Color(
                    start.r + (endValue.r - start.r) * t, start.g + (endValue.g - start.g) * t,
                    start.b + (endValue.b - start.b) * t, start.a + (endValue.a - start.a) * t));
            });
        }

        // ---- Tweens

        /// <summary>Tweens the time scale of another tween.</summary>
        public static Tweener DOTimeScale(this Tween target, float endValue, float duration)
        {
            return new Tweener(target, duration, F(() => target.timeScale, v => target.timeScale = v, endValue));
        }

        // ---- helpers

        static Func<Action<float>> F(Func<float> get, Action<float> set, float endValue)
        {
            return () =>
            {
                float start = get();
                float delta = endValue - start;
                return t => set(start + delta * t);
            };
        }

        static Func<Action<float>> V3(Func<Vector3> get, Action<Vector3> set, Vector3 endValue, bool snapping)
        {
            return () =>
            {
                Vector3 start = get();
                Vector3 delta = endValue - start;
                return t =>
                {
                    Vector3 v = start + delta * t;
                    if (snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                    set(v);
                };
            };
        }
    }
}
