/// <summary>
/// Event names for the casino, heliport, billboard, office and mall landmarks.
/// </summary>
public enum LandmarksEvents
{
	OnCasinoVFXDone,
	OnHeliportStateChanged,
	OnBillboardCooldownStarted,
	OnBillboardCooldownFinished,
	OnOfficeCollectAllStarted,
	OnOfficeCollectAllFinished,
	OnMallCardGiven
}
