/*
 * Builds one scene object per park expansion listed in ParkDatabase and keeps each expansion's
 * lock state, fences, tint and night lighting in step. The constructor loads any saved lock states
 * and places every expansion over its world tiles. It then either toggles the fences of an
 * unlocked expansion or files a locked one in a lookup keyed by bottom-left X, then Y. Purchases
 * come through the handler given to each expansion, which calls BuyParkExpansion and then fires
 * park events. A single later call to CheckParkExpansionsOwnership uses that lookup to unlock
 * expansions that already hold owned entities, then throws the lookup away.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.ParkEditor;

using Copper.Utils;

/// <summary>
/// Manages the park expansions.
/// </summary>
public class ParkExpansionManager : IEventObserver
{
    // Magic const
    public static int   PARK_EXPANSION_SIZE = 16;

    /// <summary>
    /// Signature shared by the purchase callback handed to each expansion and by the static
    /// purchase event.
    /// </summary>
    public delegate void    BuyExpansionEventHandler(int parkExpansionID,
        CurrencyTypeEnum currencyType);
    /// <summary>
    /// Static, so every manager instance and every outside subscriber share one invocation list;
    /// RegisterToEvents adds this instance's handler here.
    /// </summary>
    private static event BuyExpansionEventHandler   OnBuyExpansionButtonPressed;

    /// <summary>
    /// Public accessor that only forwards add and remove to the private event, so outside code can
    /// subscribe but cannot raise or clear it.
    /// </summary>
    public static event BuyExpansionEventHandler    onBuyExpansionButtenPress
    {
        add { OnBuyExpansionButtonPressed += value; }
        remove { OnBuyExpansionButtonPressed -= value; }
    }

    #region Member Variables

    // Constants
    private const string    PARK_EXPANSION_PREFAB_PATH = "Environment/ParkExpansion";
    /// <summary>
    /// Loaded instead of the default prefab when SystemManager reports the water park mode.
    /// </summary>
    private const string    PARK_EXPANSION_WATER_PARK_PREFAB_PATH = "Environment/ParkExpansionWP";
    /// <summary>
    /// Name of the root GameObject that every expansion is parented to before static batching.
    /// </summary>
    private const string    PARK_EXPANSION_PARENT_OBJECT_NAME = "ParkExpansions";

    // Fence manager
    private FenceManager    fenceManager;

    // Array that contains all the park expansions
    private ParkExpansion[] parkExpansions;

    // List that store the position of each slot in world coordinates
    private List<Point>     parkExpansionSlotPositions = new List<Point>();

    // List used to find the neigbourhs expansion's slots of the not owned expansions
    private SortedList<int, SortedList<int, ParkExpansion>> notOwnedParkExpansions;

    // Parent object of all the park expansions
    private GameObject      parkExpansionsParent;
    
    // Property block to tint the expansions
    private MaterialPropertyBlock   materialPropertyBlockParkExpansions;

    // Save flag
    private bool            needLateSave;

    #endregion    // #region Member Variables

    /// <summary>
    /// Builds all expansions in ID order, so ParkDatabase, the world grid and FenceManager must be
    /// ready before this runs.
    /// </summary>
    public ParkExpansionManager(World worldObject)
    {
        // Created first so each expansion can be reparented under it inside the loop and the whole
        // group combined afterwards.
        parkExpansionsParent = new GameObject(PARK_EXPANSION_PARENT_OBJECT_NAME);

        materialPropertyBlockParkExpansions = new MaterialPropertyBlock();

        //!\\ Slots are counted from left to right and bottom to top!
        parkExpansionSlotPositions.Clear();
        // Entry parkExpansionID - 1 is the fence grid slot of that expansion, so IDs must run from
        // 1 to 12. Cells (1,0), (2,0), (1,1) and (2,1) are absent. CheckParkExpansionsOwnership
        // likewise skips entities inside x 16 to 47 and y below 32, which is the same 2 by 2 block
        // counted in 16-tile units.
        parkExpansionSlotPositions.Add(new Point(0, 0));
        parkExpansionSlotPositions.Add(new Point(3, 0));
        parkExpansionSlotPositions.Add(new Point(0, 1));
        parkExpansionSlotPositions.Add(new Point(3, 1));
        parkExpansionSlotPositions.Add(new Point(0, 2));
        parkExpansionSlotPositions.Add(new Point(1, 2));
        parkExpansionSlotPositions.Add(new Point(2, 2));
        parkExpansionSlotPositions.Add(new Point(3, 2));
        parkExpansionSlotPositions.Add(new Point(0, 3));
        parkExpansionSlotPositions.Add(new Point(1, 3));
        parkExpansionSlotPositions.Add(new Point(2, 3));
        parkExpansionSlotPositions.Add(new Point(3, 3));

        // Outer key is bottom-left X and inner key is bottom-left Y. SortedList keeps both
        // ascending, and the ownership search depends on that order to find the interval holding
        // an entity by comparing neighbouring keys.
        notOwnedParkExpansions = new SortedList<int, SortedList<int, ParkExpansion>>();

        // Fences must exist before the loop, because unlocked expansions toggle their fences while
        // they are being built.
        fenceManager = new FenceManager();
        fenceManager.InitFences();

        // Sized to the database count, with expansion ID - 1 as the index. An entry stays null
        // when its data lookup fails, which is why later loops check for null.
        parkExpansions = new ParkExpansion[ParkDatabase.parkExpansions.Count];

        SortedList<int, ParkExpansion> list;

        UnityEngine.Object  parkExpansionPrefab;

        // The prefab is chosen once, and every expansion of this manager is instantiated from it.
        if (SystemManager.IsPlayingWaterPark())
            parkExpansionPrefab = Resources.Load(PARK_EXPANSION_WATER_PARK_PREFAB_PATH);
        else
            parkExpansionPrefab = Resources.Load(PARK_EXPANSION_PREFAB_PATH);

        ParkExpansionManagerSaveData    data = null;

        // Despite its name, this flag records whether saved data was found. While it is true, lock
        // states are read from the save. When it is false, a fresh save is created and written
        // after the loop.
        bool    shouldForceSave = true;
        
        data = SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>.LoadSaveData(SystemManager.IsVisitingFriendPark(), null);
        if (data == null)
            shouldForceSave = false;

        for (int index = 0; index < ParkDatabase.parkExpansions.Count; ++index)
        {
            // IDs are 1-based, so index 0 maps to ID 1.
            int parkExpansionID = index + 1;
            ParkExpansionData parkExpansionData = ParkDatabase.GetParkExpansionDataByID(parkExpansionID);
            if (parkExpansionData == null)
                continue;

            bool    islocked = true;

            if (shouldForceSave == true)
            {
                ParkExpansionSaveData   parkExpansionSaveData = data.GetParkExpansionSaveDataByID(parkExpansionID);

                // An expansion missing from the save, or any expansion when no save exists, starts
                // locked.
                islocked = parkExpansionSaveData != null ? parkExpansionSaveData.isLocked : true;
            }

            int bottomLeftXIndex = parkExpansionData.bottomLeftXIndex;
            int bottomLeftYIndex = parkExpansionData.bottomLeftYIndex;
            int topRightXIndex = parkExpansionData.topRightXIndex;
            int topRightYIndex = parkExpansionData.topRightYIndex;
            // get worldBlocks for the expansion
            List<WorldBlock> expansionTiles = new List<WorldBlock>();
            // Both bounds are inclusive and x is the outer loop, so blocks are listed column by
            // column. For example, corners (0,0) and (15,15) give 16 × 16 = 256 blocks, with (0,0)
            // to (0,15) first.
            for (int x = bottomLeftXIndex; x <= topRightXIndex; ++x)
            {
                for (int y = bottomLeftYIndex; y <= topRightYIndex; ++y)
                {
                    expansionTiles.Add(worldObject[x, y]);
                }
            }
            
            // The prefab must carry a ParkExpansion component, or the next call fails on null.
            ParkExpansion parkExpansion = ((GameObject)UnityEngine.Object.Instantiate(parkExpansionPrefab)).GetComponent<ParkExpansion>();
            // Hands over the manager's purchase handler, so a purchase started from the expansion
            // follows the same path as the static event.
            parkExpansion.InitializeParkExpansion(parkExpansionData, expansionTiles.ToArray(),
                worldObject[bottomLeftXIndex, bottomLeftYIndex], bottomLeftXIndex, bottomLeftYIndex,
                worldObject[topRightXIndex, topRightYIndex], topRightXIndex, topRightYIndex,
                islocked, OnBuyExpansionButtonPressedHandler);

            parkExpansion.gameObject.transform.position = World.GetPositionOnWorld(bottomLeftXIndex, bottomLeftYIndex,
                topRightXIndex, topRightYIndex);

            parkExpansions[index] = parkExpansion;

            // A 1-based ID of 13 or more would fall outside the 12-entry slot table and throw
            // here.
            Point currentSlotPosition = parkExpansionSlotPositions[parkExpansionID - 1];

            // Unlocked expansions open their fences now and never enter the lookup, so the
            // ownership check only considers locked ones.
            if (islocked == false)
                fenceManager.ToggleFences(currentSlotPosition);
            else
            {
                // TryGetValue sets list to null when the X column is missing, and the null branch
                // then creates that column.
                notOwnedParkExpansions.TryGetValue(bottomLeftXIndex, out list);
                if (list == null)
                {
                    SortedList<int, ParkExpansion>  parkExpansionList = new SortedList<int, ParkExpansion>();

                    notOwnedParkExpansions[bottomLeftXIndex] = parkExpansionList;

                    list = parkExpansionList;
                }
                // SortedList.Add throws on a duplicate key, so two locked expansions must not
                // share the same bottom-left corner.
                list.Add(bottomLeftYIndex, parkExpansion);
            }

            // Every expansion has to be parented before the static combine below, or it would be
            // left out of the batch.
            parkExpansion.gameObject.transform.SetParent(parkExpansionsParent.transform);
        }

        // Combine runs after the loop so the batch includes all expansions. Statically batched
        // children should not be moved afterwards.
        parkExpansionsParent.isStatic = true;
        StaticBatchingUtility.Combine(parkExpansionsParent);

        // No save was found, so a default save object is written at once and the next load finds
        // data.
        if (shouldForceSave == false) // data was null at that time so create one
        {
            data = new ParkExpansionManagerSaveData();
            data.ForceSave();
        }

        // Registration comes last, so no purchase or day/night event reaches a half-built manager.
        RegisterToEvents();
    }

    /// <summary>
    /// Buy a park expansion with the given park expansion id if possible.
    /// </summary>
    /// <param name="parkExpansionID">The id of the park expansion to buy</param>
    /// <returns></returns>
    public bool BuyParkExpansion(int parkExpansionID, CurrencyTypeEnum currencyType)
    {
        // The result is dereferenced without a null check, so the ID must belong to an existing
        // expansion.
        ParkExpansion parkExpansion = GetParkExpansionDataByID(parkExpansionID);

        // Returns false with no side effects unless the expansion borders an area that is already
        // unlocked.
        if (parkExpansion.HasAdjacentUnlockedArea() == true)
        {
            // The expansion is unlocked before the save is scheduled, so the deferred save sees
            // the new state.
            parkExpansion.BuyParkExpansion();

            // The save is deferred one frame and merged with any other save requested in the same
            // frame.
            SaveParkExpansionStates();

            // Toggling the slot shows or hides the fences around it; the same slot table as in the
            // constructor gives the cell.
            fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansionID - 1]);

            ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NewLand, 1.0f);

            // Analytics

            Dictionary<string, System.Object>   analyticsParameters = new Dictionary<string, object>();

            // The analytics event records the expansion, the player level, the currency used and
            // the current game status as strings.
            analyticsParameters.Add("parkExpansionId", parkExpansionID);
            analyticsParameters.Add("parkExpPlayerlevel", Account.Instance.PlayerLevel);
            analyticsParameters.Add("parkExpansionCurrencyType", currencyType.ToString());
            analyticsParameters.Add("parkExpansionParkContext", SystemManager.Instance.CurrentGameStatus.ToString());

            AnalyticsWrapper.SendEvent(AnalyticsConstants.ParkExpansionEventName, analyticsParameters, false);

            // Dispatch event

            EventSystem.Dispatch(ObjectiveEnum.Expand, null);

            // The caller, OnBuyExpansionButtonPressedHandler, only updates tile count and fires
            // park events when this is true.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the park expansions.
    /// </summary>
    /// <returns>The park expansions.</returns>
    public ParkExpansion[] GetParkExpansions()
    {
        // Returns the manager's own array, so callers see null entries and any later changes, and
        // writes by callers affect the manager too.
        return parkExpansions;
    }

    /// <summary>
    /// Saves the park expansion states.
    /// </summary>
    public void SaveParkExpansionStates()
    {
        // The flag merges requests. For example, three calls in one frame start only one coroutine
        // and produce one save.
        if (needLateSave == false)
        {
            needLateSave = true;

            // CoroutineRunner runs the save outside this non-MonoBehaviour class.
            CoroutineRunner.RunCoroutine(LateSave());
        }
    }

    private System.Collections.IEnumerator LateSave()
    {
        // Waits one frame so every change made in the current frame goes into a single save.
        yield return null;

        if (needLateSave == true)
        {
            needLateSave = false;

            // The save object is built from this manager only now, so it holds the state after the
            // whole frame's changes.
            SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    /// <summary>
    /// Gets the park expansion data by I.
    /// </summary>
    /// <returns>The park expansion data by I.</returns>
    /// <param name="idNumber">Identifier number.</param>
    private ParkExpansion GetParkExpansionDataByID(int idNumber)
    {
        // Searches by the ParkExpansionID stored on each expansion rather than by array index,
        // skipping empty entries; an unknown ID gives null.
        if (parkExpansions == null)
            return null;

        for (int index = 0; index < parkExpansions.Length; ++index)
        {
            if (parkExpansions[index] != null && parkExpansions[index].ParkExpansionID == idNumber)
                return parkExpansions[index];
        }
        return null;
    }

    private void    RegisterToEvents()
    {
        // Because the event is static, each constructed manager adds its own handler, and Dispose
        // removes it again.
        OnBuyExpansionButtonPressed += OnBuyExpansionButtonPressedHandler;

        // Registering for NatureEvents is what routes day/night changes into HandleEvent.
        EventSystem.Register(this, typeof(NatureEvents));
    }

    private void    UnregisterToEvents()
    {
        // Mirrors RegisterToEvents so a disposed manager no longer handles purchases or nature
        // events.
        OnBuyExpansionButtonPressed -= OnBuyExpansionButtonPressedHandler;

        EventSystem.Unregister(this, typeof(NatureEvents));
    }

    /// <summary>
    /// Follow-up work runs only after a successful purchase; a refused purchase leaves tile count
    /// and markers unchanged.
    /// </summary>
    private void OnBuyExpansionButtonPressedHandler(int parkExpansionID, CurrencyTypeEnum currencyType)
    {
        if (BuyParkExpansion(parkExpansionID, currencyType) == false)
            return;

        // Adds one expansion's worth of tiles, 16 × 16 = 256, to the current park.
        AddExpansionToParkTileCount();

        // Asks for a server save but not a world save; the expansion state itself is saved by the
        // deferred save in BuyParkExpansion.
        EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkChanged, new ParkChangedEventParameter()
        {
            parkEntiyChanged = null,
            shouldSaveWorld = false,
            shouldCauseServerSave = true
        });
        EventSystem.Dispatch(ParkEditorEvent.ExpansionSlotPurchased, null);

        // All marker bubbles are refreshed, since buying one expansion can change which neighbours
        // have an unlocked area beside them.
        ParkExpansionIconMarkerManager.Instance.UpdateAllParkExpansionIconMarkerBubbles();
    }

    /// <summary>
    /// Releases the park expansions, the fences and the parent object.
    /// </summary>
    public void Dispose()
    {
        // Entries are nulled after disposal so the array no longer holds destroyed expansions.
        for (int index = 0; index < parkExpansions.Length; ++index)
        {
            if (parkExpansions[index] != null)
            {
                parkExpansions[index].Dispose();
                parkExpansions[index] = null;
            }
        }

        if (fenceManager != null)
            fenceManager.Dispose();

        // Setting the field to null makes TintParkFences and RemoveParkFencesTint do nothing after
        // disposal.
        fenceManager = null;

        if (parkExpansionsParent != null)
            GameObject.Destroy(parkExpansionsParent);

        // Handlers are removed last, after the objects they act on are released.
        UnregisterToEvents();
    }

    /// <summary>
    /// Set the tint color for the park expansions.
    /// </summary>
    /// <param name="tintColor">Tint color.</param>
    public void TintParkExpansions(Color tintColor)
    {
        // Tinting writes the given color with level 0, and RemoveParkExpansionsTint writes white
        // with level 1 to the same properties.
        SetParkExpansionsTintColorAndLevel(tintColor, 0f);

        TintParkFences(tintColor);
    }

    public void RemoveParkExpansionsTint()
    {
        SetParkExpansionsTintColorAndLevel(Color.white, 1f);

        RemoveParkFencesTint();
    }

    /// <summary>
    /// Gets the ball value for all PARK EXPANSIONS and not for individual parks
    /// </summary>
    /// <returns></returns>
    public ulong GetParkExpansionsValue()
    {
        // Adds up CostToPurchase over unlocked expansions only; locked and null entries add
        // nothing.
        ulong totalExpansionValue = 0;
        for (int index = 0; index < parkExpansions.Length; index++)
        {
            if (parkExpansions[index] != null && parkExpansions[index].IsLocked() == false)
            {
                totalExpansionValue = (totalExpansionValue + parkExpansions[index].CostToPurchase);
            }
        }

        // In the water park the total is converted with the Fame converter, multiplying before
        // dividing. For example, 1000 with output 3 and input 10 gives 3000 / 10 = 300. With no
        // converter the total is returned unchanged.
        if (SystemManager.IsPlayingWaterPark())
        {
            CurrencyConverterData currencyConversionData = SimulationParameters.GetCurrencyConverterData(CurrencyTypeEnum.Fame);
            if (currencyConversionData != null)
            {
                totalExpansionValue = totalExpansionValue * currencyConversionData.outputValue / currencyConversionData.inputValue;
            }
        }

        return totalExpansionValue;
    }

    /// <summary>
    /// One shared property block is filled once and applied to the renderer of every locked
    /// expansion; unlocked expansions are skipped and keep their look.
    /// </summary>
    private void SetParkExpansionsTintColorAndLevel(Color colorToTint, float level)
    {
        if (parkExpansionsParent != null)
        {
            // Recreated here if missing, so tinting still works when the block is gone.
            if (materialPropertyBlockParkExpansions == null)
                materialPropertyBlockParkExpansions = new MaterialPropertyBlock();
            materialPropertyBlockParkExpansions.SetFloat(Park.TogglePropertyID, level);
            materialPropertyBlockParkExpansions.SetColor(Park.ColorPropertyID, colorToTint);

            for (int index = 0; index < parkExpansions.Length; ++index)
            {
                if (parkExpansions[index] == null || parkExpansions[index].IsLocked() == false)
                    continue;

                MeshRenderer meshRenderer = parkExpansions[index].MeshRenderer;
                if (meshRenderer != null)
                    meshRenderer.SetPropertyBlock(materialPropertyBlockParkExpansions);
            }
        }
    }

    /// <summary>
    /// Tints the park fences.
    /// Only the fences that are active will be tinted.
    /// </summary>
    /// <param name="colorToTint">The color to use for tinting the fences.</param>
    public void TintParkFences(Color colorToTint)
    {
        // The null check makes fence tinting do nothing after Dispose has cleared the fence
        // manager.
        if (fenceManager != null)
            fenceManager.TintFences(colorToTint);
    }

    /// <summary>
    /// Removes the tint that was applied to the fences.
    /// </summary>
    public void RemoveParkFencesTint()
    {
        if (fenceManager != null)
            fenceManager.RemoveFencesTint();
    }

    /// <summary>
    /// Only DayNightTimeChanged is acted on; other NatureEvents values and other event types are
    /// ignored.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, System.Object data)
    {
        if (gameEvent is NatureEvents)
        {
            switch ((NatureEvents)gameEvent)
            {
                case NatureEvents.DayNightTimeChanged :
                {
                    CoroutineRunner.RunCoroutine(this.SetExpansionNightLightsState());
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The value is 1 at night and 0 by day or when there is no current park. It is written to
    /// sharedMaterial, which changes the material asset for every renderer that uses it. The loop
    /// stops after the first locked expansion, even if that one has no renderer. All work happens
    /// before the single yield.
    /// </summary>
    private System.Collections.IEnumerator SetExpansionNightLightsState()
    {
        float   value = (ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime() == true) ? 1f : 0f;
        
        for (int index = 0; index < parkExpansions.Length; ++index)
        {
            if (parkExpansions[index] == null || parkExpansions[index].IsLocked() == false)
                continue;
            
            MeshRenderer    meshRenderer = parkExpansions[index].MeshRenderer;

            if (meshRenderer != null)
                meshRenderer.sharedMaterial.SetFloat(Park.NightLightPropertyID, value);
            break;
        }
        
        yield return null;
    }

    /// <summary>
    /// Unlocks each locked expansion that contains an owned entity, locks the world blocks of the
    /// rest in the player's own park, and then drops the lookup. Nothing in this class refills the
    /// lookup after construction, so the check runs at most once per manager.
    /// </summary>
    public void CheckParkExpansionsOwnership(List<ParkEntity> parkEntitiesOwned)
    {
        if (parkEntitiesOwned == null)
            return;

        if (notOwnedParkExpansions != null)
        {
            // Counts distinct X columns, not expansions; a column can remain after its inner list
            // has been emptied.
            int expansionXCount = notOwnedParkExpansions.Count;
            if (expansionXCount == 0)
            {
                notOwnedParkExpansions = null;
                return;
            }

            int parkEntityCount = parkEntitiesOwned.Count;
            bool unlockSomething = false;

            if (parkEntityCount > 0)
            {
                // These are 16, 32 and 48, the column and row edges in tiles.
                int parkExpansionSizeX = ParkExpansionManager.PARK_EXPANSION_SIZE;
                int parkExpansionSizeXDouble = ParkExpansionManager.PARK_EXPANSION_SIZE * 2;
                int parkExpansionSizeXTriple = ParkExpansionManager.PARK_EXPANSION_SIZE * 3;

                // True means the next pass reads the same index without advancing it. It is true
                // at start so index 0 is read first, and set again after each unlock so the same
                // entity is tested once more against the rows that remain. Each retest follows a
                // removal, so the loop always ends.
                bool chooseNewIteration = true;

                // for each entity we check if there is at least one block in the expansion:
                // - if it is the case it means that the expansion is owned and should be unlocked
                // else we go to the next entity

                SortedList<int, ParkExpansion> list = null;

                ParkEntity entity;
                Point entityPosition;
                Point entitySize;
                Point entityFarPosition;

                int parkExpansionIndexX = -1;

                int index = 0;
                while (true)
                {
                    if (chooseNewIteration == false)
                    {
                        ++index;
                        if (index >= parkEntityCount)
                            break;
                    }

                    entity = parkEntitiesOwned[index];
                    entityPosition = entity.PositionInGrid;
                    entitySize = entity.GetCurrentSizing();

                    // The far position is the last tile the entity covers, position + size - 1.
                    // For example, position (20,40) with size (2,3) gives (21,42). A 1 by 1 entity
                    // gives the same result either way.
                    if (entitySize.x == 1 && entitySize.y == 1)
                        entityFarPosition = entityPosition;
                    else
                    {
                        entityFarPosition = entityPosition + entitySize;
                        --entityFarPosition.x;
                        --entityFarPosition.y;
                    }

                    list = null;
                    chooseNewIteration = false;

                    // Entities wholly inside x 16 to 47 and y below 32 cannot touch an expansion,
                    // so they are skipped without searching.
                    if (entityPosition.x >= parkExpansionSizeX && entityPosition.x < parkExpansionSizeXTriple &&
                        entityPosition.y < parkExpansionSizeXDouble &&
                        entityFarPosition.x >= parkExpansionSizeX && entityFarPosition.x < parkExpansionSizeXTriple &&
                        entityFarPosition.y < parkExpansionSizeXDouble)
                            continue;

                    parkExpansionIndexX = -1;

                    if (expansionXCount > 1)
                    {
                        // Scans for the first column key greater than the entity's x and takes the
                        // column before it. Both x corners must lie in [key, key + 16); otherwise
                        // no column is picked and the entity is passed over.
                        if (entityPosition.x < parkExpansionSizeXTriple && entityFarPosition.x < parkExpansionSizeXTriple)
                        {
                            for (int index2 = 1; index2 < expansionXCount; ++index2)
                            {
                                KeyValuePair<int, SortedList<int, ParkExpansion>> parkExpansionPair = notOwnedParkExpansions.ElementAt(index2 - 1);
                                if (entityPosition.x < notOwnedParkExpansions.ElementAt(index2).Key)
                                {
                                    int     parkExpansionXPosition = parkExpansionPair.Key;
                                    int     parkExpansionFarXPosition = parkExpansionXPosition + parkExpansionSizeX;

                                    // if the block position is between the boundaries defined by the current park expansion X position then
                                    // we can select the good sorted dictionnary
                                    if (entityPosition.x >= parkExpansionXPosition && entityPosition.x < parkExpansionFarXPosition &&
                                        entityFarPosition.x >= parkExpansionXPosition && entityFarPosition.x < parkExpansionFarXPosition)
                                    {
                                        parkExpansionIndexX = parkExpansionPair.Key;
                                        list = parkExpansionPair.Value;
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // For entities reaching x 48 or more, only the last column is tried,
                            // and only its far x corner is checked. For example, key 48 with far x
                            // 50 is inside [48, 64).
                            KeyValuePair<int, SortedList<int, ParkExpansion>> parkExpansionPair = notOwnedParkExpansions.ElementAt(expansionXCount - 1);
                            int parkExpansionXPosition = parkExpansionPair.Key;
                            int parkExpansionFarXPosition = parkExpansionXPosition + parkExpansionSizeX;

                            if (entityFarPosition.x >= parkExpansionXPosition && entityFarPosition.x < parkExpansionFarXPosition)
                            {
                                parkExpansionIndexX = parkExpansionPair.Key;
                                list = parkExpansionPair.Value;
                            }
                        }
                    }
                    else
                    {
                        // With one column left, both x corners must fall within it, as in the
                        // multi-column case.
                        KeyValuePair<int, SortedList<int, ParkExpansion>> parkExpansionPair = notOwnedParkExpansions.ElementAt(0);
                        int parkExpansionXPosition = parkExpansionPair.Key;
                        int parkExpansionFarXPosition = parkExpansionXPosition + parkExpansionSizeX;
                        if (entityPosition.x >= parkExpansionXPosition && entityPosition.x < parkExpansionFarXPosition &&
                            entityFarPosition.x >= parkExpansionXPosition && entityFarPosition.x < parkExpansionFarXPosition)
                        {
                            parkExpansionIndexX = parkExpansionPair.Key;
                            list = parkExpansionPair.Value;
                    }
                    }

                    // Rows match when either y corner falls in [key, key + 16). For example, row
                    // key 32 covers 32 to 47, and an entity spanning y 30 to 33 matches through
                    // its far corner 33.
                    if (list != null)
                    {
                        int parkExpansionCountY = list.Count;
                        if (parkExpansionCountY > 1)
                        {
                            // Declared outside the loop so the check below can tell whether the
                            // loop ended without a break, which means the entity's y is at or
                            // beyond the last row key.
                            int index3 = 1;
                            for (; index3 < parkExpansionCountY; ++index3)
                            {
                                KeyValuePair<int, ParkExpansion> parkExpansionPair = list.ElementAt(index3 - 1);
                                if (entityPosition.y < list.ElementAt(index3).Key)
                                {
                                    int     parkExpansionYPosition = parkExpansionPair.Key;
                                    int     parkExpansionFarYPosition = parkExpansionYPosition + parkExpansionSizeX;

                                    if ((entityPosition.y >= parkExpansionYPosition && entityPosition.y < parkExpansionFarYPosition) ||
                                        (entityFarPosition.y >= parkExpansionYPosition && entityFarPosition.y < parkExpansionFarYPosition))
                                    {
                                        ParkExpansion   parkExpansion = parkExpansionPair.Value;

                                        parkExpansion.SetParkExpansionUnlocked();
                                        // Removing the entry keeps it from being tested again or
                                        // locked later. The break right after stops ElementAt from
                                        // running on the changed list.
                                        notOwnedParkExpansions[parkExpansionIndexX].Remove(parkExpansionPair.Key);
                                        fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID - 1]);

                                        ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                        unlockSomething = true;
                                        // Sends the loop back to this same entity, because it may
                                        // also reach into another locked row in the same column.
                                        chooseNewIteration = true;
                                        AddExpansionToParkTileCount();
                                    }
                                    break;
                                }
                            }

                            // Only the last row is left to try, since no earlier key was greater
                            // than the entity's y.
                            if (index3 == parkExpansionCountY)
                            {
                                KeyValuePair<int, ParkExpansion> parkExpansionPair = list.ElementAt(parkExpansionCountY - 1);
                                int parkExpansionYPosition = parkExpansionPair.Key;
                                int parkExpansionFarYPosition = parkExpansionYPosition + parkExpansionSizeX;

                                if ((entityPosition.y >= parkExpansionYPosition && entityPosition.y < parkExpansionFarYPosition) ||
                                    (entityFarPosition.y >= parkExpansionYPosition && entityFarPosition.y < parkExpansionFarYPosition))
                                {
                                    ParkExpansion   parkExpansion = parkExpansionPair.Value;

                                    parkExpansion.SetParkExpansionUnlocked();
                                    notOwnedParkExpansions[parkExpansionIndexX].Remove(parkExpansionPair.Key);
                                    fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID - 1]);

                                    ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                    unlockSomething = true;
                                    chooseNewIteration = true;
                                    AddExpansionToParkTileCount();
                                }
                            }
                        }
                        else if (parkExpansionCountY == 1)
                        {
                            // With a single row left, the same either-corner test decides whether
                            // that row is unlocked.
                            KeyValuePair<int, ParkExpansion> parkExpansionPair = list.ElementAt(0);
                            int parkExpansionYPosition = parkExpansionPair.Key;
                            int parkExpansionFarYPosition = parkExpansionYPosition + parkExpansionSizeX;

                            if ((entityPosition.y >= parkExpansionYPosition && entityPosition.y < parkExpansionFarYPosition) ||
                                    (entityFarPosition.y >= parkExpansionYPosition && entityFarPosition.y < parkExpansionFarYPosition))
                            {
                                ParkExpansion parkExpansion = parkExpansionPair.Value;

                                parkExpansion.SetParkExpansionUnlocked();
                                notOwnedParkExpansions[parkExpansionIndexX].Remove(parkExpansionPair.Key);
                                fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID - 1]);

                                ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                unlockSomething = true;
                                chooseNewIteration = true;
                                AddExpansionToParkTileCount();
                            }
                        }
                    }
                }
            }

            // Locking and markers apply only in the player's own park; when visiting, the
            // remaining entries are dropped untouched.
            if (SystemManager.IsVisitingFriendPark() == false)
            {
                // Lock ramaining park expansions
                int expansionCount = notOwnedParkExpansions.Count;
                // Markers are added only while at least one column key remains, even if its inner
                // list is empty, and then for every non-null expansion.
                if (expansionCount > 0)
                {
                    ParkExpansion parkExpansion;

                    for (int index1 = 0; index1 < expansionCount; ++index1)
                    {
                        SortedList<int, ParkExpansion> parkExpansionList = notOwnedParkExpansions.ElementAt(index1).Value;
                        int count = parkExpansionList.Count;
                        for (int index2 = 0; index2 < count; ++index2)
                        {
                            parkExpansion = parkExpansionList.ElementAt(index2).Value;
                            parkExpansion.SetParkExpansionWorldBlocksLocked();
                        }
                    }

                    for (int index = 0; index < parkExpansions.Length; index++)
                    {
                        if (parkExpansions[index] != null)
                            ParkExpansionIconMarkerManager.Instance.AddParkExpansionIconMarker(parkExpansions[index]);
                    }
                }

                // Saved at once with ForceSave, not deferred, and only if some expansion was
                // unlocked here.
                if (unlockSomething == true)
                    SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>.CreateSaveDataObject(this).ForceSave();
            }

            // Dropping the lookup makes every later call return right after the parameter check.
            notOwnedParkExpansions = null;
        }
    }

    /// Gameplay
    private void    AddExpansionToParkTileCount()
    {
        // ParkManager.currentPark must be set, because it is used here without a null check.
        ParkManager.currentPark.currentParkTileCount += PARK_EXPANSION_SIZE * PARK_EXPANSION_SIZE;
    }
}
