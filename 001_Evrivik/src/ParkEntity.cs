/*
 * Represents one park entity as data tied to a Unity GameObject: its grid footprint, rotation,
 * colors, skin, open state, path connection, and a ParkEntityConstruction that holds optional
 * bricks. New instances come from the static factories. LoadDatafromSaveData rebuilds a saved
 * entity and places it in the World, CreateParkEntity makes a fresh one, and
 * LoadAbstractParkEntity makes one without visuals; a public copy constructor also exists. Each
 * factory assigns parkEntityData, whose setter initializes construction, and the visual factories
 * start a prefab load. OnParkEntityComponentInitialized then receives the result and schedules a
 * reload after ten seconds on failure. CheckConnectionToPath turns grid state into staff,
 * collection, influence and save updates, while ApplyVisualState and RefreshMarker turn the
 * current state into animation and an icon marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Views;

using Random = UnityEngine.Random;

using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The private constructor registers with EventSystem for NatureEvents and GameStateEvent, and
/// Dispose unregisters. The copy constructor does not register, so copies receive no events.
/// </summary>
public class ParkEntity : IEventObserver
{
	/// <summary>
	/// Transform parent for the GameObject once visuals load; only LoadDatafromSaveData sets it.
	/// </summary>
	private GameObject parentObject;

	public GameObject gameObject;
	public GameObject visualComponentsParent;
	public GameObject parkEntityModels;
	public GameObject boxPlaceholder;

	/// <summary>
	/// Becomes true once a prefab load succeeds, and Dispose also forces it true. While it is true,
	/// OnParkEntityComponentInitialized returns at once, so a retry that finishes after disposal
	/// does not reinitialize the entity.
	/// </summary>
	private bool visualsLoaded  = false;
	public bool VisualsLoaded{get{return visualsLoaded;}}

	private Dreamteck.Splines.SplineComputer splineComp;
	public Dreamteck.Splines.SplineComputer SplineComp
	{
		get
		{
			return splineComp;
		}

		set
		{
			this.splineComp = value;
		}
	}

	/// <summary>
	/// Holds the entity's bricks; most callers null-check each GetBrick result before using it.
	/// </summary>
	public ParkEntityConstruction construction = new ParkEntityConstruction();

	/// <summary>
	/// Count of failed visual loads, used only in the retry log message.
	/// </summary>
	private int attemptLoadRetries = 0;

	private ParkEntityComponent parkEntityComponentInstance;
	public ParkEntityComponent ParkEntityComponentInstance
	{
		get
		{
			return parkEntityComponentInstance;
		}
		// Null assignments are ignored, so once set the component reference can be replaced but
		// never cleared.
		set
		{
			if(value != null)
				parkEntityComponentInstance = value;
		}
	}

	/// <summary>
	/// True while the entity is being moved or visualized in the editor. While it is set,
	/// RefreshMarker does nothing and ApplyVisualState switches animation and markers off.
	/// </summary>
	private bool isEditingOrVisualizing	=	false;
	/// <summary>
	/// World-space point at Y = 0 over the footprint centre, recomputed by
	/// UpdateIconMarkerPosition.
	/// </summary>
	private Vector3 iconMarkerPositionAnchor;

	protected Guid? guid;
	/// <summary>
	/// Hash of guid, recomputed wherever guid is set; the copy constructor copies both so they stay
	/// in step.
	/// </summary>
	public int intGuid;
	public Guid? UniqueId
	{
		get
		{
			return guid;
		}
	}

	private string parkEntityName;
	public string ParkEntityName
	{
		get
		{
			return parkEntityName;
		}
	}

	/// <summary>
	/// One WaitForSeconds is shared by all instances, so delayed disposal allocates no new yield
	/// object.
	/// </summary>
	private static readonly WaitForSeconds DISPOSE_DELAY = new WaitForSeconds(5);

	/// <summary>
	/// Separates the localized name from the instance number in parkEntityName.
	/// LoadDatafromSaveData splits on it to recover numbers from older saves.
	/// </summary>
	private static readonly char PARK_ENTITY_NAME_APPENDIX_SEPARATOR = ' ';

	/// <summary>
	/// Starts as the naming manager's not-assigned marker; SetParkEntityName appends a number only
	/// when this differs from it.
	/// </summary>
	public int instanceNumber = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;

	protected BaseCardData entityData;
	protected CompoundCompositionData compoundCompositionData;
	protected ParkConstants.RotationAngleMultiplier parkEntityRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;

	// Cosmetic and/or story
	private string mainColorCardId;
	private string secondaryColorCardId;
	private string detailColorCardId;

	private string mainTrackColorCardId;
	private string secondaryTrackColorCardId;
	private string detailTrackColorCardId;

	private string mainTrainColorCardId;
	private string secondaryTrainColorCardId;
	private string detailTrainColorCardId;

	private string appliedSkinId;

	public bool hasPathTextureBase;
	public string MainColorCardId{get{return mainColorCardId;}}
	public string SecondaryColorCardId{get{return secondaryColorCardId;}}
	public string DetailColorCardId{get{return detailColorCardId;}}

	public string MainTrackColorCardId{get{return mainTrackColorCardId;}}
	public string SecondaryTrackColorCardId{get{return secondaryTrackColorCardId;}}
	public string DetailTrackColorCardId{get{return detailTrackColorCardId;}}

	public string MainTrainColorCardId{get{return mainTrainColorCardId;}}
	public string SecondaryTrainColorCardId{get{return secondaryTrainColorCardId;}}
	public string DetailTrainColorCardId{get{return detailTrainColorCardId;}}

	/// <summary>
	/// False while no component instance is attached; otherwise the component decides.
	/// </summary>
	public bool IsEntityCustomized()
	{
		return parkEntityComponentInstance != null ? parkEntityComponentInstance.IsEntityCustomized() : false;
	}

	public string AppliedSkinId{get{return appliedSkinId;}}

	private bool isOpen = false;
	/// <summary>
	/// Only BYO card types have a real open state; every other type reports open.
	/// </summary>
	public bool IsOpen
	{
		get
		{
			if(this.parkEntityData.cardType == CardTypeEnum.BYO)
			{
				return isOpen;
			}
			return true;
		}
		// Writes are ignored for non-BYO types and for BYO entities without a CollectableBrick.
		// Opening resets the brick's control timers and closing collects its cash before the flag
		// changes. Only a real change updates influence coverage and dispatches ParkChanged,
		// asking for a server save but not a world save.
		set
		{
			if(this.parkEntityData.cardType == CardTypeEnum.BYO)
			{
				bool wasOpen = this.isOpen;

				var collectBrick = construction.GetBrick<CollectableBrick>();
				if(collectBrick != null)
				{
					if(!isOpen && value)
					{
						collectBrick.ResetControlTimeMembers();
					}
					else if(isOpen && !value)
					{
						collectBrick.CollectCash(true, false);
					}

					isOpen = value;

					if(wasOpen != this.isOpen)
					{
						InfluenceSystem.Instance.UpdateParkEntityCoverage(this);

						var parkEnityChangedEvent = new ParkChangedEventParameter();
						parkEnityChangedEvent.parkEntiyChanged = null;
						parkEnityChangedEvent.shouldCauseServerSave = true;
						parkEnityChangedEvent.shouldSaveWorld = false;

						EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkEnityChangedEvent);
					}
				}
			}
		}
	}

	/// <summary>
	/// Restores the saved BYO flag straight into the field, skipping the brick calls and events the
	/// IsOpen setter would trigger.
	/// </summary>
	public void SetOpenStateOnLoad(bool isOpen)
	{
		if(this.parkEntityData.cardType == CardTypeEnum.BYO)
		{
			this.isOpen = isOpen;
		}
	}

	/// <summary>
	/// True until the first OnParkEntityComponentInitialized call; UpdateUnderbuildingWorldBlocks
	/// handles props differently while it is set.
	/// </summary>
	private bool isLoadingForFirstTime = true;

	private bool hasLoggedCoasterOpening = false;

	/// <summary>
	/// Private so entities come only from the static factories. Each gets a fresh Guid, starts
	/// closed and subscribes to the two event types that HandleEvent consumes.
	/// </summary>
	private ParkEntity()
	{
		guid = Guid.NewGuid();
		intGuid = guid.GetHashCode();

		isOpen = false;

		var listEvVariables = new Type[2] { typeof(NatureEvents), typeof(GameStateEvent) };
		EventSystem.Register(this, listEvVariables);
	}

	/// <summary>
	/// Copies identity, position, rotation, connection and open state from e, and shares its
	/// gameObject and visual parent. Construction is cloned through its own copy constructor, and
	/// coaster bricks also copy state with CopyForPresim. Color ids, skin, component instance and
	/// parentObject are not copied.
	/// </summary>
	public ParkEntity(ParkEntity e)
	{
		gameObject = e.gameObject;
		visualComponentsParent = e.visualComponentsParent;

		construction = new ParkEntityConstruction(e.construction);

		guid = e.guid;
		intGuid = e.intGuid;
		instanceNumber = e.instanceNumber;

		parkEntityName = e.parkEntityName;
		entityData = e.entityData;
		compoundCompositionData = e.compoundCompositionData;
		parkEntityRotation = e.parkEntityRotation;

		positionInGrid = e.positionInGrid;

		connectedToPath = e.connectedToPath;

		entrancePosition = e.entrancePosition;
		connectedToEntrance = e.connectedToEntrance;

		isOpen = e.isOpen;
		hasLoggedCoasterOpening = e.hasLoggedCoasterOpening;

		if(parkEntityData is BaseCoasterData)
		{
			var newBrick = construction.GetBrick<CoasterBrick>();
			var oldBrick = e.construction.GetBrick<CoasterBrick>();

			if(newBrick != null && oldBrick != null)
			{
				newBrick.CopyForPresim(oldBrick);
			}
		}
	}

	/// <summary>
	/// Coaster bricks are disposed at once. With playVFX and a component present, the removal VFX
	/// plays and the GameObject is destroyed after DISPOSE_DELAY; otherwise it is destroyed now.
	/// Event unregistration and icon marker removal happen immediately in both paths.
	/// </summary>
	public void Dispose(bool playVFX = true)
	{
		// Marking visuals as loaded makes any later OnParkEntityComponentInitialized call return
		// early for this disposed entity.
		if(!visualsLoaded)
		{
			visualsLoaded = true;
		}

		var coasterBrick = construction.GetBrick<CoasterBrick>();
		if(coasterBrick != null)
		{
			coasterBrick.Dispose();
		}

		if(playVFX && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.PlayRemovedVFX();

			CoroutineRunner.RunCoroutine(DelayAndDispose());
		}
		else
		{
			DoDispose();
		}

		var listEvVariables = new Type[2] { typeof(NatureEvents), typeof(GameStateEvent) };
		EventSystem.Unregister(this, listEvVariables);

		if(ParkEntitiesIconMarkerManager.IsActive())
		{
			ParkEntitiesIconMarkerManager.Instance.RemoveParkEntityIconMarker(this);
		}
	}

	/// <summary>
	/// Destroys with zero delay; a null gameObject is skipped.
	/// </summary>
	private void DoDispose()
	{
		if(gameObject != null)
		{
			GameObject.Destroy(gameObject, 0);
		}
	}

	private IEnumerator DelayAndDispose()
	{
		yield return DISPOSE_DELAY;

		DoDispose();
	}

	protected Point positionInGrid;
	public Point PositionInGrid
	{
		get
		{
			return positionInGrid;
		}
		set
		{
			// Negative coordinates and unchanged values are ignored, so the marker anchor is
			// recomputed only on a real move.
			if(value.x >= 0 && value.y >= 0 && positionInGrid != value)
			{
				positionInGrid = value;
				UpdateIconMarkerPosition();
			}
		}
	}

	private bool connectedToPath;
	public bool ConnectedToPath
	{
		get
		{
			return connectedToPath;
		}
		set
		{
			connectedToPath	=	value;
		}
	}

	private bool connectedToEntrance;
	public bool ConnectedToEntrance
	{
		get
		{
			return connectedToEntrance;
		}
		set
		{
			connectedToEntrance = value;
		}
	}

	/// <summary>
	/// Assigning card data also runs Initialize, which resets construction, position and path flag.
	/// The factories therefore set it before anything that depends on these.
	/// </summary>
	public BaseCardData parkEntityData
	{
		get
		{
			return entityData;
		}
		set
		{
			this.entityData = value;
			Initialize();
		}
	}

	public CompoundCompositionData CompoundCompositionData
	{
		get
		{
			return compoundCompositionData;
		}
		set
		{
			compoundCompositionData = value;
		}
	}

	/// <summary>
	/// Resets PositionInGrid to (0, 0) through the setter. If that changes the position, the setter
	/// recomputes the marker anchor, which reads the world from ParkManager.currentParkManager.
	/// </summary>
	protected void Initialize()
	{
		this.construction.Initialize(this);

		PositionInGrid	=	new Point(0, 0);
		ConnectedToPath	=	false;
	}

	///////////////////////////////////////////////////////////////////////////////////////////////////////////////
	public int Level
	{
		// Defaults to level 1 when there is no card data.
		get
		{
			return entityData != null ? entityData.GetLevel() : 1;
		}
	}

	//////////////////////////////////////////////////////////////
	protected WorldBlock entrancePosition;
	/// <summary>
	/// The block chosen by the last CheckConnectionToPath call; null before that call.
	/// </summary>
	public WorldBlock GetEntrance()
	{
		return entrancePosition;
	}

	/////////////////////////////////////////////////////////////
	public bool HasPathTextureBase()
	{
		// Only props can have a path texture base; other card types always return false.
		return parkEntityData.cardType == CardTypeEnum.Prop ? this.hasPathTextureBase : false;
	}

	////////Stat KPIs//////////////////////
	public bool MaxCapacity(int level, out int result)
	{
		if(parkEntityData is CollectiblePEData)
		{
			return ((CollectiblePEData)parkEntityData).MaxCapacity(level, out result);
		}
		else if(parkEntityData is BathroomData)
		{
			return ((BathroomData)parkEntityData).MaxCapacity(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().MaxCapacity;
			return true;
		}

		result = 0;
		return false;
	}

	public bool Intensity(int level, out int result)
	{
		if(parkEntityData is RideData)
		{
			return ((RideData)parkEntityData).Intensity(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().Intensity;
			return true;
		}

		result = 0;
		return false;
	}

	/// <summary>
	/// Reads the CoasterBrick directly, so it applies only to entities that carry one.
	/// </summary>
	public int GetIntensityLevel()
	{
		return construction.GetBrick<CoasterBrick>().Intensity;
	}

	public bool Excitement(int level, out int result)
	{
		if(parkEntityData is RideData)
		{
			return ((RideData)parkEntityData).Excitement(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().Excitement;
			return true;
		}

		result = 0;
		return false;
	}

	public int GetExitementLevel()
	{
		return construction.GetBrick<CoasterBrick>().Excitement;
	}

	public bool Nausea(int level, out int result)
	{
		if(parkEntityData is RideData)
		{
			return ((RideData)parkEntityData).Nausea(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().Nausea;
			return true;
		}

		result = 0;
		return false;
	}

	public bool Durability(int level, out int result)
	{
		if(parkEntityData is RideData)
		{
			return ((RideData)parkEntityData).Durability(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().Durability;
			return true;
		}

		result = 0;
		return false;
	}

	public bool Storage(int level, out int result)
	{
		if(parkEntityData is CollectiblePEData)
		{
			return ((CollectiblePEData)parkEntityData).Storage(level, out result);
		}
		else if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().Storage;
			return true;
		}

		result = 0;
		return false;
	}

	public bool MaxLength(int level, out int result)
	{
		if(parkEntityData is BaseCoasterData)
		{
			result = construction.GetBrick<CoasterBrick>().MaxLength;
			return true;
		}

		result = 0;
		return false;
	}

	/////////// Rotation //////////////
	public ParkConstants.RotationAngleMultiplier GetRotation()
	{
		return parkEntityRotation;
	}

	/// <summary>
	/// Values of 4 or more are folded back to Rotated_0 by SanitizeRotation.
	/// </summary>
	public void SetRotation(ParkConstants.RotationAngleMultiplier newRotation)
	{
		parkEntityRotation = newRotation;
		SanitizeRotation();
	}

	/// <summary>
	/// Advances one step. Stepping past the value whose integer is 3 gives 4, which
	/// SanitizeRotation resets to Rotated_0.
	/// </summary>
	public void Rotate()
	{
		parkEntityRotation = (ParkConstants.RotationAngleMultiplier)((int)parkEntityRotation + 1);
		SanitizeRotation();
	}

	public bool IsRotatedSideways()
	{
		return IsRotatedSideways(parkEntityRotation);
	}

	/// <summary>
	/// Odd enum values count as sideways, which swaps length and width in the size getters.
	/// </summary>
	public bool IsRotatedSideways(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
	{
		return ((int)rotationAngleMultiplier % 2 == 0) ? false : true;
	}

	public Point GetCurrentSizing()
	{
		return new Point(GetHorizontalSize(), GetVerticalSize());
	}

	public Point GetSizingForRotation(ParkConstants.RotationAngleMultiplier rotation)
	{
		return new Point(GetHorizontalSize(rotation), GetVerticalSize(rotation));
	}

	/// <summary>
	/// Horizontal extent in tiles: unrotated uses length, sideways uses width. For example, length
	/// 3 and width 2 give 3 unrotated and 2 sideways. Coasters use the station data from their
	/// CoasterBrick; any other type, or a coaster without a brick, counts as 1.
	/// </summary>
	public int GetHorizontalSize(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
	{
		if(parkEntityData is BaseParkEntityData)
		{
			return IsRotatedSideways(rotationAngleMultiplier) ? ((BaseParkEntityData)parkEntityData).width : ((BaseParkEntityData)parkEntityData).length;
		}
		else if(parkEntityData is BaseCoasterData)
		{
			CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
			if(coasterBrick != null)
			{
				return IsRotatedSideways(rotationAngleMultiplier) ? coasterBrick.GetCoasterStationData().width : coasterBrick.GetCoasterStationData().length;
			}
		}

		return 1;
	}

	/// <summary>
	/// Mirror of GetHorizontalSize. With length 3 and width 2 it gives 2 unrotated and 3 sideways,
	/// so a sideways entity covers 2 by 3 tiles.
	/// </summary>
	public int GetVerticalSize(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
	{
		if(parkEntityData is BaseParkEntityData)
		{
			return IsRotatedSideways(rotationAngleMultiplier) ? ((BaseParkEntityData)parkEntityData).length : ((BaseParkEntityData)parkEntityData).width;
		}
		else if(parkEntityData is BaseCoasterData)
		{
			CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
			if(coasterBrick != null)
			{
				return IsRotatedSideways(rotationAngleMultiplier) ? coasterBrick.GetCoasterStationData().length : coasterBrick.GetCoasterStationData().width;
			}
		}

		return 1;
	}

	public int GetHorizontalSize()
	{
		return GetHorizontalSize(parkEntityRotation);
	}

	public int GetVerticalSize()
	{
		return GetVerticalSize(parkEntityRotation);
	}

	/// <summary>
	/// Only BaseParkEntityData is checked; coasters always report false.
	/// </summary>
	public bool IsSquare()
	{
		if(parkEntityData is BaseParkEntityData)
		{
			return ((BaseParkEntityData)parkEntityData).length == ((BaseParkEntityData)parkEntityData).width;
		}

		return false;
	}

	private void SanitizeRotation()
	{
		if((int)parkEntityRotation >= 4)
		{
			parkEntityRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
		}
	}

	/// <summary>
	/// Turns the footprint back to grass, touching only blocks still owned by this entity so
	/// neighbours are left alone.
	/// </summary>
	public void RemoveUnderbuildingWorldBlocks(World world)
	{
		Point sizing = GetCurrentSizing();
		for(int i = 0; i < sizing.x; i++)
		{
			for(int j = 0; j < sizing.y; j++)
			{
				int x = positionInGrid.x + i;
				int y = positionInGrid.y + j;
				WorldBlock worldBlock = world[x, y];
				if(worldBlock != null && worldBlock.ParkEntity == this)
				{
					worldBlock.SetAsGrass();
					worldBlock.UpdateParkTile();
				}
			}
		}
	}

	/// <summary>
	/// A prop gets a path underlay when it has a path texture base or, unless forceSavedValues is
	/// set, while the editor or coaster editor is active; otherwise the underlay is removed. This
	/// prop rule applies before the first component callback or after visuals load. Non-props, and
	/// props whose load has failed, always get the underlay.
	/// </summary>
	public void UpdateUnderbuildingWorldBlocks(World world, bool forceSavedValues = false)
	{
		if(parkEntityData is PropData && (isLoadingForFirstTime || visualsLoaded))
		{
			var currentParkState = ParkEditor.GetCurrentParkState();

			if(hasPathTextureBase || (!forceSavedValues && (currentParkState == ParkEditor.ParkState.EditorMode || currentParkState == ParkEditor.ParkState.CoasterEditorMode)))
			{
				AddUnderbuildingWorldBlocks(world);
			}
			else
			{
				RemoveUnderbuildingWorldBlocks(world);
			}

			return;
		}

		AddUnderbuildingWorldBlocks(world);
	}

	private void AddUnderbuildingWorldBlocks(World world)
	{
		Point sizing = GetCurrentSizing();
		for(int i = 0; i < sizing.x; i++)
		{
			for(int j = 0; j < sizing.y; j++)
			{
				int x = positionInGrid.x + i;
				int y = positionInGrid.y + j;
				WorldBlock worldBlock = world[x, y];
				if(worldBlock != null && worldBlock.ParkEntity == this)
				{
					worldBlock.SetAsUnderbuildingPath();
					worldBlock.UpdateParkTile();
				}
			}
		}
	}

	/// <summary>
	/// Stores the choice so later UpdateUnderbuildingWorldBlocks calls keep it, then applies it
	/// right away.
	/// </summary>
	public void AddPropUnderPath(World world, bool isUnderbuildingPath)
	{
		this.hasPathTextureBase = isUnderbuildingPath;

		if(isUnderbuildingPath)
		{
			AddUnderbuildingWorldBlocks(world);
		}
		else
		{
			RemoveUnderbuildingWorldBlocks(world);
		}
	}

	//IMPORTANT METHODS
	public void CheckConnectionToPath(World world, bool forceUpdate = false, bool applyVisualState = false, bool requestFromRegularGamePlay = true)
	{
		// Rescans the footprint for path and entrance connection, then reacts. forceUpdate or a
		// change in path connection refreshes the underlay and spawns or removes booth staff. A
		// change in entrance connection notifies the collectable brick and the influence system,
		// and saves the park during regular gameplay. A null world leaves everything unchanged.
		if(world == null)
			return;

		bool wasConnectedToPath		=	ConnectedToPath;
		bool wasConnectedToEntrance	=	ConnectedToEntrance;

		bool isConnectedToPath		=	false;
		bool isConnectedToEntrance	=	false;
		// Reset so an entrance from a previous position is not kept.
		entrancePosition			=	null;

		Point sizing = GetCurrentSizing();
		for(int i = 0; i < sizing.x; ++i)
		{
			for(int j = 0; j < sizing.y; ++j)
			{
				bool connectedToPath = false;
				int x = positionInGrid.x + i;
				int y = positionInGrid.y + j;
				WorldBlock worldBlock = world[x, y];

				// The first scanned block is the fallback entrance, even when another entity owns
				// it.
				if(entrancePosition == null) entrancePosition = worldBlock;

				// Only blocks owned by this entity count toward either connection.
				if(worldBlock != null && worldBlock.ParkEntity == this)
				{
					connectedToPath = worldBlock.IsConnectedToPath();
					isConnectedToPath = isConnectedToPath || connectedToPath;

					// Check neighbour if it's a connector coaster Station piece
					var neighbours = worldBlock.GetWalkableNeighbours();
					for(int n = 0; n < neighbours.Count; n++)
					{
						var neighbour = neighbours[n];
						// This tile becomes the entrance; later tiles in the same column can still
						// replace it.
						if(neighbour.ConnectedToEntrance)
						{
							isConnectedToEntrance = true;
							entrancePosition = worldBlock;
							break;
						}
					}
				}
			}
			// Scanning stops after the first column (index i) that holds an entrance-connected
			// tile.
			if(isConnectedToEntrance) break;
		}

		ConnectedToPath = isConnectedToPath;
		ConnectedToEntrance = isConnectedToEntrance;

		if(ConnectedToEntrance)
		{
			// Dispatched on every call while connected, not only when the connection changes.
			this.parkEntityData.DispatchMissionEvent(ObjectiveEnum.ConnectPath, 1);
		}

		// If placing/destroying a Path
		if(forceUpdate || wasConnectedToPath != ConnectedToPath)
		{
			UpdateUnderbuildingWorldBlocks(world);

			// Booths that are neither entertainer nor janitor pass StaffType.None to SpawnStaff.
			var staffType = StaffPeepComponent.StaffType.None;
			if(ParkEntityIdentityHelper.IsParkEntityDataEntertainerBooth(this.entityData))
			{
				staffType = StaffPeepComponent.StaffType.Entertainer;
			}
			else if(ParkEntityIdentityHelper.IsParkEntityDataJanitorBooth(this.entityData))
			{
				staffType = StaffPeepComponent.StaffType.Janitor;
			}

			var staffBrick = construction.GetBrick<StaffBrick>();
			if(staffBrick != null)
			{
				// Spawns staff when connected to the entrance and none exists, and removes it when
				// that connection is lost. StartedEditing destroys the staff, and the forced call
				// from CancelledEditing or ConfirmedEdition brings it back.
				if(staffBrick.staff == null && ConnectedToEntrance)
				{
					ParkManager.currentPark.PeepSpawner.SpawnStaff(this, staffType);
				}
				else if(staffBrick.staff != null && !ConnectedToEntrance)
				{
					staffBrick.staff.Destroy();
				}
			}
		}

		if(wasConnectedToEntrance != ConnectedToEntrance)
		{
			var collectableBrick = construction.GetBrick<CollectableBrick>();
			if(collectableBrick != null)
			{
				collectableBrick.EntityAvailabilityStatusChanged(ConnectedToEntrance, true);
			}

			var influenceCommand = new InfluenceSystemEventCommandStruct();
			influenceCommand.parkEntity = this;
			EventSystem.Dispatch(InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus, influenceCommand);

			// Callers outside regular gameplay pass false to update connection state without
			// saving the park.
			if(requestFromRegularGamePlay)
			{
				ParkManager.currentPark.SavePark();
			}
		}

		if(applyVisualState)
		{
			ApplyVisualState();
			RefreshMarker();
		}
	}

	/// <summary>
	/// Shared ten-second wait between failed visual loads.
	/// </summary>
	private static WaitForSeconds retryLoadingWaitTime = new WaitForSeconds(10);

	/// <summary>
	/// Receives the result of a prefab load. It hands this entity to the component, places the
	/// GameObject from grid position and size, and adds the icon marker on the first attempt. On
	/// success it marks visuals loaded, refreshes the prop underlay, applies rotation, reparents
	/// and refreshes the marker. On failure it reports the error on the first attempt and schedules
	/// another load. OnParkEntityCreationDone fires only on the first attempt, whether or not it
	/// succeeded.
	/// </summary>
	public void OnParkEntityComponentInitialized(ParkEntityComponent peComponent, bool visualsLoaded, bool isFirstAttempt)
	{
		// Cleared before the early return so later UpdateUnderbuildingWorldBlocks calls use the
		// loaded-state rule.
		isLoadingForFirstTime = false;

		if(this.visualsLoaded)
			return;

		peComponent.InitializeParkEntity(this, visualsLoaded);

		var manager = ParkManager.currentParkManager;
		if(manager != null)
		{
			gameObject.transform.position = manager.CalculatePlacementPosition(PositionInGrid, GetCurrentSizing());
		}

		if(isFirstAttempt)
		{
			ParkEntitiesIconMarkerManager.Instance.AddParkEntityIconMarker(this);
		}

		if(visualsLoaded)
		{
			this.visualsLoaded = true;

			if(this.parkEntityData is PropData)
			{
				ParkManager.currentParkManager.ForceRefreshUnderbuildingWorldBlocks(this);
			}

			// Later calls are stopped by visualsLoaded, so this rotation is applied once.
			visualComponentsParent.transform.Rotate(Vector3.up, ParkConstants.ConvertRotationAngleMultiplierToAngle(this.parkEntityRotation));

			if(parentObject != null)
				gameObject.transform.SetParent(parentObject.transform);

			RefreshMarker();

			if(isFirstAttempt && OnParkEntityCreationDone != null)
				OnParkEntityCreationDone(this);
		}
		else
		{
			if(isFirstAttempt)
			{
				// If park entities have already finished loading, the error dialog is shown now;
				// otherwise only the manager's errorLoadingParkEntity flag is set.
				if(ParkManager.currentParkManager.LoadedParkEntities)
				{
					ParkManager.currentParkManager.ShowErrorLoadingResourceDialog();
				}
				else
				{
					ParkManager.currentParkManager.errorLoadingParkEntity = true;
				}
			}

			if(isFirstAttempt && OnParkEntityCreationDone != null)
				OnParkEntityCreationDone(this);

			attemptLoadRetries++;

			DebugTools.LogError("Problem trying to load park entity " + ParkEntityName + "; will retry (attempts done: " + attemptLoadRetries + ")");

			// Each failure schedules one more attempt after retryLoadingWaitTime.
			CoroutineRunner.RunCoroutine(DelayRetryLoadingVisuals());
		}
	}

	private IEnumerator DelayRetryLoadingVisuals()
	{
		yield return retryLoadingWaitTime;
		// Passes the existing component instance and false, so the first-attempt steps are skipped
		// on this load.
		ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, this, false, parkEntityComponentInstance);
	}

	#region Generation
	/// <summary>
	/// Invoked with this entity after its first load attempt completes.
	/// </summary>
	public System.Action<ParkEntity> OnParkEntityCreationDone;

	/// <summary>
	/// Rebuilds a saved entity. Card data is set first so construction exists, then colors, skin
	/// and the path flag are copied. A saved guid means a placed entity: identity, position and
	/// rotation are restored, it is added to the world, and its construction state is loaded except
	/// when visiting a friend's park. Finally the instance number and name are resolved and the
	/// prefab load starts.
	/// </summary>
	public static void LoadDatafromSaveData(ParkEntitySaveData peSaveData, BaseCardData parkEntityData, World world, GameObject parentObject, System.Action<ParkEntity> OnParkEntityCreationDone)
	{
		ParkEntity pe = new ParkEntity();
		pe.OnParkEntityCreationDone = OnParkEntityCreationDone;
		pe.parentObject = parentObject;
		pe.parkEntityData = parkEntityData;

		pe.compoundCompositionData = ParkDatabase.GetCompoundCompositionData(parkEntityData.identificationName.GetHashCode());

		pe.mainColorCardId 					= peSaveData.mainColorCardId;
		pe.secondaryColorCardId 			= peSaveData.secondaryColorCardId;
		pe.detailColorCardId 				= peSaveData.detailColorCardId;

		pe.mainTrackColorCardId 			= peSaveData.mainTrackColorCardId;
		pe.secondaryTrackColorCardId 		= peSaveData.secondaryTrackColorCardId;
		pe.detailTrackColorCardId 			= peSaveData.detailTrackColorCardId;

		pe.mainTrainColorCardId 			= peSaveData.mainTrainColorCardId;
		pe.secondaryTrainColorCardId 		= peSaveData.secondaryTrainColorCardId;
		pe.detailTrainColorCardId 			= peSaveData.detailTrainColorCardId;

		pe.hasPathTextureBase				= peSaveData.hasPathTextureBase;

		pe.appliedSkinId					= peSaveData.appliedSkinId;

		if(peSaveData.guid != null)             // Anythyng but a BroomKit (Only a generic one will have a non-null guid).
		{
			pe.guid							= new Guid(peSaveData.guid);
			pe.intGuid						= pe.guid.GetHashCode();

			// Written to the field, bypassing the setter. The anchor is therefore updated
			// explicitly, and only after SetRotation, because footprint size depends on rotation.
			pe.positionInGrid				= peSaveData.positionInGrid;
			pe.SetRotation(peSaveData.rotation);
			pe.UpdateIconMarkerPosition();

			// Adding it to the World
			if(world != null) world.AddParkEntityFromSavedData(pe.positionInGrid, pe);

			if(!SystemManager.IsVisitingFriendPark())
			{
				pe.construction.LoadDatafromSaveData(peSaveData);
			}

			if(pe.parkEntityData.cardType == CardTypeEnum.BYO)
			{
				pe.IsOpen = false;
			}
		}
		else
		{
			// Entities without a guid only get their open flag, price and coaster stats restored;
			// they are not placed in the world.
			pe.SetOpenStateOnLoad(peSaveData.isOpen);

			CollectableBrick collecBrick = pe.construction.GetBrick<CollectableBrick>();
			if(collecBrick != null)
			{
				collecBrick.CurrentPrice = peSaveData.currentPrice;
			}

			CoasterBrick coasterBrick = pe.construction.GetBrick<CoasterBrick>();
			if(coasterBrick != null)
			{
				// To initialize all CoasterBrick members. It will be needed for whoever requires info from an isolated coaster.
				coasterBrick.UpdateBonusStats();
			}
		}

		// ParkEntityInstanceNumber is going to be different from -1 if was saved with the previous logic (for migration purposes)
		if(peSaveData.parkEntityInstanceNumber > ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
		{
			pe.instanceNumber = peSaveData.parkEntityInstanceNumber;
		}
		// Migrate saves based on old pe.parkEntityName logic
		else if(peSaveData.parkEntityName != null && peSaveData.parkEntityName.Length > 0)
		{
			// Takes the last space-separated word of an old name, so a name ending in " 3" yields
			// 3. If that word is not a number, the marker stays not-assigned and the naming
			// manager assigns one below.
			string[] split = peSaveData.parkEntityName.Split(PARK_ENTITY_NAME_APPENDIX_SEPARATOR);
			if(split != null && split.Length > 0)
			{
				int convertedNumber;
				if(!Int32.TryParse(split[split.Length - 1], out convertedNumber))
				{
					convertedNumber = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
				}

				pe.instanceNumber = convertedNumber;
			}
		}
		
		// Not a migration or not enough information to get it
		if(pe.instanceNumber == ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
		{
			ParkEntityNamingManager.Instance.SetParkEntityInstanceNumber(pe);
		}
		else
		{
			// A known number only needs the display name rebuilt from it.
			pe.SetParkEntityName();
		}

		// And get the prefab form PE object
		ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, pe, false);
	}

	/// <summary>
	/// Builds an entity without world placement, prefab or creation callback, restoring only card
	/// data, open state and construction from the save at path. The saved open flag also sets the
	/// entrance connection, so code reading ConnectedToEntrance treats an open abstract entity as
	/// connected.
	/// </summary>
	public static ParkEntity LoadAbstractParkEntity(ParkEntitySaveData peSaveData, BaseCardData parkEntityData, string path)
	{
		ParkEntity pe = new ParkEntity();
		pe.parkEntityData = parkEntityData;
		pe.connectedToEntrance = peSaveData.isOpen;
		pe.SetOpenStateOnLoad(peSaveData.isOpen);

		pe.construction.LoadDatafromSaveData(peSaveData, path);

		return pe;
	}

	/// <summary>
	/// Creates a new, unplaced entity. With no instance number yet, SetParkEntityName gives the
	/// plain localized name, and the path texture base comes from the card data. The prefab load is
	/// started with true, unlike the false passed by the save-load and retry paths.
	/// </summary>
	public static void CreateParkEntity(BaseCardData parkEntityData, System.Action<ParkEntity> OnParkEntityCreationDone)
	{
		ParkEntity pe = new ParkEntity();
		pe.parkEntityData = parkEntityData;
		pe.compoundCompositionData = ParkDatabase.GetCompoundCompositionData(parkEntityData.identificationName.GetHashCode());
		pe.OnParkEntityCreationDone = OnParkEntityCreationDone;

		pe.SetParkEntityName();

		if(parkEntityData is BaseParkEntityData)
		{
			pe.hasPathTextureBase = ((BaseParkEntityData)parkEntityData).HasPathTextureBase();
		}
		ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, pe, true);
	}
	#endregion

	#region ColorMode
	/// <summary>
	/// Marks every footprint tile as available, in a sizing.x by sizing.y grid of true, and hands
	/// it to the component along with the color arrows.
	/// </summary>
	public void StartColorVariationMode()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.CreateColorMovingArrows();

			bool[][] availableTiles;
			Point sizing = GetCurrentSizing();
			availableTiles = new bool[sizing.x][];
			for(int i = 0; i < sizing.x; i++)
			{
				availableTiles[i] = new bool[sizing.y];
				for(int j = 0; j < sizing.y; j++)
				{
					availableTiles[i][j] = true;
				}
			}

			parkEntityComponentInstance.CreateOrUpdateColorModeTiles(availableTiles);
		}
	}

	public void ExitColorVariationMode()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.DestroyColorMovingArrows();
			parkEntityComponentInstance.DestroyMovingTiles();
		}
	}
	#endregion

	#region MoveMode
	/// <summary>
	/// Enters move mode. It shows arrows and an all-available footprint grid, builds a ring of
	/// station safe tiles for BYO coasters, removes booth staff, and switches to visualizing mode
	/// so animation stops and the marker hides.
	/// </summary>
	public void StartedEditing()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.CreateMovingArrows();

			bool[][] availableTiles;
			Point sizing = GetCurrentSizing();
			availableTiles = new bool[sizing.x][];
			for(int i = 0; i < sizing.x; i++)
			{
				availableTiles[i] = new bool[sizing.y];
				for(int j = 0; j < sizing.y; j++)
				{
					availableTiles[i][j] = true;
				}
			}

			bool[][] coasterStationsSafeTiles = new bool[0][];
			if(entityData is BYOCoasterData)
			{
				// The safe-tile grid extends the footprint by 4 along its longer axis and by 2
				// along the shorter one.
				int width = sizing.x > sizing.y ? sizing.x + 4 : sizing.y + 4;
				int height = sizing.x > sizing.y ? sizing.y + 2 : sizing.x + 2;

				// Wide case: a 5 by 2 footprint gives 9 columns. Columns 0, 1, 7 and 8 hold 4
				// entries each, and columns 2 through 6 hold 2.
				if(sizing.x > sizing.y)
				{
					coasterStationsSafeTiles = new bool[width][];

					coasterStationsSafeTiles[0] = new bool[height];
					for(int i = 0; i < sizing.y + 2; i++)
					{
						coasterStationsSafeTiles[0][i] = true;
					}

					coasterStationsSafeTiles[1] = new bool[sizing.y + 2];
					for(int i = 0; i < sizing.y + 2; i++)
					{
						coasterStationsSafeTiles[1][i] = true;
					}

					for(int i = 2; i < coasterStationsSafeTiles.Length - 2; i++)
					{
						coasterStationsSafeTiles[i] = new bool[2];
						for(int j = 0; j < coasterStationsSafeTiles[i].Length; j++)
						{
							coasterStationsSafeTiles[i][j] = true;
						}
					}

					
					coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 2] = new bool[sizing.y + 2];
					for(int i = 0; i < sizing.y + 2; i++)
					{
						coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 2][i] = true;
					}

					coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 1] = new bool[sizing.y + 2];
					for(int i = 0; i < sizing.y + 2; i++)
					{
						coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 1][i] = true;
					}
				}
				else
				{
					// Otherwise, for example with a 2 by 5 footprint, there are 4 columns: the
					// first and last hold 9 entries and the middle two hold 4. Square footprints
					// also take this branch.
					coasterStationsSafeTiles = new bool[sizing.x + 2][];

					coasterStationsSafeTiles[0] = new bool[sizing.y + 4];
					for(int i = 0; i < coasterStationsSafeTiles[0].Length; i++)
					{
						coasterStationsSafeTiles[0][i] = true;
					}

					for(int i = 1; i < coasterStationsSafeTiles.Length - 1; i++)
					{
						coasterStationsSafeTiles[i] = new bool[4];
						for(int j = 0; j < coasterStationsSafeTiles[i].Length; j++)
						{
							coasterStationsSafeTiles[i][j] = true;
						}
					}
					
					coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 1] = new bool[sizing.y + 4];
					for(int i = 0; i < coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 1].Length; i++)
					{
						coasterStationsSafeTiles[coasterStationsSafeTiles.Length - 1][i] = true;
					}
				}
			}

			parkEntityComponentInstance.CreateOrUpdateMovingTiles(availableTiles, coasterStationsSafeTiles);

			if(ParkEntityIdentityHelper.IsParkEntityDataEntertainerBooth(this.entityData) ||
				ParkEntityIdentityHelper.IsParkEntityDataJanitorBooth(this.entityData))
			{
				var staffBrick = construction.GetBrick<StaffBrick>();
				if(staffBrick != null && staffBrick.staff != null)
				{
					staffBrick.staff.Destroy();
				}
			}

			SetVisualizingMode(true);
		}
	}

	/// <summary>
	/// Forces a connection check for the restored position, which brings back staff and the
	/// underlay. It then removes move arrows and tiles, and stays in visualizing mode only while
	/// the main editor is active.
	/// </summary>
	public void CancelledEditing(World world)
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			CheckConnectionToPath(world, true);

			parkEntityComponentInstance.DestroyMovingArrows();
			parkEntityComponentInstance.DestroyMovingTiles();

			if(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.EditorMode)
			{
				SetVisualizingMode(true);
			}
			else
			{
				SetVisualizingMode(false);
			}
		}
	}

	/// <summary>
	/// Like CancelledEditing, but first lets the naming manager assign an instance number, and
	/// recomputes the icon marker anchor for the new position.
	/// </summary>
	public void ConfirmedEdition(World world)
	{
		ParkEntityNamingManager.Instance.SetParkEntityInstanceNumber(this);
		if(gameObject != null)
		{
			CheckConnectionToPath(world, true);

			parkEntityComponentInstance.DestroyMovingArrows();
			parkEntityComponentInstance.DestroyMovingTiles();

			UpdateIconMarkerPosition();

			if(ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.EditorMode)
			{
				SetVisualizingMode(true);
			}
			else
			{
				SetVisualizingMode(false);
			}
		}
	}

	/// <summary>
	/// Forwards updated tile availability while the entity is dragged; the caller computes both
	/// grids.
	/// </summary>
	public void ParkEntityMoved(bool[][] availableTiles, bool[][] coasterSafeTiles)
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.CreateOrUpdateMovingTiles(availableTiles, coasterSafeTiles);
		}
	}
	#endregion

	#region Info Card
	public ulong GetDefaultTotalValue()
	{
		// It currently is the placing cost plus full upgradeableCost for nondiscounted entity
		return GetPlacingCost() + GetTotalUpgradeCost();
	}

	public ulong GetPlacingCost(bool includeDiscount = false)
	{
		return parkEntityData.GetPlacingCost(includeDiscount);
	}

	/// <summary>
	/// Picks the limit for the current level from placingLimitation, clamping the index. With 3
	/// entries, level 1 reads index 0 and level 5 reads index 2. A missing or empty table gives 0.
	/// </summary>
	private int GetPlacingLimitation()
	{
		int[] placingLimitation = null;
		if(parkEntityData is BaseCoasterData)
		{
			placingLimitation = ((BaseCoasterData)parkEntityData).placingLimitation;
		}
		else if(parkEntityData is BaseParkEntityData)
		{
			placingLimitation = ((BaseParkEntityData)parkEntityData).placingLimitation;
		}

		if(placingLimitation != null && placingLimitation.Length > 0)
		{
			var index = Math.Max(0, Math.Min(parkEntityData.GetLevel() - 1, placingLimitation.Length - 1));
			return placingLimitation[index];
		}
		return 0;
	}

	private int GetPlacingNumber()
	{
		// All entities but prop (not possible) and coaster (not implemented yet)
		return ParkManager.currentPark ? ParkManager.currentPark.GetParkEntitiesCountById(this.parkEntityData.identificationName) : 0;
	}

	/// <summary>
	/// Half of the discounted placing cost, rounded up: a cost of 75 refunds 38.
	/// </summary>
	public ulong GetRefundAmount()
	{
		return (ulong)Math.Ceiling(GetPlacingCost(true) * 0.5f);
	}

	public ulong TotalInstanceValue { get; set; }

	/// <summary>
	/// Sums merge costs for every step up to the current level. Level 3 adds GetCostToMerge(1) and
	/// GetCostToMerge(2); level 1 or less costs nothing.
	/// </summary>
	public ulong GetTotalUpgradeCost()
	{
		if(Level <= 1) return 0;

		ulong totalUpgradeCost = 0;

		for(var i = 2; i <= Level; ++i)
		{
			totalUpgradeCost += parkEntityData.GetCostToMerge(i - 1);
		}

		return totalUpgradeCost;
	}

	private void HideMarker()
	{
		// The flag passed is true when HeartHUDView is not the active view.
		var heartsViewOpen = !ViewManager.Instance.IsActiveView(ViewEnum.HeartHUDView);
		ParkEntitiesIconMarkerManager.Instance.HideParkEntityIconMarker(this, heartsViewOpen);
	}

	/// <summary>
	/// Chooses one marker in priority order: broken, not open, disconnected, full, then
	/// collectable. Full and collectable apply only when no collector booth influences the entity.
	/// Next comes a new photo frame; after that, a CollectAll or Hearts marker already shown on a
	/// collector or security booth is kept. Otherwise the marker is None. Props always get None,
	/// and nothing happens in a friend's park, while editing, or before visuals exist.
	/// </summary>
	public void RefreshMarker()
	{
		if(SystemManager.IsVisitingFriendPark())
		{
			return;
		}

		if(isEditingOrVisualizing || gameObject == null || parkEntityComponentInstance == null)
			return;

		if(parkEntityData.cardType == CardTypeEnum.Prop)
		{
			ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(this, ParkEntityIconMarker.Marker.None);
			return;
		}

		ParkEntityIconMarker.Marker marker = ParkEntityIconMarker.Marker.None;

		bool isBroken = false;
		var breakableBrick = construction.GetBrick<BreakableBrick>();
		if(breakableBrick != null)
		{
			isBroken = breakableBrick.IsBroken;
		}

		var collectStatus = CollectableBrick.CollectStatus.NotCollectable;
		var collectableBrick = construction.GetBrick<CollectableBrick>();
		bool isBeingInfluencedByCollectors = false;
		if(collectableBrick != null)
		{
			collectStatus = collectableBrick.IsFilledToCollect();
			isBeingInfluencedByCollectors = collectableBrick.IsInfluencedByCollectorBooth;
		}

		if(isBroken)
		{
			marker = ParkEntityIconMarker.Marker.Broken;
		}
		else if(!IsOpen)
		{
			marker = ParkEntityIconMarker.Marker.NotOpen;
		}
		else if(!ConnectedToEntrance)
		{
			marker = ParkEntityIconMarker.Marker.Disconnected;
		}
		else if(collectStatus == CollectableBrick.CollectStatus.Full && !isBeingInfluencedByCollectors)
		{
			marker = ParkEntityIconMarker.Marker.CollectFull;
		}
		else if(collectStatus == CollectableBrick.CollectStatus.Collectable && !isBeingInfluencedByCollectors)
		{
			marker = ParkEntityIconMarker.Marker.Collect;
		}
		else if(entityData is PhotoBoothData && ScreenshotManager.Instance.IsNewFrameAvailable)
		{
			marker = ParkEntityIconMarker.Marker.NewFrame;
		}
		else if(entityData is CollectorBoothData)
		{
			var iconMarker = ParkEntitiesIconMarkerManager.Instance.GetIconMarker(this);
			if(iconMarker != null && iconMarker.currentMarker == ParkEntityIconMarker.Marker.CollectAll)
			{
				marker = ParkEntityIconMarker.Marker.CollectAll;
			}
		}
		else if(entityData is SecurityGuardBoothData)
		{
			var iconMarker = ParkEntitiesIconMarkerManager.Instance.GetIconMarker(this);
			if(iconMarker != null && iconMarker.currentMarker == ParkEntityIconMarker.Marker.Hearts)
			{
				marker = ParkEntityIconMarker.Marker.Hearts;
			}
		}

		ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(this, marker);
	}

	/// <summary>
	/// Leaving visualizing mode also refreshes the marker, because RefreshMarker is skipped while
	/// the flag is set.
	/// </summary>
	public void SetVisualizingMode(bool visualizingMode = true)
	{
		isEditingOrVisualizing = visualizingMode;
		ApplyVisualState();
		if(!visualizingMode)
		{
			RefreshMarker();
		}
	}

	/// <summary>
	/// Three states. While editing, the marker, broken VFX, extras, animation and lighting are off
	/// and coaster trains are paused. In the player's own park they follow IsBroken and
	/// ShouldBeAnimated, and night lights are refreshed. In a friend's park everything animates
	/// regardless of state.
	/// </summary>
	public void ApplyVisualState()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			var coasterBrick = construction.GetBrick<CoasterBrick>();
			if(isEditingOrVisualizing)
			{
				HideMarker();
				parkEntityComponentInstance.SetBrokenVFX(false);
				parkEntityComponentInstance.SetExtrasInRideEnabled(false, true);
				parkEntityComponentInstance.SetAnimationEnabled(false);
				parkEntityComponentInstance.SetLightingAnimationEnabled(false);

				if(coasterBrick != null)
				{
					coasterBrick.SetTrainPaused(isPaused: true, forceEnableTrain: false);
				}
			}
			else if(!SystemManager.IsVisitingFriendPark())
			{
				bool isBroken = false;
				var breakableBrick = construction.GetBrick<BreakableBrick>();
				if(breakableBrick != null)
				{
					isBroken = breakableBrick.IsBroken;
				}

				bool shouldBeAnimated = ShouldBeAnimated();

				parkEntityComponentInstance.SetBrokenVFX(isBroken);
				parkEntityComponentInstance.SetExtrasInRideEnabled(shouldBeAnimated, false);
				parkEntityComponentInstance.SetAnimationEnabled(shouldBeAnimated);
				parkEntityComponentInstance.SetLightingAnimationEnabled(shouldBeAnimated);
				CoroutineRunner.RunCoroutine(parkEntityComponentInstance.SetNightLightsState());

				if(coasterBrick != null)
				{
					// While the color selection view is open, the train stays paused but enabled,
					// and the view is told to refresh for this entity.
					var colorModeInActiveView = ViewManager.Instance.IsActiveView(ViewEnum.ColorSelectionHUDView);
					shouldBeAnimated = shouldBeAnimated && !colorModeInActiveView;

					var wait = !shouldBeAnimated;
					coasterBrick.SetTrainPaused(isPaused: wait, forceEnableTrain: colorModeInActiveView);

					if(colorModeInActiveView)
					{
						var trackColorCommand = new ColorSelectionHUDView.ColorSelectionViewCommandObject();
						trackColorCommand.type = ColorSelectionViewCommand.UpdateViewUI;
						trackColorCommand.parkEntity = this;

						ViewManager.Instance.UpdateView(ViewEnum.ColorSelectionHUDView, trackColorCommand);
					}
				}
			}
			else
			{
				parkEntityComponentInstance.SetExtrasInRideEnabled(true);
				parkEntityComponentInstance.SetAnimationEnabled(true);
				parkEntityComponentInstance.SetLightingAnimationEnabled(true);
				if(coasterBrick != null) coasterBrick.SetTrainPaused(isPaused: false);
			}
		}
	}

	/// <summary>
	/// Converts grid coordinates to world units with the world centred on the origin, 10 units per
	/// tile, aiming at the footprint centre. With world width 40, x 10 and horizontal size 2, X is
	/// (10 - 20 + 1) * 10 = -90.
	/// </summary>
	private void UpdateIconMarkerPosition()
	{
		var worldWidth = ParkManager.currentParkManager.GetWorld().WorldWidthSize;
		var worldHeight = ParkManager.currentParkManager.GetWorld().WorldHeightSize;

		float posXResult = (positionInGrid.x - worldWidth / (float)2 + GetHorizontalSize() / (float)2) * 10f;
		float posZResult = (positionInGrid.y - worldHeight / (float)2 + GetVerticalSize() / (float)2) * 10f;

		iconMarkerPositionAnchor = new Vector3(posXResult, 0, posZResult);
	}

	/// <returns>Position of park entity's anchor on Y = 0</returns>
	public Vector3 GetPositionForIconMarker()
	{
		return iconMarkerPositionAnchor;
	}
	#endregion

	#region Metrics
	/// <summary>
	/// Sends the coaster-completed analytics event at most once per instance, the first time it is
	/// called while open. It needs a SpecialtyPiecesContainer under visualComponentsParent.
	/// </summary>
	public void LogOpeningMetric()
	{
		if(IsOpen && !hasLoggedCoasterOpening)
		{
			hasLoggedCoasterOpening = true;
			int numberOfSpecialPieces = visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>().Pieces.Count;
			var eventParameters =  new Dictionary<string, object> 
			{ 
				{ "coasterType", this.parkEntityData.identificationName }, 
				{ "numberOfSpecialInsert", numberOfSpecialPieces},
				{ "coasterParkContext", SystemManager.Instance.CurrentGameStatus.ToString() }
			};
			AnalyticsWrapper.SendEvent(AnalyticsConstants.CoasterCompletedEventName, eventParameters);
		}
	}
	#endregion

	#region Events
	public void HandleEvent(IComparable gameEvent, object data)
	{
		// Only DayNightTimeChanged and ParkEntered are acted on; other events of these types are
		// ignored.
		if(gameEvent is NatureEvents)
		{
			switch((NatureEvents)gameEvent)
			{
				case NatureEvents.DayNightTimeChanged:
				{
					SetNightLightsState();
					break;
				}
			}
		}
		else if(gameEvent is GameStateEvent)
		{
			if((GameStateEvent)gameEvent == GameStateEvent.ParkEntered)
			{
				// A collector booth connected to the entrance shows CollectAll when its influence
				// brick can collect. The RefreshMarker call that follows keeps it, because its
				// collector booth branch preserves an existing CollectAll marker.
				if(!SystemManager.IsVisitingFriendPark() && entityData is CollectorBoothData && ConnectedToEntrance)
				{
					var influenceBrick = construction.GetBrick<InfluenceBrick>();
					if(influenceBrick != null && influenceBrick.CanCollectEntities())
					{
						ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(this, ParkEntityIconMarker.Marker.CollectAll);
					}
				}

				RefreshMarker();
			}
		}
	}
	#endregion

	#region VisualFunctions
	/// <summary>
	/// This and the similar wrappers below do nothing until both gameObject and the component
	/// instance exist.
	/// </summary>
	public void SetNightLightsState()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			CoroutineRunner.RunCoroutine(parkEntityComponentInstance.SetNightLightsState());
		}
	}

	public void PlayPlacedVFX()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.PlayPlacedVFX();
		}
	}

	public void PlayCollectVFX(CurrencyTypeEnum currencyType)
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.PlayCollectVFX(currencyType);
		}
	}

	public void PlayUpgradeVFX()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.PlayUpgradeVFX();
		}
	}

	/// <summary>
	/// Non-prop entities with an assigned number get the localized name, a space and the number,
	/// for example the name followed by " 3". Props and unnumbered entities get the plain localized
	/// name.
	/// </summary>
	public void SetParkEntityName()
	{
		if(parkEntityData.cardType != CardTypeEnum.Prop && instanceNumber != ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
		{
			parkEntityName = Localization.Instance.GetLocalizedString(entityData.locNameId) + PARK_ENTITY_NAME_APPENDIX_SEPARATOR + instanceNumber.ToString();
		}
		else
		{
			parkEntityName = Localization.Instance.GetLocalizedString(entityData.locNameId);
		}
	}
	#endregion

	#region Behaviour
	/// <summary>
	/// Props always animate. Other entities must be unbroken and connected to the entrance, and
	/// entities with a CoasterBrick must also be open.
	/// </summary>
	public bool ShouldBeAnimated()
	{
		bool isBroken = false;
		var breakableBrick = construction.GetBrick<BreakableBrick>();
		if(breakableBrick != null)
		{
			isBroken = breakableBrick.IsBroken;
		}

		bool isProp = false;
		if(parkEntityData != null)
		{
			isProp = parkEntityData.cardType == CardTypeEnum.Prop;
		}

		// Local that shadows the field; entities without a CoasterBrick count as open here.
		bool isOpen = true;
		var coasterBrick = construction.GetBrick<CoasterBrick>();
		if(coasterBrick != null)
		{
			isOpen = IsOpen;
		}

		return isProp || (!isBroken && ConnectedToEntrance && isOpen);
	}

	public void ApplyCurrentColorData()
	{
		ApplyCurrentColorDataToPart();
	}
			
	public void ApplyCurrentColorDataToPart(GameObject part = null)
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.ApplyCurrentColors(part);
		}
	}

	public void ApplyLoadedColorData()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.ApplyLoadedColors();
		}
	}

	public void InitializeTrackDefaultColors()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.InitializeTrackDefaultColors();
		}
	}

	public void InitializeTrainDefaultColors()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.InitializeTrainDefaultColors();
		}
	}

	public void InitializeStationDefaultColors()
	{
		if(gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.InitializeMainDefaultColors();
		}
	}

	public void OnCoasterResourcesDoneLoading()
	{
		// If placed, re-initialize renderer references within ParkEntityComponent
		// otherwise they will be not applied by SkinDefinition when changing skins
		if(parkEntityData.cardType == CardTypeEnum.BYO && gameObject != null && parkEntityComponentInstance != null)
		{
			parkEntityComponentInstance.ReloadRendererReferences();
		}
	}

	/// <summary>
	/// Also clears the main, secondary and detail color ids, while track and train color ids are
	/// kept. It calls the component directly, so a component instance must be attached.
	/// </summary>
	public void ApplySkin(string skinId)
	{
		appliedSkinId = skinId;
		mainColorCardId = null;
		secondaryColorCardId = null;
		detailColorCardId = null;
		parkEntityComponentInstance.ApplySkin(skinId);
	}
	
	/// <summary>
	/// A null skin id clears the applied skin along with the same three color ids.
	/// </summary>
	public void RemoveSkin()
	{
		ApplySkin(null);
	}

	#endregion
}
