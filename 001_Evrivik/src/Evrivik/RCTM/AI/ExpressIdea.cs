/*
 * Declares a callback type taking EventArgs, with no return value.
 */
using System;

namespace Evrivik.RCTM.AI
{
	public delegate void ExpressIdea(EventArgs args);
}
