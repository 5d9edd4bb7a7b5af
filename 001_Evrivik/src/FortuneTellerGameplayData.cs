using System;

/// <summary>
/// Names the art pool used for the fortune teller game.
/// </summary>
[Serializable]
public class FortuneTellerArtPoolData
{
	public string artPool;
}
/// <summary>
/// Fortune teller timing and score thresholds.
/// </summary>
[Serializable]
public class FortuneTellerGameplayData
{
	public int timeAllowed;
	public int scoreIncrement;
	public float distributionDuration;
	public float cardFlipDuration;
	public int[] scoreBracket;
}
