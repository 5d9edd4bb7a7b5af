/*
 * Serializable pair naming a tracked event and whether it is active.
 */
using System;

namespace Evrivik.RCTM.Analytic
{
	[Serializable]
	public struct TrackingEventsData
	{
		public string eventName;
		public bool eventActive;
	}
}
