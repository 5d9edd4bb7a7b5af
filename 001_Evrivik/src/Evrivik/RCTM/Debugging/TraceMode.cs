/*
 * Selects the trace detail: full call stack, method only, or off.
 */
namespace Evrivik.RCTM.Debugging
{
	public enum TraceMode
	{
		Callstack,
		Method,
		Off
	}
}
