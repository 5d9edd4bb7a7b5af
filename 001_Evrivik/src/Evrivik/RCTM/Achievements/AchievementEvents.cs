/*
 * Declares the achievement UI event kinds, the progress states and the medal tiers, Bronze through
 * Gold.
 */
namespace Evrivik.RCTM.Achievements
{
	public enum AchievementEvents
	{
		ClaimAchievement,
		AchievementGoal,
		AchievementCheckMark,
		AchievementBubble
	}

	public enum AchievementState
	{
		InProgress,
		Resolved,
		Closed
	}

	public enum AchievementMedalType
	{
		Bronze,
		Silver,
		Gold
	}
}
