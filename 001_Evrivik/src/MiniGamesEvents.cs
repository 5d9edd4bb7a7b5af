/// <summary>
/// Event names for mini-game start, stop, scoring, rewards and taps.
/// </summary>
public enum MiniGamesEvents
{
	OnMiniGameStarted,
	OnMiniGameStopped,
	ScoreBracketUpdated,
	OnRewardVFXDone,
	OnFortuneTellerCardTapped,
	OnMoleTapped,
	OnMoleAnimationFinished
}
