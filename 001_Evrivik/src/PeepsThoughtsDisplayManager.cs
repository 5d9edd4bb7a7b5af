using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using UnityEngine;

/// <summary>
/// Decides which thought a peep shows, from the thought-bubble trigger tables
/// (PeepsThoughtsParameters), and puts the bubbles in the thought bubbles view. Every thought goes
/// through its table interval (ShouldFlagBubble) and restarts it when shown.
/// </summary>
public class PeepsThoughtsDisplayManager
{
	private const string BubblePrefabPath = "ThoughtBubbles/PeepThoughtBubble";
	private const string ThoughtStringsTable = "PB_Strings";
	private const string ThoughtColorsTable = "PB_Colors";

	/// <summary>
	/// The texts of one thought type.
	/// </summary>
	[Serializable]
	public class PeepThoughtStrings
	{
		public PeepThoughtEventArgs.ThoughtType thoughtType;
		public PeepThoughtString[] strings;
	}

	private static PeepsThoughtsDisplayManager instance;

	private readonly PeepsThoughtsParameters parameters = new PeepsThoughtsParameters();
	private Dictionary<PeepThoughtEventArgs.ThoughtType, PeepThoughtString[]> thoughtStrings;
	private List<PeepBubbleColor> thoughtColors;
	private GameObject thoughtBubblesParent;

	// Level from which the booth of each coverage can be built; below it its thoughts are not shown.
	private int infoBoothLevel = int.MaxValue;
	private int mechanicBoothLevel = int.MaxValue;
	private int janitorBoothLevel = int.MaxValue;
	private int entertainerBoothLevel = int.MaxValue;

	public static PeepsThoughtsDisplayManager Instance
	{
		get
		{
			if (instance == null)
			{
				Initialize();
			}
			return instance;
		}
	}

	public PeepsThoughtsParameters Parameters
	{
		get { return parameters; }
	}

	/// <summary>
	/// Loads the trigger tables and starts the bubble timers (again when called again, for a new
	/// park; an open thought bubbles view stays known).
	/// </summary>
	public static void Initialize()
	{
		GameObject openedViewParent = instance != null ? instance.thoughtBubblesParent : null;
		instance = new PeepsThoughtsDisplayManager();
		instance.thoughtBubblesParent = openedViewParent;
		instance.parameters.Initialize();
		instance.parameters.SummarizeParkEntitiesParameters();
	}

	/// <summary>
	/// Reads from the card database the lowest unlock level of each booth kind.
	/// </summary>
	public void LoadLevelRequirementsFromCards()
	{
		infoBoothLevel = mechanicBoothLevel = janitorBoothLevel = entertainerBoothLevel = int.MaxValue;
		List<BaseParkEntityData> utilities = CardDatabase.UtilityDatabase;
		if (utilities == null)
		{
			return;
		}

		for (int i = 0, count = utilities.Count; i < count; i++)
		{
			BaseParkEntityData data = utilities[i];
			if (data is InfoBoothData) infoBoothLevel = Math.Min(infoBoothLevel, data.levelUnlock);
			else if (data is MaintenanceData) mechanicBoothLevel = Math.Min(mechanicBoothLevel, data.levelUnlock);
			else if (data is JanitorBoothData) janitorBoothLevel = Math.Min(janitorBoothLevel, data.levelUnlock);
			else if (data is EntertainerData) entertainerBoothLevel = Math.Min(entertainerBoothLevel, data.levelUnlock);
		}
	}

	#region Thought choice

	/// <summary>
	/// The thought if its interval has passed, else None.
	/// </summary>
	private PeepThoughtEventArgs.ThoughtType IfDue(PeepThoughtEventArgs.ThoughtType thought)
	{
		return parameters.ShouldFlagBubble(thought) ? thought : PeepThoughtEventArgs.ThoughtType.None;
	}

	public PeepThoughtEventArgs.ThoughtType GetJanitorDirtyTriggerThought()
	{
		return IfDue(PeepThoughtEventArgs.ThoughtType.JanitorDirtyTrigger);
	}

