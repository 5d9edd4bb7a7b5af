/*
 * Plain data holders for an arcade mini game: per-rarity scores, building depth values and stars
 * for AI targets, gameplay timings with score brackets, and spawn and wave tuning. The classes are
 * partial, so other declarations may add members.
 */
using System;

public partial class ArcadeAIData
{
	public int commonScore;
	public int rareScore;
	public int epicScore;
	public int legendaryScore;
	public float buildingFront;
	public float buildingMiddle;
	public float buildingBack;
	public float stars;
}

public partial class ArcadeGameplayData
{
	public float stunTime;
	public float recoverTime;
	public float shotCooldown;
	public float rocketSpeed;
	public float sineWidth;
	public int[] scoreBracket;
}

public partial class ArcadeScoreData
{
	public float aiMovementSpeed;
	public float waveTimerMin;
	public float waveTimerMax;
	public int aiCount;
	public float commonSpawn;
	public float rareSpawn;
	public float epicSpawn;
	public float legendarySpawn;
}
