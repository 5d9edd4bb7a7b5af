public enum TutorialEvent
{
	/// <summary>
	/// A tutorial trigger; the data is the trigger's name.
	/// </summary>
	Tutorial,
	TutorialViewOpened,
	TutorialViewClosed,
	SequenceCompleted,
	CoasterTrackIsClosed,
	OpenTerraforming
}
