/*
 * Stores the track layout and ride statistics of one custom-built (BYO) coaster in its own file,
 * apart from the general park entity record. Both constructors take a name and an instance number,
 * either from a ParkEntitySaveData or from a live ParkEntity. They build the file path from those
 * two values and then register the object with the server save system. CompileSaveData reads the
 * spline, specialty pieces, modifier IDs, ratings and one train sweep from the entity. ForceSave,
 * Delete and Load then act on the file named by SAVE_PATH.
 */
using System;
using System.IO;
using Dreamteck.Splines;
using Evrivik.RCTM;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class CoasterSaveData : SaveData<ParkEntity, CoasterSaveData>
{
	/// <summary>
	/// Not serialized, so after loading it must be set again by a constructor or by
	/// SetFriendlySavePath.
	/// </summary>
	[NonSerialized]
	public string identificationName;

	[NonSerialized]
	public int parkEntityInstanceNumber;

	/// <summary>
	/// World-space spline points filled by CompileSaveData; they stay null when the entity has no
	/// spline.
	/// </summary>
	public SplinePoint[] splinePoints;
	public SpecialtyPiece.SpecialtyPieceData[] specialtyPieces;
	public string coasterStationModifierDataIDName;
	public string coasterTrainModifierDataIDName;
	public bool closedTrack;

	public int excitement;
	public int excitementLayout;
	public int intensity;
	public int intensityLayout;
	public int nausea;
	public int nauseaLayout;
	public int maxCapacity;
	public int storage;
	public int rotation;

	/// <summary>
	/// These track figures come from one train sweep and keep their defaults when the coaster has
	/// no train objects.
	/// </summary>
	public float lenght;
	public float	duration;
	public float	avHeight;
	public float	avSpeed;
	public float	avBanking;
	public int	dropCount;
	public float airTimeCount;
	public float inversionCount;
	public string creationDate;

	/// <summary>
	/// Not serialized; after the parameterless constructor it stays empty until SetFriendlySavePath
	/// assigns it.
	/// </summary>
	[NonSerialized]
	private string	savePath = string.Empty;

	public CoasterSaveData(){}

	public CoasterSaveData(ParkEntitySaveData saveData)
	{
		this.identificationName = saveData.identificationName;
		this.parkEntityInstanceNumber = saveData.parkEntityInstanceNumber;
		// Must run after the name and instance number are assigned, because the file name is built
		// from them.
		SetSavePath();

		// Unlike the ParkEntity constructor, this one registers with the server save system
		// unconditionally.
		AddAsPublicToServerSaveSystem();
	}

	public CoasterSaveData(ParkEntity parkEntity, bool addToSaveSystem = true)
	{
		this.identificationName = parkEntity.parkEntityData.identificationName;
		this.parkEntityInstanceNumber = parkEntity.instanceNumber;
		SetSavePath();

		if (addToSaveSystem)
		{
			AddAsPublicToServerSaveSystem();
		}
	}

	public override string SAVE_PATH
	{
		get
		{
			return this.savePath;
		}
	}

    public override bool SaveToPlayfab => true;

    public override bool IsPrivate => false;

    /// <summary>
    /// For example, "Coaster" with instance 3 gives "Coaster3.gd". In a scenario this becomes the
    /// scenario ID combined with "Coaster3.gd", in a water park it goes under the water-park
    /// folder, and otherwise it stays bare.
    /// </summary>
    private void SetSavePath()
	{
		this.savePath = this.identificationName + this.parkEntityInstanceNumber + ".gd";

		if (SystemManager.IsPlayingScenario())
		{
			this.savePath = Path.Combine(ScenarioManager.Instance.GetCurrentScenarioIdentificationName(), this.savePath);
		}
		else if (SystemManager.IsPlayingWaterPark())
		{
			this.savePath = Path.Combine(SaveManager.WATER_PARK_SAVE_FOLDER_PATH, this.savePath);
		}
	}

	/// <summary>
	/// Sets the save path to the given path, use for friendly loads
	/// </summary>
	/// <param name="path">Path.</param>
	public void SetFriendlySavePath(string path)
	{
		// The path is stored exactly as given, with no scenario or water-park folder added, and
		// parkEntityInstanceNumber is left unchanged.
		this.savePath = path;
		// Keeps the text before the first '.' and drops its trailing digits, so "Coaster12.gd" gives
		// "Coaster".
		this.identificationName = path.Split('.')[0].TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
	}

	/// <summary>
	/// Forces the coaster instance data to be saved instantly.
	/// Should only be used when necessary (like special pieces update and passive scene switch)
	/// </summary>
	public void ForceSave()
	{
		SaveManager.ForceSave<ParkEntity, CoasterSaveData>(this);
	}
		
	public void Delete()
	{
		// Both the server copy and the local file are removed, each looked up by the same
		// SAVE_PATH.
		SocialPlatformsManager.Instance.DeleteDataFromServer(SAVE_PATH, true);
		SaveManager.DeleteFile(SAVE_PATH);
	}

	public void Load(bool isFriendly, string path = null)
	{
		SaveManager.LoadCoasterData(this, isFriendly, path);
	}

	/// <summary>
	/// For non-BYO cards nothing is read and this object is returned unchanged.
	/// </summary>
	protected override CoasterSaveData CompileSaveData(ParkEntity parkEntityToSave)
	{
		// Only save coaster specific things if the card is a BYO
		if(parkEntityToSave.parkEntityData.cardType == CardTypeEnum.BYO)
		{
			SplineComputer spline = parkEntityToSave.SplineComp;

			if (spline != null)
			{
				// The points are read in world space, so positions include the entity's placement.
				splinePoints = spline.GetPoints(SplineComputer.Space.World);
				closedTrack = spline.isClosed;
			}
			
			SpecialtyPiecesContainer specialtyPiecesContainer = parkEntityToSave.gameObject.GetComponentInChildren<SpecialtyPiecesContainer>(true);

			if (specialtyPiecesContainer != null)
			{
				// The array has one slot per container piece, kept in container order. Passing
				// true to GetComponentInChildren means inactive children are searched too.
				this.specialtyPieces = new SpecialtyPiece.SpecialtyPieceData[specialtyPiecesContainer.Pieces.Count];

				for (int i = 0, count = specialtyPiecesContainer.Pieces.Count; i < count; i++)
				{
					this.specialtyPieces[i] = specialtyPiecesContainer.Pieces[i].GetSpecialtyPieceData();
				}
			}

			CoasterBrick coasterBrick = parkEntityToSave.construction.GetBrick<CoasterBrick>();

			CoasterStationModifierData coasterStationModifierData = coasterBrick.GetCoasterStationModifierData();

			// When a modifier is null, the earlier ID stays in place rather than being cleared.
			if (coasterStationModifierData != null)
			{
				this.coasterStationModifierDataIDName = coasterStationModifierData.identificationName;
			}

			CoasterTrainModifierData coasterTrainModifierData = coasterBrick.GetCoasterTrainModifierData();

			if (coasterTrainModifierData != null)
			{
				this.coasterTrainModifierDataIDName = coasterTrainModifierData.identificationName;
			}

			this.excitement = coasterBrick.Excitement;
			this.excitementLayout = coasterBrick.ExcitementLayoutBonus;
			this.intensity = coasterBrick.Intensity;
			this.intensityLayout = coasterBrick.IntensityLayoutBonus;
			this.nausea = coasterBrick.Nausea;
			this.nauseaLayout = coasterBrick.NauseaLayoutBonus;
			this.maxCapacity = coasterBrick.MaxCapacity;
			this.storage = coasterBrick.Storage;
			
			// Ensure there is a train object to calculate parameters from
			if( coasterBrick.TrainObjects.Count > 0 ) {
				Train.TrackLayoutParameters loParams = coasterBrick.TrainObjects[ 0 ].SweepCoasterOnce(parkEntityToSave);
				lenght = loParams.length;
				duration = loParams.duration;
				avHeight = loParams.averageHeight;
				avSpeed = loParams.averageSpeed;
				avBanking = loParams.averageBanking;
				dropCount = loParams.drops;
				airTimeCount = loParams.airTime;
			}

			// The date comes from the game's TimeManager and is overwritten on every compile, not
			// only the first.
			this.creationDate = JsonUtilityX.DateTime2String(TimeManager.Instance.GetDateTime());
			
			// GetRotation returns a RotationAngleMultiplier enum, which is stored here as its
			// integer value.
			this.rotation = (int)parkEntityToSave.GetRotation();
		}

		return this;
	}
}
