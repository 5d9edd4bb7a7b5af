/*
 * Extends the card stats panel with a two-page view of a coaster blueprint's saved statistics.
 * After the base setup, a blueprint card opens on the left page. The arrow handlers rebuild the
 * stat lists for the chosen page. Each page shows only the arrow that leads to the other page.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BigCardStatsUI : CardStatsUI
{
	private static readonly string string_CurrentLength = "CurrentLength";

	private static readonly string string_Duration = "Duration";

	private static readonly string string_AvHeight = "AvHeight";

	private static readonly string string_AvSpeed = "AvSpeed";

	private static readonly string string_AvBanking = "AvBanking";

	private static readonly string string_DropCount = "DropCount";

	private static readonly string string_AirTimeCount = "AirTimeCount";

	private static readonly string string_InversionCount = "InversionCount";

	/// <summary>
	/// These page constants mirror the -1 and 1 literals that AddBlueprintStats and the arrow
	/// handlers pass directly.
	/// </summary>
	private const int rightPage = 1;

	private const int leftPage = -1;

	[SerializeField]
	private Image arrowRight;

	[SerializeField]
	private Image arrowLeft;

	public override void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false)
	{
		// Unity's overloaded equality treats a destroyed component as null, so a card destroyed
		// before this call is skipped.
		if (!(this == null))
		{
			base.Initialize(entityData, showLevel, isOpeningCard, afterAnim);
			// Only blueprint coasters get the paged stats, and they always start on the left page,
			// whatever page was shown before.
			if (bigCard.entity is BlueprintCoasterData)
			{
				AddBlueprintStats(-1);
			}
		}
	}

	/// <summary>
	/// Expects bigCard.entity to be a BlueprintCoasterData. The page value -1 lists ratings,
	/// capacity, storage and durability, and 1 lists length, timing, averages and element counts.
	/// Any other value only empties the lists and leaves both arrows as they were.
	/// </summary>
	private void AddBlueprintStats(int page)
	{
		for (int i = 0; i < statListContents.Length; i++)
		{
			// Children are removed from the last index down so removal never shifts an index still
			// to be visited. DestroyImmediate takes them out at once, so old rows are gone before
			// the new rows are added in the same frame.
			for (int num = statListContents[i].transform.childCount - 1; num >= 0; num--)
			{
				UnityEngine.Object.DestroyImmediate(statListContents[i].transform.GetChild(num).gameObject);
			}
		}
		BlueprintCoasterData blueprintCoasterData = bigCard.entity as BlueprintCoasterData;
		CoasterSaveData coasterSaveData = blueprintCoasterData.CoasterSaveData;
		if (page == -1)
		{
			AddStatItemPrefab(CardStatsUI.string_Intensity, coasterSaveData.intensity, coasterSaveData.intensity, 0, 0, false);
			AddStatItemPrefab(CardStatsUI.string_Excitement, coasterSaveData.excitement, coasterSaveData.excitement, 0, 0, false);
			AddStatItemPrefab(CardStatsUI.string_Nausea, coasterSaveData.nausea, coasterSaveData.nausea, 0, 0, false);
			AddStatItemPrefab(CardStatsUI.string_MaxLoad, coasterSaveData.maxCapacity, coasterSaveData.maxCapacity, 0, 1, false);
			AddStatItemPrefab(CardStatsUI.string_MaxStorage, coasterSaveData.storage, coasterSaveData.storage, 0, 1, false);
			AddStatItemPrefab(CardStatsUI.string_Durability, blueprintCoasterData.Durability, blueprintCoasterData.Durability, 0, 1, true);
			arrowRight.enabled = true;
			arrowLeft.enabled = false;
		}
		else if (page == 1)
		{
			AddStatItemPrefab(string_CurrentLength, coasterSaveData.lenght, coasterSaveData.lenght, 0, 0, false);
			AddStatItemPrefab(string_Duration, coasterSaveData.duration, coasterSaveData.duration, 0, 0, false);
			AddStatItemPrefab(string_AvHeight, coasterSaveData.avHeight, coasterSaveData.avHeight, 0, 0, false);
			AddStatItemPrefab(string_AvSpeed, coasterSaveData.avSpeed, coasterSaveData.avSpeed, 0, 0, false);
			AddStatItemPrefab(string_AvBanking, coasterSaveData.avBanking, coasterSaveData.avBanking, 0, 1, false);
			AddStatItemPrefab(string_DropCount, coasterSaveData.dropCount, coasterSaveData.dropCount, 0, 1, false);
			AddStatItemPrefab(string_AirTimeCount, coasterSaveData.airTimeCount, coasterSaveData.airTimeCount, 0, 1, false);
			AddStatItemPrefab(string_InversionCount, coasterSaveData.inversionCount, coasterSaveData.inversionCount, 0, 1, false);
			arrowRight.enabled = false;
			arrowLeft.enabled = true;
		}
	}

	public void UI_LeftArrowPressed()
	{
		AddBlueprintStats(-1);
	}

	public void UI_RightArrowPressed()
	{
		AddBlueprintStats(1);
	}
}
