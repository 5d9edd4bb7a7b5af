/*
 * Void delegate type receiving one EventArgs argument and returning nothing.
 */
using System;

namespace Evrivik.RCTM.AI
{
	public delegate void AnimationCall(EventArgs args);
}
