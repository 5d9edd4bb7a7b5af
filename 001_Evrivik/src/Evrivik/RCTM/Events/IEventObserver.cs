/*
 * Contract for receiving an event keyed by any IComparable, plus an untyped data payload.
 */
using System;

namespace Evrivik.RCTM.Events
{
	public interface IEventObserver
	{
		void HandleEvent(IComparable gameEvent, object data);
	}
}
