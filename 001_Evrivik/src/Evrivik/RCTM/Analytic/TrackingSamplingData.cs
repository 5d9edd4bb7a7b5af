/*
 * Serializable holder for one sampling percentage; no range is enforced here.
 */
using System;

namespace Evrivik.RCTM.Analytic
{
	[Serializable]
	public struct TrackingSamplingData
	{
		public float samplingPercentage;
	}
}
