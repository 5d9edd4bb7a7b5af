/*
 * Void callback type whose only parameter is an EventArgs instance.
 */
using System;

namespace Evrivik.RCTM.AI.Peeps
{
	public delegate void AIControllerActionFinished(EventArgs args);
}
