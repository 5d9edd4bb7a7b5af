/*
 * Records the general state of one placed park entity: grid position, card ID, rotation, price,
 * collect times, presimulation figures, durability bonus and GUID. Each of these comes from
 * optional bricks on its construction. It has no file of its own, because SAVE_PATH returns null
 * and Save does nothing. For BYO cards, compiling also creates, fills and saves a separate
 * CoasterSaveData, so compiling writes that coaster file as a side effect.
 */
using Evrivik.RCTM.DataManager;
using System;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.DeLorean;
using Dreamteck.Splines;

[Serializable]
public class ParkEntitySaveData : SaveData<ParkEntity, ParkEntitySaveData>
{
	public Point positionInGrid;
	public string identificationName;
	public ParkConstants.RotationAngleMultiplier rotation;

	public int currentPrice;
	
	public float peepsPerHourPresimulation;
	public int numRequestsPresimulation;
	public float cashFlowPresimulation;
	
	public int durabilityBonus;
	public string lastCashCollectDateTimeString;
	public string lastHeartCollectDateTimeString;

	public float loadPresimulation;
	public float avgSatisfaction;

	public string guid;

	public string parkEntityName;	
	public int	parkEntityInstanceNumber;

	public string mainColorCardId;
	public string secondaryColorCardId;
	public string detailColorCardId;

	public string mainTrainColorCardId;
	public string secondaryTrainColorCardId;
	public string detailTrainColorCardId;

	public string mainTrackColorCardId;
	public string secondaryTrackColorCardId;
	public string detailTrackColorCardId;
	
	public bool hasPathTextureBase;
	public string appliedSkinId;

	/// <summary>
	/// Not serialized, so it is false again after every load.
	/// </summary>
	[NonSerialized]
	public bool isOpen = false;

	public ParkEntitySaveData()  { }

	public override string SAVE_PATH
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// The override has an empty body, so calling Save on this type writes nothing.
	/// </summary>
	public override void Save()
	{
	}

	protected override ParkEntitySaveData CompileSaveData(ParkEntity parkEntityToSave)
	{
		this.positionInGrid = parkEntityToSave.PositionInGrid;
		this.identificationName = parkEntityToSave.parkEntityData.identificationName;
		this.rotation = parkEntityToSave.GetRotation();

		// Reset first so an entity without a CollectableBrick saves 0 rather than a price left
		// over from an earlier compile.
		this.currentPrice = 0;

		// Each brick is optional. When one is missing, its fields keep whatever they held before,
		// because only the price is reset.
		CollectableBrick collectableBirck = parkEntityToSave.construction.GetBrick<CollectableBrick>();

		if (collectableBirck != null)
		{
			this.currentPrice = collectableBirck.CurrentPrice;
			this.lastCashCollectDateTimeString = JsonUtilityX.DateTime2String(collectableBirck.LastCashCollectDateTime);
		}

		SecurityGuardBrick securityGuardBrick = parkEntityToSave.construction.GetBrick<SecurityGuardBrick>();

		if (securityGuardBrick != null)
		{
			// This field takes the security guard's next collect time, not a past one.
			this.lastHeartCollectDateTimeString = JsonUtilityX.DateTime2String(securityGuardBrick.NextHeartCollectDataTime);
		}

		BasicBrick basicBrick = parkEntityToSave.construction.GetBrick<BasicBrick>();

		if (basicBrick != null)
		{
			this.peepsPerHourPresimulation = basicBrick.PeepsPerHourPresimulation;
			this.numRequestsPresimulation = basicBrick.NumRequestsPresimulation;
			this.cashFlowPresimulation = basicBrick.CashFlowPresimulation;
			this.loadPresimulation = basicBrick.LoadPresimulation;
			this.avgSatisfaction = basicBrick.AvgSatisfaction;
		}

		BreakableBrick breakableBrick = parkEntityToSave.construction.GetBrick<BreakableBrick>();

		if (breakableBrick != null)
		{
			this.durabilityBonus = breakableBrick.DurabilityBonusValue;
		}

		// The UniqueId is stored as a string so it can go through serialization.
		this.guid = parkEntityToSave.UniqueId.ToString();
		this.parkEntityInstanceNumber = parkEntityToSave.instanceNumber;

		if (parkEntityToSave.parkEntityData.cardType == CardTypeEnum.BYO)
		{
			// Passing true registers the coaster data with the server save system. Every BYO
			// compile then fills the coaster data and writes it at once.
			CoasterSaveData coasterSaveData = new CoasterSaveData(parkEntityToSave, true);
			coasterSaveData.FillSaveDataObject(parkEntityToSave);
			coasterSaveData.Save();
		}


		return this;
	}
}
