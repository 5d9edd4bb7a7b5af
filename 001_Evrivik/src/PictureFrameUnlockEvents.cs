/// <summary>
/// Ways a photo frame gets unlocked; dispatched to the screenshot manager.
/// </summary>
public enum PictureFrameUnlockEvents
{
	Champion,
	PeepBubble,
	DoubleXP,
	SpecificCard,
	Seasonal,
	Peepstagram
}
