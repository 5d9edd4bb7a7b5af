// Stand-in for DOTween (DG.Tweening): the ease curves, loop types and rotate modes that the game names.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        OutQuad,
        InCubic, OutCubic, InOutCubic,
        InOutExpo,
        InCirc, OutCirc,
        InBack, OutBack, InOutBack,
        OutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>Fast: shortest way to the end angles; FastBeyond360: the angles as given, past 360;
    /// LocalAxisAdd: the end value is added to the start rotation around the local axes.</summary>
    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public enum LogBehaviour { ErrorsOnly }

    public delegate void TweenCallback();

    internal static class EaseCurves
    {
        const float HalfPi = (float)(Math.PI / 2);

        /// <summary>Eased progress for linear progress x in [0, 1]; Back eases overshoot by <paramref name="s"/>.</summary>
        internal static float Evaluate(Ease ease, float x, float s)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(x * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(x * HalfPi);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * x) - 1f) / 2f;
                case Ease.OutQuad: return 1f - (1f - x) * (1f - x);
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: return 1f - Cube(1f - x);
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f - Cube(-2f * x + 2f) / 2f;
                case Ease.InOutExpo:
                    if (x <= 0f || x >= 1f) return x <= 0f ? 0f : 1f;
                    return x < 0.5f ? (float)Math.Pow(2, 20 * x - 10) / 2f : (2f - (float)Math.Pow(2, -20 * x + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0, 1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (x - 1) * (x - 1)));
                case Ease.InBack: return (s + 1f) * x * x * x - s * x * x;
                case Ease.OutBack: return 1f + (s + 1f) * Cube(x - 1f) + s * (x - 1f) * (x - 1f);
                case Ease.InOutBack:
                    float s2 = s * 1.525f;
                    return x < 0.5f ? (2 * x) * (2 * x) * ((s2 + 1) * 2 * x - s2) / 2f
                        : ((2 * x - 2) * (2 * x - 2) * ((s2 + 1) * (x * 2 - 2) + s2) + 2) / 2f;
                case Ease.OutBounce: return OutBounce(x);
                default: return x;
            }
        }

        static float Cube(float v) { return v * v * v; }

        static float OutBounce(float x)
        {
            const float n = 7.5625f, d = 2.75f;
            if (x < 1f / d) return n * x * x;
            if (x < 2f / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
            if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
            x -= 2.625f / d;
            return n * x * x + 0.984375f;
        }
    }
}
