/*
 * Treats a ValueBin array as a histogram, where v is a bin's upper bound and f is its count.
 * AddValue counts a value in the first bin whose bound is at least the value; values above every
 * bound are not counted. Percentile estimates turn a fraction into a sample rank, walk the
 * cumulative counts to the bin holding that rank, and return the midpoint between that bin's bound
 * and the previous one.
 */
using UnityEngine;

namespace Unity.Performance
{
    public static class ValueBinUtils
        {
            public static void AddValue(this ValueBin[] bins, float value)
            {
                for (int i = 0; i < bins.Length; ++i)
                    if (value <= bins[i].v)
                    {
                        bins[i].f++;
                        break;
                    }
            }

            public static float EstimatedPercentile(this ValueBin[] bins, float percentile)
            {
                int nSamples = 0;
                foreach (var bin in bins)
                    nSamples += bin.f;

                return bins.EstimatedPercentile(nSamples, percentile);
            }
            /// <summary>
            /// With v=[1,2,3], f=[2,3,5], total 10 and percentile 0.5, the rank is 5; it drops to
            /// 3, then 0, then -5, so i ends at 2 and the result is (3+2)/2 = 2.5.
            /// </summary>
            public static float EstimatedPercentile(this ValueBin[] bins, int totalSamples, float percentile)
            {
                int nSamples = Mathf.RoundToInt(percentile * totalSamples);
                // Clamps the rank so a percentile of 1.0 maps to the last sample rather than one
                // past it.
                if (nSamples >= totalSamples)
                    nSamples = totalSamples - 1;

                int i = 0;
                while (nSamples >= 0 && i < bins.Length)
                    nSamples -= bins[i++].f;
                --i;
                // An empty array or a zero total leaves i at -1, so the method returns 0.
                if (i < 0)
                    return 0.0f;

                if (i >= bins.Length)
                    return bins[bins.Length - 1].v;

                // The first bin uses 0 as its lower bound.
                return (bins[i].v + (i > 0 ? bins[i - 1].v : 0.0f)) * 0.5f;
            }
        }
}
