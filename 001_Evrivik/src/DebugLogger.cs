using Evrivik.RCTM.AI;
using Evrivik.RCTM.Debugging;

/// <summary>
/// The peeps' debug log. General messages are always written; while the debug window follows one
/// peep (the peep view is open), that peep's messages are written too.
/// </summary>
public class DebugLogger
{
	public enum DebugMsgType
	{
		GeneralMsg,
		SinglePeepMsg
	}

	private static DebugLogger instance;

	private bool windowOpen;
	private DebugMsgType windowType;
	private Actor watchedActor;

	public static DebugLogger Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new DebugLogger();
			}
			return instance;
		}
	}

	public void OpenDebugWindow(DebugMsgType type, Actor actor)
	{
		windowOpen = true;
		windowType = type;
		watchedActor = actor;
	}

	public void CloseDebugWindow()
	{
		windowOpen = false;
		watchedActor = null;
	}

	public void Log(Actor actor, DebugMsgType type, string message)
	{
		bool watched = windowOpen && windowType == DebugMsgType.SinglePeepMsg && actor == watchedActor;
		if (type == DebugMsgType.GeneralMsg || watched)
		{
			DebugTools.Log(message);
		}
	}
}
