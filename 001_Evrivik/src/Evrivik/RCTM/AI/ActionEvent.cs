/*
 * Declares a void callback type that takes a single EventArgs.
 */
using System;

namespace Evrivik.RCTM.AI
{
	public delegate void ActionEvent(EventArgs args);
}
