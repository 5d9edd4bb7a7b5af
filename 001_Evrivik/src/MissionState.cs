/// <summary>
/// A mission slot's state: Created by the constructor, NotStarted once given to its slot (its
/// objective listens from then on), InProgress after the first progress, Resolved when its
/// objective is reached and the reward waits, Closed when it must be replaced.
/// </summary>
public enum MissionState
{
	NotStarted,
	Created,
	InProgress,
	Resolved,
	Closed
}
