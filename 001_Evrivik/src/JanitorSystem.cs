/*
 * Tracks garbage on the park's walkable path tiles and turns janitor coverage into spawn rates,
 * despawn rates and a guest hygiene penalty. Initiliaze unlocks the system once the player reaches
 * the highest booth unlock level, creates a visual behaviour object and replays garbage for the
 * time since the last session. After that, the behaviour and other callers drive SpawnGarbage,
 * DespawnGarbage, HandleChangeInPaths and the static trash-cleaned event. All of these keep three
 * shared tile lists up to date: clean tiles, uncovered tiles below maximum garbage, and covered
 * tiles that are still dirty. Game-state events switch the visuals on and off and decide whether
 * SaveWorldData may write the world.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.Player;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Database;

public class JanitorSystem : IEventObserver
{
    // Other classes might access this. Events might not be the best option in here,
    // since some code that needs reference to this event, may execute before this instance was even initialized
    public static event TrashCleanedHandler OnTrashCleaned;
    public delegate void TrashCleanedHandler(UnityEngine.Vector3 trashPosition);

    /// <summary>
    /// Garbage levels run from 0 to this value inclusive, as IsValidGarbageLevel checks; tiles at
    /// this level stop receiving simulated offline garbage.
    /// </summary>
    public static readonly int MAX_GARBAGE_LEVEL = 3;
    public static readonly int DEFAULT_INT_INTIALIZATION_VALUE = -1;
    public static readonly int DEFAULT_INT_HYGIENE_PENALTY_VALUE = 0;

    /// <summary>
    /// Starts at -1 and becomes the highest levelUnlock found in the booth database, so the system
    /// unlocks only when the player reaches every booth's level.
    /// </summary>
    private int janitorBoothCardUnlockLevel;

    private World worldObject;

    private JanitorSystemVisualBehaviour janitorSystemVisualBehaviour;

    /// <summary>
    /// These three lists are created only in the unlocked branch of Initiliaze and set back to null
    /// by Dispose; until then they are null.
    /// </summary>
    private List<WorldBlock> listOfCleanPathTiles;
    private List<WorldBlock> listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage;

    /// <summary>
    /// Holds tiles inside janitor coverage that still carry garbage; DespawnGarbage and the offline
    /// replay pick only from this list.
    /// </summary>
    private List<WorldBlock> listOfPathTilesJanitoredAndDirty;

    private float janitorPercentageVisualCleanliness;
    /// <summary>
    /// Set from the selected janitor modifier entry in UpdateAllJanitorSystemInfos and returned
    /// unchanged by GetHygienePenaltyFromJanitorCoverage.
    /// </summary>
    private float peepHygienePenalty;

    private bool systemInitialized;
    private bool systemEnabled;
    private bool isAllowedToSaveWorld;
    private bool isInParkEditMode;

    /// <summary>
    /// The same array is passed to both Register and Unregister, so the subscriptions stay paired.
    /// </summary>
    private Type[] eventsToListen = { typeof(GameStateEvent), typeof(UIEvent)};

    private readonly string JANITOR_SYSTEM_GAME_OBJECT_NAME = "JanitorSystemVisualBehaviour";

    public JanitorSystem()
    {
        systemInitialized = false;
        systemEnabled = false;

        isAllowedToSaveWorld = false;
        peepHygienePenalty = DEFAULT_INT_HYGIENE_PENALTY_VALUE;

        janitorBoothCardUnlockLevel = DEFAULT_INT_INTIALIZATION_VALUE;
        janitorPercentageVisualCleanliness = DEFAULT_INT_INTIALIZATION_VALUE;

        // The instance method goes onto a static event, so an instance that is never disposed
        // stays subscribed.
        OnTrashCleaned += OnTrashCleanedHandler;
    }

    public static void DispatchTrashCleander(UnityEngine.Vector3 trashPosition)
    {
        // The null check skips the call when no instance has subscribed, since invoking a null
        // delegate would throw.
        if (OnTrashCleaned != null)
        {
            OnTrashCleaned(trashPosition);
        }
    }

    public void OnTrashCleanedHandler(UnityEngine.Vector3 trashPosition)
    {
        if(worldObject != null)
        {
            // The world converts the trash position into a block; positions that match no block,
            // and blocks that are already clean, are ignored.
            WorldBlock worldBlock = worldObject.GetBlockAtPosition(trashPosition);
            if(worldBlock != null && !worldBlock.IsClean())
            {
                // The tile is cleaned completely rather than lowered by one level, then moved from
                // the janitored-dirty list to the clean list before the cleanliness value
                // refreshes and a save is attempted.
                worldBlock.CompletelyCleanUpGarbage();
				this.listOfCleanPathTiles.Add(worldBlock);

				this.listOfPathTilesJanitoredAndDirty.Remove(worldBlock);

                UpdateJanitorPercentageVisualCleanliness();
                SaveWorldData();
            }
        }
    }

    public void Initiliaze()
    {
        // The body runs again only while the system is still locked. Events are registered once.
        if (systemInitialized && janitorSystemVisualBehaviour != null) return;

        // Event registration happens only on the first call; later calls from level-up events
        // repeat the unlock check without registering twice.
        bool registerEvents = !systemInitialized;
        systemInitialized = true;
        worldObject = ParkManager.currentParkManager.GetWorld();

        List<JanitorBoothData> janitorBoothDatabase = CardDatabase.JanitorBoothDatabase;
        if(janitorBoothDatabase != null)
        {
            // Scanning for the maximum, for example entries with levels 3, 5 and 2, leaves the
            // unlock level at 5; later scans can raise it but never lower it.
            for (int i = 0; i < janitorBoothDatabase.Count; i++)
            {
                if (janitorBoothDatabase[i].levelUnlock > janitorBoothCardUnlockLevel)
                {
                    janitorBoothCardUnlockLevel = janitorBoothDatabase[i].levelUnlock;
                }
            }
        }

        if (registerEvents) EventSystem.Register(this, eventsToListen);
        
        if (Account.Instance.PlayerLevel >= janitorBoothCardUnlockLevel && janitorBoothDatabase != null)
        {
            // The lists and visual behaviour are still created while visiting a friend's park, but
            // with systemEnabled false every spawn, despawn, path and update method returns at
            // once.
            systemEnabled = !SystemManager.IsVisitingFriendPark();// Janitorial System is currently disabled when visiting friend parks.
            this.listOfCleanPathTiles = new List<WorldBlock>();
            this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage = new List<WorldBlock>();
            this.listOfPathTilesJanitoredAndDirty = new List<WorldBlock>();
            
            // The behaviour must exist before SpawnInitialGarbage, which reads the spawn and
            // despawn rates from it.
            InitializeJanitorSystemBehaviour();
            SpawnInitialGarbage();
        }
        else
        {
            systemEnabled = false;
        }
    }

    private void InitializeJanitorSystemBehaviour()
    {
        // A new GameObject is created to host the behaviour, and the behaviour is handed this
        // system so it can call back.
        janitorSystemVisualBehaviour = new GameObject(JANITOR_SYSTEM_GAME_OBJECT_NAME).AddComponent<JanitorSystemVisualBehaviour>();
        janitorSystemVisualBehaviour.InjectJanitorSystem(this);
        janitorSystemVisualBehaviour.enabled = true;
    }

    public void Dispose()
    {
        systemEnabled = false;
        worldObject = null;
        this.listOfCleanPathTiles = null;
        this.listOfPathTilesJanitoredAndDirty = null;
        this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage = null;

        EventSystem.Unregister(this, eventsToListen);
        OnTrashCleaned -= OnTrashCleanedHandler;

        if (janitorSystemVisualBehaviour != null)
        {
            janitorSystemVisualBehaviour.enabled = false;
            // Destroying the GameObject also removes the behaviour component attached to it.
            UnityEngine.Object.Destroy(janitorSystemVisualBehaviour.gameObject);
        }
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if(gameEvent is GameStateEvent)
        {
            switch((GameStateEvent)gameEvent)
            {
                case GameStateEvent.NormalGameState:
                case GameStateEvent.QuitParkEditorModeState:
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    // Leaving the park editor clears the flag, so quitting coaster building or
                    // heatmaps while still in the editor keeps the visuals off.
                    if((GameStateEvent)gameEvent == GameStateEvent.QuitParkEditorModeState)
                    {
                        isInParkEditMode = false;
                    }

                    if (janitorSystemVisualBehaviour != null && !isInParkEditMode)
                    {
                        janitorSystemVisualBehaviour.enabled = true;
                    }
                    break;
                case GameStateEvent.ParkEditorModeState:
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                    // Only the park editor sets the flag; the other two states just hide the
                    // visuals until their matching quit event arrives.
                    if ((GameStateEvent)gameEvent == GameStateEvent.ParkEditorModeState)
                    {
                        isInParkEditMode = true;
                    }
                    
                    if (janitorSystemVisualBehaviour != null)
                    {
                        janitorSystemVisualBehaviour.enabled = false;
                    }
                    break;
                case GameStateEvent.ParkEntered:
                    // Saving stays blocked until the park has been entered, and entering saves at
                    // once when the system is running, which also stamps the session time.
                    isAllowedToSaveWorld = true;
                    if(systemInitialized && systemEnabled)
                    {
                        SaveWorldData();
                    }
                    break;
                case GameStateEvent.ParkExited:
                    isAllowedToSaveWorld = false;
                    break;
                default:
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.AddLevelEvent:
                case UIEvent.SetLevelEvent:
                   
                    // Once the visual behaviour exists, Initiliaze returns at its guard, so
                    // repeated level events do no further work.
                    if(Account.Instance.PlayerLevel >= janitorBoothCardUnlockLevel)
                    {
                        Initiliaze();
                    }

                    break;
            }
        }
    }

    public void HandleChangeInPaths(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
    {
        // The input lists are read directly, so both must be non-null when the system is running.
        if (!systemEnabled || !systemInitialized) return;

        for(int i = 0, length = removedPaths.Count; i < length; i++)
        {
            WorldBlock addedWorldBlock = removedPaths[i];
            // Removed paths lose all garbage and are taken out of all three lists, so no list
            // keeps a tile that is no longer a path.
            addedWorldBlock.CompletelyCleanUpGarbage();

            this.listOfCleanPathTiles.Remove(addedWorldBlock);
            this.listOfPathTilesJanitoredAndDirty.Remove(addedWorldBlock);
            this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Remove(addedWorldBlock);
        }
        
        CoverageSystem coverageSystem = CoverageSystem.Instance();
        for (int i = 0, length = addedPaths.Count; i < length; i++)
        {
            WorldBlock addedWorldBlock = addedPaths[i];

            // Non-walkable blocks are skipped, and added tiles inside janitor coverage or already
            // at maximum garbage join no list here.
            if (!addedWorldBlock.IsWalkablePath())
            {
                continue;
            }

            if(!coverageSystem.IsWorldBlockCoveredForType(CoverageSystem.CoverageType.Janitor, addedWorldBlock.index) &&
                addedWorldBlock.GetGarbageLevel() < MAX_GARBAGE_LEVEL)
            {
                this.listOfCleanPathTiles.Add(addedWorldBlock);
                this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Add(addedWorldBlock);
            }
        }
    }

    public void SpawnInitialGarbage()
    {
        // The lists are rebuilt from the world and every tile's garbage visual is refreshed before
        // the offline replay, so the replay samples the current state.
        UpdateAllJanitorSystemInfos(true, true);

        // Check how much time there is from the Last Session played (Main or Scenario Park) until now
        // and use that time to simulate the most realistic time of Garbage Spawning / Despawning
        DateTime? lastSessionPlayedTime = null;
        if (SystemManager.IsPlayingMainPark())
        {
            lastSessionPlayedTime = Account.Instance.LastMainParkSessionPlayed;
        }
        else if (SystemManager.IsPlayingScenario())
        {
            lastSessionPlayedTime = Account.Instance.LastScenarioSessionPlayed;
        }

        // With no recorded session, for example on a first visit, the current time is stored and
        // no offline garbage is replayed.
        if(lastSessionPlayedTime == null)
        {
            // It should be fine to set the value here when the player login at the Database
            Account.Instance.SetLastSessionPlayed();
            return;


        }
        
        // The recorded session time is passed by reference to the time manager, which returns the
        // elapsed real time used by both replay loops.
        float realTimeDeltaSec = (float)TimeManager.Instance.GetDeltaTime(ref lastSessionPlayedTime);
        
        float janitorCoverage = CoverageSystem.Instance().GetCoverageForType(CoverageSystem.CoverageType.Janitor);
        
        if (janitorCoverage <= 1f &&
            this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage != null &&
            this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count > 0)
        {
            // The rate comes from the behaviour, as last set by UpdateAllJanitorSystemInfos from
            // the janitor modifiers.
            float gargabeSpawnRate = janitorSystemVisualBehaviour.GetCurrentGarbageSpawnRate();
           
            if (gargabeSpawnRate > 0)
            {
                // For example, 600 seconds away with a spawn rate of 120 gives floor(600 * 60 /
                // 120) = 300 garbage additions.
                int garbageToSpawn = Mathf.FloorToInt(realTimeDeltaSec * 60 / gargabeSpawnRate);

                int garbageToSpawnTemp = garbageToSpawn;
                int listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbageTemp = this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count;
                // A pick that lands on the park entrance still uses up one of the additions,
                // because continue runs the loop decrement.
                for (; garbageToSpawnTemp > 0; garbageToSpawnTemp--)
                {
                    // Random.Range with integers excludes its upper bound, and the count is
                    // lowered after every removal, so the index always stays inside the shrinking
                    // list.
                    int randomPathIndex = UnityEngine.Random.Range(0, listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbageTemp);
                    WorldBlock worldBlock = this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage[randomPathIndex];
                    
                    if (worldBlock.IsParkEntranceTile())
                    {
                        continue;
                    }

                    worldBlock.AddGarbage();
					this.listOfCleanPathTiles.Remove(worldBlock);

                    // A tile that reaches maximum garbage leaves the candidate list, and the
                    // replay stops early once every candidate is full.
                    if(worldBlock.GetGarbageLevel() >= JanitorSystem.MAX_GARBAGE_LEVEL)
                    {
                        this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Remove(worldBlock);
                        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbageTemp--;

                        if (this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (this.listOfPathTilesJanitoredAndDirty != null && this.listOfPathTilesJanitoredAndDirty.Count > 0)
        {
            float gargabeDespawnRate = janitorSystemVisualBehaviour.GetCurrentGarbageDespawnRate();
            
            if (gargabeDespawnRate > 0)
            {
                // The despawn count follows the same formula, for example 600 seconds at a despawn
                // rate of 200 gives 180 cleaning steps.
                int garbageToDespawn = Mathf.FloorToInt(realTimeDeltaSec * 60 / gargabeDespawnRate);
                int garbageToDespawnTemp = garbageToDespawn;
                int listOfPathTilesJanitoredAndDirtyTemp = this.listOfPathTilesJanitoredAndDirty.Count;
                for (; garbageToDespawnTemp > 0; garbageToDespawnTemp--)
                {
                    int randomPathIndex = UnityEngine.Random.Range(0, listOfPathTilesJanitoredAndDirtyTemp);
                    WorldBlock path = this.listOfPathTilesJanitoredAndDirty[randomPathIndex];
                    // Each step lowers garbage by one level; a tile moves to the clean list only
                    // when it reaches clean, and the loop ends once no janitored dirty tiles
                    // remain.
                    path.CleanUpGarbage();
                    if (path.IsClean())
                    {
                        this.listOfCleanPathTiles.Add(path);

                        this.listOfPathTilesJanitoredAndDirty.Remove(path);
                        listOfPathTilesJanitoredAndDirtyTemp--;
                        if (this.listOfPathTilesJanitoredAndDirty.Count <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        // After the replay the lists are not rebuilt; only the cleanliness value, spawn and
        // despawn rates and hygiene penalty are recalculated.
        UpdateAllJanitorSystemInfos(false, false);
    }

    public void SpawnGarbage()
    {
        if (!systemEnabled || !systemInitialized) return;

        List<WorldBlock> pathFindingBlocksAsList = ParkManager.currentParkManager.GetWorld().GetPathFindingBlocksAsList();
        if (pathFindingBlocksAsList == null || pathFindingBlocksAsList.Count <= 0) return;
        
        WorldBlock pathToSelect = null;
        int timesOfGarbageCleaning = 0;
        do
        {
            // A random path tile is drawn up to five times to avoid the park entrance; if all five
            // draws hit it, no garbage is added.
            pathToSelect = pathFindingBlocksAsList[UnityEngine.Random.Range(0, pathFindingBlocksAsList.Count)];
            timesOfGarbageCleaning++;
        } while (pathToSelect.IsParkEntranceTile() && timesOfGarbageCleaning < 5);
        
        if (pathToSelect.IsParkEntranceTile()) return;

        pathToSelect.AddGarbage();
		this.listOfCleanPathTiles.Remove(pathToSelect);

        // Only tiles inside janitor coverage become despawn candidates, and the Contains check
        // keeps a tile from being listed twice.
        if (CoverageSystem.Instance().IsWorldBlockCoveredForType(CoverageSystem.CoverageType.Janitor, pathToSelect.index)
            && !pathToSelect.IsClean() && !this.listOfPathTilesJanitoredAndDirty.Contains(pathToSelect))
        {
            this.listOfPathTilesJanitoredAndDirty.Add(pathToSelect);
        }

        UpdateJanitorPercentageVisualCleanliness();
        SaveWorldData();
    }

    public void DespawnGarbage()
    {
        if (!systemEnabled || !systemInitialized) return;

        if (this.listOfPathTilesJanitoredAndDirty == null || this.listOfPathTilesJanitoredAndDirty.Count <= 0) return;

        // Only one tile is picked per call, and it is lowered by one garbage level.
        WorldBlock pathToSelect = this.listOfPathTilesJanitoredAndDirty[UnityEngine.Random.Range(0, this.listOfPathTilesJanitoredAndDirty.Count)];
        pathToSelect.CleanUpGarbage();

        // Only a tile that becomes fully clean changes lists and refreshes the cleanliness value;
        // this method attempts no save.
        if (pathToSelect.IsClean())
        {
			this.listOfCleanPathTiles.Add(pathToSelect);

			this.listOfPathTilesJanitoredAndDirty.Remove(pathToSelect);

			UpdateJanitorPercentageVisualCleanliness();
		}
    }

    public float GetHygienePenaltyFromJanitorCoverage()
    {
        return peepHygienePenalty;
    }

    public float GetJanitorPercentageVisualCleanliness()
    {
        return janitorPercentageVisualCleanliness;
    }

    public static bool IsValidGarbageLevel(int garbageLevel)
    {
        return garbageLevel >= 0 && garbageLevel <= JanitorSystem.MAX_GARBAGE_LEVEL;
    }

    // Initialize the four properties listed as members of the Janitor System
    // Janitor On Park State
    // Janitor Percentage Score
    // Janitor Modifiers
    // Toilet Hygiene Penalty
    public void UpdateAllJanitorSystemInfos(bool rebuildListsOfPathTiles = true, bool forceUpdateGarbageVisualsOfAllPathTiles = false)
    {
        if (!systemEnabled || !systemInitialized) return;

        float janitorCoveragePercentage = CoverageSystem.Instance().GetCoverageForType(CoverageSystem.CoverageType.Janitor);

        List<WorldBlock> pathFindingBlocksAsList = worldObject.GetPathFindingBlocksAsList();
        if (rebuildListsOfPathTiles)
        {
            // Only the janitored-dirty list is cleared here; the other two lists are appended to
            // as each path tile is classified.
            this.listOfPathTilesJanitoredAndDirty.Clear();
            for (int i = 0, length = pathFindingBlocksAsList.Count; i < length; i++)
            {
                WorldBlock worldBlock = pathFindingBlocksAsList[i];

                // Covered tiles count only if dirty, uncovered tiles count only if below maximum
                // garbage, and any clean tile also goes on the clean list whether or not it is
                // covered.
                if (CoverageSystem.Instance().IsWorldBlockCoveredForType(CoverageSystem.CoverageType.Janitor, worldBlock.index))
                {
                    if (!worldBlock.IsClean())
                    {
                        this.listOfPathTilesJanitoredAndDirty.Add(worldBlock);
                    }
                }
                else if(worldBlock.GetGarbageLevel() < JanitorSystem.MAX_GARBAGE_LEVEL)
                {
                    this.listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Add(worldBlock);
                }

                if (worldBlock.IsClean())
                {
					this.listOfCleanPathTiles.Add(worldBlock);
				}

                if (forceUpdateGarbageVisualsOfAllPathTiles)
                {
                    worldBlock.ForceUpdateGarbageVisual();
                }
            }
        }

        // The cleanliness value is refreshed even when the lists are not rebuilt.
        UpdateJanitorPercentageVisualCleanliness();

        List<JanitorModifierData> janitorModifierDatas = SimulationParameters.GetJanitorModifierDatas();
        int janitorModifierData = 0;
        // The last entry whose coverageFactor is at least the coverage wins. For example, with
        // factors 1.0, 0.5 and 0.2 and a coverage of 0.3, entries 0 and 1 match, so entry 1 is
        // used; if none match, entry 0 is used.
        for (int i = 0, length = janitorModifierDatas.Count; i < length; i++)
        {
            if (janitorCoveragePercentage <= janitorModifierDatas[i].coverageFactor)
            {
                janitorModifierData = i;
            }
        }
        
        // Indexing the selected entry needs the modifier list to hold at least one entry.
        janitorSystemVisualBehaviour.UpdateJanitorModifiers(janitorModifierDatas[janitorModifierData].spawnRate, janitorModifierDatas[janitorModifierData].despawnRate);
        // The selected entry sets the hygiene penalty at the same time as the spawn and despawn
        // rates, so all three follow the same coverage band.
        peepHygienePenalty = janitorModifierDatas[janitorModifierData].janitorHygieneValue;
    }

    private void UpdateJanitorPercentageVisualCleanliness()
    {
        // The stored value is the janitor coverage itself, not a count of clean tiles.
        janitorPercentageVisualCleanliness = CoverageSystem.Instance().GetCoverageForType(CoverageSystem.CoverageType.Janitor);
    }

    public void SaveWorldData()
    {
        // The flag is true only between ParkEntered and ParkExited, so trash cleaned or spawned
        // outside a park session changes tiles without saving.
        if (isAllowedToSaveWorld)
        {
            Debug.Log("JanitorSystem: SAVING");
            ParkManager.currentParkManager.GetWorld().SaveWorld();

            // The code line bellow is here, instead of the DataBaseSaveManager, because I'm afraid
            // that if I don't try/catch, I may end up with a LOT of workarounds for the rest of the code
            // (like for the QuestSystem for exemple) that used this value
            Account.Instance.SetLastSessionPlayed();
        }
        else
        {
            Debug.Log("JanitorSystem: Not allowed to save.");
        }
    }
}
