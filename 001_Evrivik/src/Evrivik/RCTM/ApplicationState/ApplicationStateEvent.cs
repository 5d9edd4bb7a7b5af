/*
 * Lists the application lifecycle events minimized, resumed and quit, numbered 0 to 2.
 */
namespace Evrivik.RCTM.ApplicationState
{
	public enum ApplicationStateEvent
	{
		ApplicationMinimized,
		ApplicationResumed,
		ApplicationQuit
	}
}
