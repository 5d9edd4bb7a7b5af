/*
 * Declares a no-result delegate type over a single EventArgs argument.
 */
using System;

namespace Evrivik.RCTM.AI.Peeps
{
	public delegate void AnimationEnded(EventArgs args);
}