	public PeepThoughtEventArgs.ThoughtType GetPeepTrainTriggerThought()
	{
		return parameters.ShouldFlagPeepTrainBubble(PeepThoughtEventArgs.ThoughtType.ExitTrainStation)
			? PeepThoughtEventArgs.ThoughtType.ExitTrainStation : PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// A very cheap or very expensive entrance makes the arriving peeps say so.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetParkEntranceThought()
	{
		EntrancePriceBonusTypeEnum status = SimulationManager.Instance.GetEntrancePriceBonusStatus();
		if (status == EntrancePriceBonusTypeEnum.VeryCheap)
		{
			return IfDue(PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryCheap);
		}
		if (status == EntrancePriceBonusTypeEnum.VeryExpensive || status == EntrancePriceBonusTypeEnum.TooExpensive)
		{
			return IfDue(PeepThoughtEventArgs.ThoughtType.ParkEntranceVeryExpensive);
		}
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	public PeepThoughtEventArgs.ThoughtType GetMoodThought(Actor.PeepSatisfactionState state)
	{
		switch (state)
		{
			case Actor.PeepSatisfactionState.VeryHappy: return PeepThoughtEventArgs.ThoughtType.ReachedEuphoric;
			case Actor.PeepSatisfactionState.Happy: return PeepThoughtEventArgs.ThoughtType.ReachedVeryHappy;
			case Actor.PeepSatisfactionState.Neutral: return PeepThoughtEventArgs.ThoughtType.ReachedSlightlyHappy;
			default: return PeepThoughtEventArgs.ThoughtType.ReachedNeutral;
		}
	}

	/// <summary>
	/// The leaving thought of a peep whose visit is over, by its satisfaction; None while the
	/// leaving interval runs.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetLeavingThought(Actor.PeepSatisfactionState state)
	{
		if (!parameters.ShouldFlagBubble(PeepThoughtEventArgs.ThoughtType.DecidedToLeavePark))
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		switch (state)
		{
			case Actor.PeepSatisfactionState.VeryHappy: return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkEuphoric;
			case Actor.PeepSatisfactionState.Happy: return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkVeryHappy;
			case Actor.PeepSatisfactionState.Neutral: return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkSlightlyHappy;
			default: return PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkNeutral;
		}
	}

	/// <summary>
	/// A peep leaving for a need at zero says so only while the park's presimulated satisfaction of
	/// that need is inside the leave-at-zero band of the table.
	/// </summary>
	public bool CheckPresimSatisfactionThresholds(PeepThoughtEventArgs.ThoughtType thoughtType, Actor actor)
	{
		PeepsThoughtsDatabaseClasses.PBTriggersLeaveZero triggers = parameters.pbTriggersLeaveZero;
		SimulationManager simulation = SimulationManager.Instance;
		float satisfaction;
		switch (thoughtType)
		{
			case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun: satisfaction = simulation.GetFunSatisfactionValue(); break;
			case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene: satisfaction = simulation.GetHygieneSatisfactionValue(); break;
			case PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood: satisfaction = simulation.GetFoodSatisfactionValue(); break;
			default: satisfaction = simulation.GetParkSatisfactionValue(); break;
		}
		return satisfaction >= triggers.leaveZeroCheckTresholdMin && satisfaction <= triggers.leaveZeroCheckTresholdMax;
	}

	/// <summary>
	/// A need (0 to 1) under the critical threshold of the table gives its critical thought, fun
	/// first, then food, then hygiene.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetCriticalConditionThought(float fun, float food, float hygiene, Actor actor)
	{
		float threshold = parameters.criticalTriggers.criticalCheckTresholdMin;
		if (fun <= threshold) return IfDue(PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFun);
		if (food <= threshold) return IfDue(PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionFood);
		if (hygiene <= threshold) return IfDue(PeepThoughtEventArgs.ThoughtType.ReachedCriticalConditionHygiene);
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// A peep tells its mood once it has visited the mid-life number of entities.
	/// </summary>
	public bool ShouldPeepDisplayMidLifeMoodThought(int visitedEntitiesCount)
	{
		return visitedEntitiesCount >= parameters.midLifeTriggers.midLifeTrigger
			&& parameters.ShouldFlagBubble(PeepThoughtEventArgs.ThoughtType.ReachedMidLife);
	}

	public bool ShouldNoticeDecoration(ParkEntity entity)
	{
		DecoratedBrick decoratedBrick = entity != null ? entity.construction.GetBrick<DecoratedBrick>() : null;
		return decoratedBrick != null
			&& decoratedBrick.DecoValue >= parameters.decorationTriggers.decoratedValueTrigger
			&& parameters.ShouldFlagBubble(PeepThoughtEventArgs.ThoughtType.DecorationFeedback);
	}

	/// <summary>
	/// True with the entertainer when the peep stands on a tile an entertainer covers.
	/// </summary>
	public bool ShouldNoticeEntertainer(GuestActor actor, out ParkEntity entertainer)
	{
		entertainer = null;
		WorldBlock block = actor.Awareness.GetCurrentBlock();
		List<ParkEntity> entertainers;
		if (block == null
			|| !CoverageSystem.Instance().EntertainerByPathTile.TryGetValue(block.index, out entertainers)
			|| entertainers.Count == 0
			|| !parameters.ShouldFlagBubble(PeepThoughtEventArgs.ThoughtType.EntertainerFeedback))
		{
			return false;
		}
		entertainer = entertainers[0];
		return true;
	}

	public PeepThoughtEventArgs.ThoughtType GetInfoBoothCoverageThought()
	{
		PeepsThoughtsDatabaseClasses.PBTriggersCoverage triggers = parameters.coverageTriggers;
		return GetCoverageThought(CoverageSystem.CoverageType.Infobooth, infoBoothLevel, triggers.infoBoothCoverageLowTrigger, triggers.infoBoothCoverageHighTrigger,
			PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageLow, PeepThoughtEventArgs.ThoughtType.InfoBoothCoverageHigh);
	}

	public PeepThoughtEventArgs.ThoughtType GetMechanicBoothCoverage()
	{
		PeepsThoughtsDatabaseClasses.PBTriggersCoverage triggers = parameters.coverageTriggers;
		return GetCoverageThought(CoverageSystem.CoverageType.Maintenance, mechanicBoothLevel, triggers.mechaBoothCoverageLowTrigger, triggers.mechaBoothCoverageHighTrigger,
			PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageLow, PeepThoughtEventArgs.ThoughtType.MechanicBoothCoverageHigh);
	}

	public PeepThoughtEventArgs.ThoughtType GetJanitorBoothCoverage()
	{
		PeepsThoughtsDatabaseClasses.PBTriggersCoverage triggers = parameters.coverageTriggers;
		return GetCoverageThought(CoverageSystem.CoverageType.Janitor, janitorBoothLevel, triggers.janitorBoothCoverageLowTrigger, triggers.janitorBoothCoverageHighTrigger,
			PeepThoughtEventArgs.ThoughtType.JanitorCoverageLow, PeepThoughtEventArgs.ThoughtType.JanitorCoverageHigh);
	}

	public PeepThoughtEventArgs.ThoughtType GetEntertainerBoothCoverage()
	{
		PeepsThoughtsDatabaseClasses.PBTriggersCoverage triggers = parameters.coverageTriggers;
		return GetCoverageThought(CoverageSystem.CoverageType.Entertainer, entertainerBoothLevel, triggers.entertainerBoothCoverageLowTrigger, triggers.entertainerBoothCoverageHighTrigger,
			PeepThoughtEventArgs.ThoughtType.EntertainerCoverageLow, PeepThoughtEventArgs.ThoughtType.EntertainerCoverageHigh);
	}

	/// <summary>
	/// The park's coverage (0 to 1) of a booth kind: at or under low gives the low thought, at or
	/// over high the high one; nothing before the player can build that booth.
	/// </summary>
	private PeepThoughtEventArgs.ThoughtType GetCoverageThought(CoverageSystem.CoverageType type, int levelRequired, float low, float high,
		PeepThoughtEventArgs.ThoughtType lowThought, PeepThoughtEventArgs.ThoughtType highThought)
	{
		if (Account.Instance.PlayerLevel < levelRequired)
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		float coverage = CoverageSystem.Instance().GetCoverageForType(type);
		if (coverage <= low) return IfDue(lowThought);
		if (coverage >= high) return IfDue(highThought);
		return PeepThoughtEventArgs.ThoughtType.None;
	}

	/// <summary>
	/// A building loaded over the capacity ratio of the table: the park lacks buildings of its kind.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetBuildingCapacityThought(ParkEntity entity, Actor actor)
	{
		BasicBrick basicBrick = entity != null ? entity.construction.GetBrick<BasicBrick>() : null;
		if (basicBrick == null || basicBrick.GetRideLoad(false) < parameters.capacityTriggers.capacityRatioValueTrigger)
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		switch (entity.parkEntityData.cardType)
		{
			case CardTypeEnum.Resto: return IfDue(PeepThoughtEventArgs.ThoughtType.NotEnoughResto);
			case CardTypeEnum.Utilities: return entity.parkEntityData is BathroomData ? IfDue(PeepThoughtEventArgs.ThoughtType.NotEnoughToilet) : PeepThoughtEventArgs.ThoughtType.None;
			default: return IfDue(PeepThoughtEventArgs.ThoughtType.NotEnoughRide);
		}
	}

	/// <summary>
	/// A ride or restaurant whose visitors' satisfaction is under the quality ratio of the table.
	/// </summary>
	public PeepThoughtEventArgs.ThoughtType GetBuildingQualityThought(ParkEntity entity, Actor actor)
	{
		BasicBrick basicBrick = entity != null ? entity.construction.GetBrick<BasicBrick>() : null;
		if (basicBrick == null || basicBrick.AvgSatisfaction >= parameters.qualityTriggers.qualityRatioValueTrigger)
		{
			return PeepThoughtEventArgs.ThoughtType.None;
		}
		switch (entity.parkEntityData.cardType)
		{
			case CardTypeEnum.Resto: return IfDue(PeepThoughtEventArgs.ThoughtType.BadFoodQuality);
			case CardTypeEnum.FlatRide:
			case CardTypeEnum.BYO:
			case CardTypeEnum.Blueprint: return IfDue(PeepThoughtEventArgs.ThoughtType.BadRideQuality);
			default: return PeepThoughtEventArgs.ThoughtType.None;
		}
	}

	#endregion

	#region Bubbles

	public void OnThoughtBubblesViewOpened(GameObject parent)
	{
		thoughtBubblesParent = parent;
	}

	public void OnThoughtBubblesViewClosed()
	{
		thoughtBubblesParent = null;
	}

	/// <summary>
	/// A tap in the park closes the opened bubble text.
	/// </summary>
	public void OnThoughtBubblesViewTapped()
	{
		PeepThoughtBubbleComponent.DismissThoughtBubbleText();
	}

	/// <summary>
	/// Shows the thought above the peep, when the thought bubbles view is open.
	/// </summary>
	public void CreateThoughtBubble(GuestPeepComponent peep, PeepThoughtEventArgs thought)
	{
		PeepThoughtBubbleComponent bubble = InstantiateBubble();
		if (bubble != null)
		{
			bubble.ConfigureThoughtBubble(peep, thought);
			parameters.SetLastFlaggedBubbleTime(thought.type);
		}
	}

	public void CreatePeepTrainThoughtBubble(PeepTrainStationComponent peep, PeepThoughtEventArgs thought)
	{
		PeepThoughtBubbleComponent bubble = InstantiateBubble();
		if (bubble != null)
		{
			bubble.ConfigureTrainThoughtBubble(peep, thought);
			parameters.SetLastFlaggedBubbleTime(thought.type);
		}
	}

	private PeepThoughtBubbleComponent InstantiateBubble()
	{
		if (thoughtBubblesParent == null)
		{
			return null;
		}
		GameObject prefab = Resources.Load<GameObject>(BubblePrefabPath);
		if (prefab == null)
		{
			return null;
		}
		GameObject bubbleObject = UnityEngine.Object.Instantiate(prefab, thoughtBubblesParent.transform);
		return bubbleObject.GetComponent<PeepThoughtBubbleComponent>();
	}

	#endregion

	#region Texts

	/// <summary>
	/// One of the texts of the thought's type, at random; null when the table has none.
	/// </summary>
	public PeepThoughtString GetMessageToDisplay(PeepThoughtEventArgs thought)
	{
		if (thoughtStrings == null)
		{
			thoughtStrings = new Dictionary<PeepThoughtEventArgs.ThoughtType, PeepThoughtString[]>();
			List<PeepThoughtStrings> rows = GameDataManager.GetListFromDatabase<PeepThoughtStrings>(ThoughtStringsTable, true, GameStatus.MainPark);
			if (rows != null)
			{
				for (int i = 0; i < rows.Count; i++)
				{
					thoughtStrings[rows[i].thoughtType] = rows[i].strings;
				}
			}
		}

		PeepThoughtString[] strings;
		if (thought == null || !thoughtStrings.TryGetValue(thought.type, out strings) || strings == null || strings.Length == 0)
		{
			return null;
		}
		return strings[RandomNumberGenerator.Instance.Range(0, strings.Length)];
	}

	/// <summary>
	/// A friend's name at random, for the texts that name one; an empty string without friends.
	/// </summary>
	public string GetFriendNameToDisplay()
	{
		List<FriendInfo> friends = SocialPlatformsManager.Instance.GetFriendsList();
		if (friends == null || friends.Count == 0)
		{
			return string.Empty;
		}
		return friends[RandomNumberGenerator.Instance.Range(0, friends.Count)].Name;
	}

	/// <summary>
	/// The text colour of positive or negative thoughts, from the colour table ("#RRGGBB"); black
	/// (chosen here: the code gives no default) when the table has none.
	/// </summary>
	public Color GetThoughtTextColor(PeepThoughtString thoughtString)
	{
		if (thoughtColors == null)
		{
			thoughtColors = GameDataManager.GetListFromDatabase<PeepBubbleColor>(ThoughtColorsTable, true, GameStatus.MainPark) ?? new List<PeepBubbleColor>();
		}

		PeepBubbleColor bubbleColor = thoughtColors.Find(e => e.isPositive == thoughtString.isPositive);
		return UiTools.GetColorFromHexCode(bubbleColor != null ? bubbleColor.color : null, Color.black);
	}

	#endregion
}
