/*
 * Tuning for the fortune teller game: allowed time, score step, distribution and card flip
 * durations, and score brackets.
 */
using System;

public partial class FortuneTellerGameplayData
{
	public int timeAllowed;
	public int scoreIncrement;
	public float distributionDuration;
	public float cardFlipDuration;
	public int[] scoreBracket;
}
