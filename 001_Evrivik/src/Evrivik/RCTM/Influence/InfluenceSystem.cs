/*
 * Coordinates how park entities that affect others (props and service booths) preview, apply and
 * withdraw their bonuses and their path coverage. A lazily created singleton holds the world grid,
 * the lists of tinted rides and previewed tiles, a janitor subsystem and two busy flags. Starting
 * an edit tints the affected rides and spawns tile markers, and waits in a coroutine if another
 * update is still running. Stopping an edit removes those visuals and then, in a coroutine
 * serialized by isInfluenceUpdating, refreshes bonus lists and coverage. Connection-change events,
 * card upgrades and deletions drive the same brick and CoverageSystem calls, and most of these
 * paths end by marking coverage dirty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Coverage;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Achievements;

namespace Evrivik.RCTM.Influence
{
    /// <summary>
    /// Manages the logic required for all types (rides, props and stands) of applying influences on other
    /// ride entities (like applying decorations, mechanical enhancement, etc.) by all types of park entities that
    /// influence others (all type of props, maintenance area status, etc.)  and removing the same influences when
    /// relevant.
    /// Stores a reference to the current park's world in order to use its methods to get the grid's blocks before
    /// or when need for influence updates.
    /// </summary>
    public class InfluenceSystem : IEventObserver
    {
        /// <summary>
        /// Backing field for Instance. Dispose sets it back to null, so the next access builds a
        /// new object bound to whatever park manager is current then.
        /// </summary>
        static InfluenceSystem instance;

        /// <summary>
        /// Resources path of the marker prefab that ShowAreasOfInfluence instantiates once for each
        /// covered path tile.
        /// </summary>
        protected static readonly string
            PARK_ENTITY_INFLUENCE_TYPE_TILE_NAME = "Environment/ParkEntity_Editing/ParkEntity_LowOpacTile";
        /// <summary>
        /// Name of the single GameObject that parents every tile marker, so one Destroy call in
        /// HideAreasOfInfluence removes them all.
        /// </summary>
        static readonly string INFLUENCED_TILES_PARENT_NAME = "InfluencedTiles";

        /// <summary>
        /// Tint for rides that the edited entity itself influences. It is always applied with level
        /// 0, unlike the white tint below.
        /// </summary>
        readonly Color INFLUENCED_RIDE_TINT_COLOR = new Color(0f, 0.73f, 0.75f);
        /// <summary>
        /// White at level INFLUENCED_TYPE_RIDE_LEVEL marks rides already covered by other entities
        /// of the same coverage type. It is applied only to rides that do not also carry the cyan
        /// tint.
        /// </summary>
        readonly Color INFLUENCED_TYPE_RIDE_TINT_COLOR = Color.white;
        readonly float INFLUENCED_TYPE_RIDE_LEVEL = 0.6f;

        /// <summary>
        /// Grid queried for the blocks around a position, sizing and range. It is taken from the
        /// current park manager when the object is constructed, so the instance stays tied to that
        /// park's world until Dispose.
        /// </summary>
        World worldObject;
        /// <summary>
        /// Rides currently tinted with INFLUENCED_RIDE_TINT_COLOR during an edit. IsInfluencer
        /// reports whether this list is non-empty.
        /// </summary>
        List<ParkEntity> highlightedRides;
        /// <summary>
        /// Rides influenced by other entities of the edited entity's coverage type.
        /// InitializeHighlightedRides fills it without duplicates, and StopAndClearHighlightedRides
        /// empties it.
        /// </summary>
        List<ParkEntity> ridesCoveredByInfluenceType;
        /// <summary>
        /// Blocks in range of a path-influencing entity, captured when editing starts. When editing
        /// stops they are passed to RemoveCoverageForType, which drops the coverage computed from
        /// that earlier position.
        /// </summary>
        List<WorldBlock> influencedTiles;
        /// <summary>
        /// Owned janitor helper. It is created in the constructor, started by
        /// InitializeInfluenceSubsystems and disposed by Dispose.
        /// </summary>
        JanitorSystem janitorSystem;
        /// <summary>
        /// Pending deferred start coroutine. It is kept so that a later start or a stop can halt it
        /// before it shows a stale preview.
        /// </summary>
        IEnumerator startEditingParkEntityCoroutine;

        /// <summary>
        /// Busy flag for the influence coroutines. Each one waits frame by frame while it is true,
        /// then sets it and clears it on every exit, so at most one of them does its work at a
        /// time. A deferred edit start also waits on it.
        /// </summary>
        public bool isInfluenceUpdating;
        /// <summary>
        /// True from the moment an upgrade refresh is scheduled, including its one-frame delay,
        /// until UpdateWithUpgradedCardCoroutine reaches its end.
        /// </summary>
        public bool isUpdatingAfterUpgrade;

        /// <summary>
        /// Parent of the tile markers. Non-null means a tile preview is on screen;
        /// ShowAreasOfInfluence does nothing while it is set, and HideAreasOfInfluence destroys and
        /// nulls it.
        /// </summary>
        GameObject influenceTilesParent;

        /// <summary>
        /// Reads the world from ParkManager.currentParkManager, so the first Instance access must
        /// happen after a park manager exists.
        /// </summary>
        private InfluenceSystem()
        {
            isInfluenceUpdating = false;
            worldObject = ParkManager.currentParkManager.GetWorld();

            highlightedRides = new List<ParkEntity>();
            ridesCoveredByInfluenceType = new List<ParkEntity>();
            influencedTiles = new List<WorldBlock>();

            janitorSystem = new JanitorSystem();
            // Subscribes this instance to InfluenceSystemEvent so that HandleEvent receives
            // connection changes. Dispose undoes this.
            EventSystem.Register(this, typeof(InfluenceSystemEvent));
        }

        /// <summary>
        /// Returns a properly initialized Influence System that allows access to all its functionalities as done
        /// in the current run.
        /// </summary>
        public static InfluenceSystem Instance
        {
            get
            {
                // Created on first access and recreated after Dispose, which makes the getter the
                // only route to a live object.
                if (instance == null)
                {
                    instance = new InfluenceSystem();
                }
                return instance;
            }
        }

        /// <summary>
        /// Starts subsystems, like the janitor.
        /// </summary>
        public void InitializeInfluenceSubsystems()
        {
            // Janitor setup is not done in the constructor, so callers must invoke this once after
            // obtaining the instance and before janitor data is queried.
            janitorSystem.Initiliaze();
        }

        /// <summary>
        /// Unregisters from events, drops every list and the world, disposes the janitor and clears
        /// the singleton. Further calls on this same object would meet null lists, so callers must
        /// go back through Instance for a fresh one.
        /// </summary>
        public void Dispose()
        {
            EventSystem.Unregister(this, typeof(InfluenceSystemEvent));

            worldObject = null;
            highlightedRides = null;
            ridesCoveredByInfluenceType = null;
            influencedTiles = null;
            // The janitor is always set by the constructor, so this guard only matters when
            // Dispose runs a second time; the disposal step is then skipped.
            if (janitorSystem != null)
            {
                janitorSystem.Dispose();
                janitorSystem = null;
            }

            // Clearing the static field makes the next Instance access build a new object that
            // reads the current park's world.
            instance = null;
        }

        #region Start Editing Park Entity Logic

        /// <summary>
        /// Begins the edit-time preview and returns whether one was started. When an influence or
        /// coverage update is in progress, the preview is deferred to a coroutine; otherwise it is
        /// built immediately.
        /// </summary>
        public bool StartedEditingParkEntity(ParkEntity parkEntity, Point gridPosition)
        {
            // A tile preview already on screen for an entity connected to the entrance means
            // nothing new is started.
            if (influenceTilesParent != null && parkEntity.ConnectedToEntrance)
            {
                return false;
            }

            var influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            var restoBrick = parkEntity.construction.GetBrick<RestoBrick>();
            // Only entities with an InfluenceBrick, or food courts, get a preview. A food court
            // may lack the brick, in which case influenceBrick stays null and the RestoBrick area
            // is shown instead.
            if (influenceBrick == null && !ParkEntityIdentityHelper.IsParkEntityFoodCourt(parkEntity))
            {
                return false;
            }
            // Tints and tiles from any previous edit are dropped first, so the new preview starts
            // from empty lists.
            StopAndClearHighlightedRides();
            influencedTiles.Clear();
            // While another update is running, the block and ride data may be mid-change. Any
            // earlier deferred start is halted so only the latest request shows its preview.
            if (isInfluenceUpdating || CoverageSystem.Instance().isCoverageUpdating)
            {
                if (startEditingParkEntityCoroutine != null)
                {
                    CoroutineRunner.StopCoroutine(startEditingParkEntityCoroutine);
                }
                startEditingParkEntityCoroutine = AsyncStartedEditingParkEntity(parkEntity, influenceBrick, gridPosition);
                CoroutineRunner.RunCoroutine(startEditingParkEntityCoroutine);
            }
            else
            {
                // Nothing is busy, so the preview is built in this same call.
                DoStartEditingParkEntity(parkEntity, influenceBrick, gridPosition);
            }

            return true;
        }

        /// <summary>
        /// Builds the preview. The coverageType that ShowAreasOfInfluence reports decides, in
        /// InitializeHighlightedRides, which other entities' rides get the white tint.
        /// </summary>
        void DoStartEditingParkEntity(ParkEntity parkEntity, InfluenceBrick influenceBrick, Point gridPosition)
        {
            ShowAreasOfInfluence(parkEntity, influenceBrick, out var coverageType);
            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(parkEntity))
            {
                // Connected entities and props tint the rides already stored on their brick. A
                // disconnected non-prop instead computes its influenced rides live from
                // gridPosition, which may be a dragged position rather than the stored one.
                if (parkEntity.ConnectedToEntrance || parkEntity.parkEntityData is PropData)
                {
                    InitializeHighlightedRides(parkEntity, influenceBrick, coverageType);
                }
                else
                {
                    UpdateHighlightedRides(parkEntity, gridPosition);
                }
            }
            else if (ParkEntityIdentityHelper.InfluencesPathTiles(parkEntity))
            {
                // The range stays 0 when the data is neither influenceable nor a food court's
                // RestoData.
                int range = 0;
                if (parkEntity.parkEntityData is InfluenceablePEData)
                {
                    ((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out range);
                }
                else if (ParkEntityIdentityHelper.IsParkEntityFoodCourt(parkEntity))
                {
                    ((RestoData)parkEntity.parkEntityData).Range(parkEntity.Level, out range);
                }
                // Kept so that StoppedEditingParkEntityCoroutine can remove the coverage this
                // entity gave from its starting position.
                influencedTiles = worldObject.GetWorldBlocks(parkEntity.PositionInGrid,
                    parkEntity.GetCurrentSizing(), range);
            }
        }

        /// <summary>
        /// Deferred start. It shows the brick's own area at once for immediate feedback, waits each
        /// frame until both the influence and coverage flags clear, and then builds the full
        /// preview.
        /// </summary>
        IEnumerator AsyncStartedEditingParkEntity(ParkEntity parkEntity, InfluenceBrick influenceBrick,
            Point gridPosition)
        {
            if (influenceBrick != null)
            {
                influenceBrick.ShowAreaOfInfluence();
            }
            else if (parkEntity.construction.GetBrick<RestoBrick>() != null)
            {
                parkEntity.construction.GetBrick<RestoBrick>().ShowAreaOfInfluence();
            }
            CoverageSystem coverageSystem = CoverageSystem.Instance();
            // Polls once per frame. If neither flag ever clears, the coroutine keeps waiting until
            // StoppedEditingParkEntity or a later start halts it.
            while (isInfluenceUpdating || coverageSystem.isCoverageUpdating)
            {
                yield return null;
            }
            DoStartEditingParkEntity(parkEntity, influenceBrick, gridPosition);

            // Clearing the handle means a later start or stop has no finished coroutine to halt.
            startEditingParkEntityCoroutine = null;
        }

        #endregion

        #region Stop Visualizing Park Entity Logic

        /// <summary>
        /// Used only when visualizing a park entity without editing it (just viewing) or when done editing its position.
        /// Stops showing its influence to ensure the right ui fidelity.
        /// </summary>
        /// <param name="parkEntity">Park entity being viewed or edited.</param>
        /// <returns>Whether a park entity was given.</returns>
        public bool StoppedVisualizingParkEntity(ParkEntity parkEntity)
        {
            // Null returns false without touching any state, so callers can use the result to tell
            // whether anything was hidden.
            if (parkEntity == null)
            {
                return false;
            }

            var influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            var restoBrick = parkEntity.construction.GetBrick<RestoBrick>();
            // The RestoBrick is passed too, so food courts without an InfluenceBrick also hide
            // their area.
            HideAreasOfInfluence(influenceBrick, restoBrick);
            // Only entities that influence others can have tinted rides to clear.
            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(parkEntity))
            {
                StopAndClearHighlightedRides();
            }
            return true;
        }

        #endregion

        #region Stop Editing Park Entity Park

        /// <summary>
        /// Halts a pending deferred start so it cannot show a preview after editing ended, hides
        /// the current preview, and then schedules the refresh. The refresh itself waits for its
        /// turn on isInfluenceUpdating.
        /// </summary>
        public void StoppedEditingParkEntity(ParkEntity parkEntity, bool cancelPlacement = false)
        {
            if (startEditingParkEntityCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(startEditingParkEntityCoroutine);
            }
            StoppedVisualizingParkEntity(parkEntity);

            CoroutineRunner.RunCoroutine(StoppedEditingParkEntityCoroutine(parkEntity, cancelPlacement));
        }

        /// <summary>
        /// Refreshes data after an edit. The entity is updated first as a receiver of bonuses, then
        /// as a giver of influence, and then its coverage. With cancelPlacement true, the list
        /// updates are skipped but coverage is still removed and re-added.
        /// </summary>
        public IEnumerator StoppedEditingParkEntityCoroutine(ParkEntity parkEntity, bool cancelPlacement)
        {
            if (parkEntity == null)
            {
                yield break;
            }

            // Waits for any other influence coroutine. The check and the set below have no yield
            // between them.
            while (isInfluenceUpdating)
            {
                yield return null;
            }
            isInfluenceUpdating = true;

            // As a receiver, the entity re-evaluates which decorations, gift trees, maintenance
            // booths and info or collector booths now give it bonuses.
            var decoratedBrick = parkEntity.construction.GetBrick<DecoratedBrick>();
            if (decoratedBrick != null && !cancelPlacement)
            {
                decoratedBrick.UpdateListOfDecorationBonusSources();
                decoratedBrick.UpdateListOfGiftTreeDecorationsBonusSources();
            }

            var breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
            if (breakableBrick != null && !cancelPlacement)
            {
                breakableBrick.UpdateListOfDurabilityBonusSources();
            }

            var collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null && !cancelPlacement)
            {
                collectableBrick.UpdateListOfInfoBoothBonusSources();
                collectableBrick.UpdateListOfCollectorBoothBonusSources();
            }

            var influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
            // Without an InfluenceBrick there is nothing to give. The flag must be released before
            // exiting, or every later influence coroutine would wait forever.
            if (influenceBrick == null)
            {
                isInfluenceUpdating = false;
                yield break;
            }

            // Splits the receiver updates and the giver updates over two frames.
            yield return null;

            //logic to update the influence of its influencable list:
            List<ParkEntity> influencedRides = GetListOfInfluencedEntitiesInRange(parkEntity, parkEntity.PositionInGrid);
            // The influence lists are computed from the stored PositionInGrid, the entity's final
            // place, not from the drag position.
            if (ParkEntityIdentityHelper.InfluencesPathTiles(parkEntity) || ParkEntityIdentityHelper.InfluencesOtherParkEntities(parkEntity))
            {
                // Stays None for plain props and any unmatched type, which skips the coverage and
                // achievement steps below.
                CoverageSystem.CoverageType coverageType = CoverageSystem.CoverageType.None;
                if (ParkEntityIdentityHelper.IsParkEntityProp(parkEntity))
                {
                    if (!cancelPlacement)
                    {
                        influenceBrick.UpdateListOfDecoratedEntities(influencedRides);
                    }
                    // A gift tree is a prop that also provides coverage, so it takes the
                    // decoration update above and gets a coverage type.
                    if (ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(parkEntity))
                    {
                        coverageType = CoverageSystem.CoverageType.GiftTreeProp;
                    }
                }
                else if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(parkEntity))
                {
                    coverageType = CoverageSystem.CoverageType.Infobooth;
                    if (!cancelPlacement)
                    {
                        influenceBrick.UpdateListOfInfoBoothInfluencedEntities(influencedRides);
                    }
                }
                else if (ParkEntityIdentityHelper.IsParkEntityCollectorBooth(parkEntity))
                {
                    coverageType = CoverageSystem.CoverageType.Collector;
                    if (!cancelPlacement)
                    {
                        influenceBrick.UpdateListOfCollectorBoothInfluencedEntities(influencedRides);
                    }
                }
                else if (ParkEntityIdentityHelper.IsParkEntityJanitorBooth(parkEntity))
                {
                    // Janitor and security booths only provide path coverage; they have no list of
                    // influenced rides to update.
                    coverageType = CoverageSystem.CoverageType.Janitor;
                }
                else if (ParkEntityIdentityHelper.IsParkEntitySecurityGuardBooth(parkEntity))
                {
                    coverageType = CoverageSystem.CoverageType.SecurityGuard;
                }
                else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(parkEntity))
                {
                    coverageType = CoverageSystem.CoverageType.Maintenance;
                    if (!cancelPlacement)
                    {
                        influenceBrick.UpdateListOfMechanicallyEnhancedEntities(influencedRides);
                    }
                }
                if (coverageType != CoverageSystem.CoverageType.None)
                {
                    CoverageSystem coverageSystem = CoverageSystem.Instance();
                    // Removes coverage recorded on influencedTiles from the editing start before
                    // any re-add. For a moved entity this clears its old spot.
                    coverageSystem.RemoveCoverageForType(coverageType, influencedTiles, parkEntity);
                    // Coverage is re-added only for entities connected to the entrance, except
                    // gift trees, which always get it back.
                    if (parkEntity.ConnectedToEntrance || coverageType == CoverageSystem.CoverageType.GiftTreeProp)
                    {
                        ((InfluenceablePEData)parkEntity.parkEntityData).Range(parkEntity.Level, out int range);
                        // The cast assumes this data is InfluenceablePEData; data of another class
                        // would throw InvalidCastException here.
                        List<WorldBlock> coveredBlocks = worldObject.GetWorldBlocks(parkEntity.PositionInGrid,
                            parkEntity.GetCurrentSizing(), range);
                        coverageSystem.AddCoverageForType(coverageType, coveredBlocks, parkEntity);
                    }
                    if (coverageType == CoverageSystem.CoverageType.Janitor)
                    {
                        // Janitor-derived values depend on the coverage just changed, so they are
                        // recomputed after it.
                        janitorSystem.UpdateAllJanitorSystemInfos(true, false);
                    }
                    AchievementManager.Instance.DispatchCoverageAchievement(coverageType);
                }
            }
            // Coverage is marked dirty even when no coverage type matched, so its consumers
            // recompute after every edit.
            CoverageSystem.Instance().SetCoverageDirty();

            // Released on the normal exit as well, letting the next waiting coroutine proceed.
            isInfluenceUpdating = false;
        }

        #endregion

        #region Handle Highlighted Rides Logic

        /// <summary>
        /// Sets the tint color of the specified rides (influenced entities by the park entity) and store them for
        /// cleanup when done editing.
        /// </summary>
        /// <param name="influenceBrick">Parkentity brick with the influence rides.</param>
        public void InitializeHighlightedRides(ParkEntity parkEntity, InfluenceBrick influenceBrick,
            CoverageSystem.CoverageType coverageType)
        {
            // Tints the rides stored on the brick and records them in highlightedRides. That list
            // was cleared by StartedEditingParkEntity just before, so no duplicates build up.
            if (influenceBrick != null)
            {
                List<ParkEntity> influencedEntities = influenceBrick.GetListOfInfluencedEntities();
                for (int i = influencedEntities.Count-1; i >= 0; i--)
                {
                    influencedEntities[i].construction.GetBrick<BasicBrick>().Tint(INFLUENCED_RIDE_TINT_COLOR, 0f);
                    highlightedRides.Add(influencedEntities[i]);
                }
            }

            //if influence system is prop then grab ride entities covered by influence type if any found:
            List<ParkEntity> coveringPropsOfSameCoverageType = null;
            // Only these four types collect the other entities of the same kind. Janitor,
            // security, entertainer and None leave the list null, so no white tint is applied.
            switch (coverageType)
            {
                case CoverageSystem.CoverageType.Infobooth:
                   coveringPropsOfSameCoverageType = ParkManager.currentPark.GetAllInfoBooths();
                    break;
                case CoverageSystem.CoverageType.Maintenance:
                    coveringPropsOfSameCoverageType = ParkManager.currentPark.GetAllMechanicalBooths();
                    break;
                case CoverageSystem.CoverageType.Collector:
                    coveringPropsOfSameCoverageType = ParkManager.currentPark.GetAllCollectorBooths();
                    break;
                case CoverageSystem.CoverageType.GiftTreeProp:
                    coveringPropsOfSameCoverageType = ParkManager.currentPark.GetAllGiftTreeDecorations();
                    break;
            }

            if (coveringPropsOfSameCoverageType != null && coveringPropsOfSameCoverageType.Count > 0)
            {
                for (int i = coveringPropsOfSameCoverageType.Count - 1; i >= 0; i--)
                {
                    // The edited entity is skipped; its own rides already got the cyan tint above.
                    if (parkEntity != coveringPropsOfSameCoverageType[i])
                    {
                        InfluenceBrick brick = coveringPropsOfSameCoverageType[i].construction.GetBrick<InfluenceBrick>();
                        if (brick != null)
                        {
                            List<ParkEntity> influencedEntities = brick.GetListOfInfluencedEntities();
                            for (int j = influencedEntities.Count - 1; j >= 0; j--)
                            {
                                // A ride covered by several other entities of the type is stored
                                // once.
                                if (!ridesCoveredByInfluenceType.Contains(influencedEntities[j]))
                                {
                                    ridesCoveredByInfluenceType.Add(influencedEntities[j]);
                                }
                            }
                        }
                    }
                }
                if (ridesCoveredByInfluenceType.Count > 0)
                {
                    for (int i = ridesCoveredByInfluenceType.Count - 1; i >= 0; i--)
                    {
                        // A ride in both sets keeps cyan. For example, ride A in range of the
                        // edited booth and of another booth stays cyan, while ride B covered only
                        // by the other booth turns white at level 0.6.
                        if (!highlightedRides.Contains(ridesCoveredByInfluenceType[i]))
                        {
                            ridesCoveredByInfluenceType[i].construction.GetBrick<BasicBrick>().Tint(
                                INFLUENCED_TYPE_RIDE_TINT_COLOR, INFLUENCED_TYPE_RIDE_LEVEL);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When moving (or dragging) a park entity that influences others, updated the share of highlighted rides:
        /// clears the ones that are not anymore being influenced and stores in the highlight the new ones being
        /// influenced.
        /// </summary>
        /// <param name="parkEntityBeingEdited">Park entity being edited</param>
        /// <param name="gridPosition">Grid position to evaluate the influence range from.</param>
        public void UpdateHighlightedRides(ParkEntity parkEntityBeingEdited, Point gridPosition)
        {
            // Diffs the stored cyan set against the rides in range at gridPosition. For example,
            // with {A,B} highlighted and {B,C} in range, A loses its tint and is removed, C is
            // tinted and added, and B is untouched.
            List<ParkEntity> influencedRides = GetListOfInfluencedEntitiesInRange(parkEntityBeingEdited, gridPosition);
            // Iterating from the end keeps the indices still to visit valid after Remove shortens
            // the list.
            for (int i = highlightedRides.Count - 1; i >= 0; i--)
            {
                if (!influencedRides.Contains(highlightedRides[i]))
                {
                    highlightedRides[i].construction.GetBrick<BasicBrick>().RemoveTint();
                    highlightedRides.Remove(highlightedRides[i]);
                }
            }
            for (int i = influencedRides.Count - 1; i >= 0; i--)
            {
                if (!highlightedRides.Contains(influencedRides[i]))
                {
                    influencedRides[i].construction.GetBrick<BasicBrick>().Tint(INFLUENCED_RIDE_TINT_COLOR, 0f);
                    highlightedRides.Add(influencedRides[i]);
                }
            }
            // A ride that just lost cyan had RemoveTint called on it, so any that are covered by
            // the same influence type get their white tint back here.
            if (ridesCoveredByInfluenceType.Count > 0)
            {
                for (int i = ridesCoveredByInfluenceType.Count - 1; i >= 0; i--)
                {
                    if (!highlightedRides.Contains(ridesCoveredByInfluenceType[i]))
                    {
                        ridesCoveredByInfluenceType[i].construction.GetBrick<BasicBrick>().Tint(
                            INFLUENCED_TYPE_RIDE_TINT_COLOR, INFLUENCED_TYPE_RIDE_LEVEL);
                    }
                }
            }
        }

        /// <summary>
        /// Whether it has any ride(s) marked as influenced by a park entity during editing it.
        /// </summary>
        public bool IsInfluencer
        {
            get
            {
                // Only the cyan list counts; rides tinted white for other entities do not make the
                // entity an influencer.
                return highlightedRides.Count > 0;
            }
        }

        #endregion

        #region Handle Influence Changes Logic

        /// <summary>
        /// Updates the already influenced entities data (bonus data sets) 
        /// that can be receiving an update from a park entity or several.
        /// If it's a park entity that affects all paths (e.g. proper security) 
        /// then sets coverage dirty at the end of the process.
        /// </summary>
        /// <param name="entity"></param>
        public void UpdateInfluenceAndCoverageData(ParkEntity entity)
        {
            // Schedules the update and returns at once; the work runs over later frames.
            CoroutineRunner.RunCoroutine(UpdateInfluenceAndCoverageDataCoroutine(entity));
        }

        /// <summary>
        /// Waits its turn on the busy flag, then runs two phases split by a frame. The first
        /// refreshes the lists of rides influenced by this entity. The second adds coverage for the
        /// entity's type when it is connected to the entrance and removes it otherwise, with types
        /// not listed here handed to UpdateParkEntityCoverage.
        /// </summary>
        public IEnumerator UpdateInfluenceAndCoverageDataCoroutine(ParkEntity entity)
        {
            while (isInfluenceUpdating)
            {
                yield return null;
            }

            isInfluenceUpdating = true;
            // Influence lists use the stored position, since this runs outside editing.
            if (ParkEntityIdentityHelper.InfluencesOtherParkEntities(entity))
            {
                List<ParkEntity> influencedEntities = GetListOfInfluencedEntitiesInRange(entity, entity.PositionInGrid);
                if (influencedEntities.Count > 0)
                {
                    var influenceBrick = entity.construction.GetBrick<InfluenceBrick>();
                    if (influenceBrick != null)
                    {
                        //pump the logic to update each type of influenced entity depending on the park entity being edited:
                        if (ParkEntityIdentityHelper.IsParkEntityProp(entity))
                        {
                            influenceBrick.UpdateListOfDecoratedEntities(influencedEntities);
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
                        {
                            influenceBrick.UpdateListOfMechanicallyEnhancedEntities(influencedEntities);
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(entity))
                        {
                            influenceBrick.UpdateListOfInfoBoothInfluencedEntities(influencedEntities);
                        }
                        else if (ParkEntityIdentityHelper.IsParkEntityCollectorBooth(entity))
                        {
                            influenceBrick.UpdateListOfCollectorBoothInfluencedEntities(influencedEntities);
                        }
                    }
                }
            }
            // Splits the influence-list work and the coverage work over two frames.
            yield return null;

            //pump the coverage updates, which are affected only by "active" position influences:
            CoverageSystem.CoverageType coverageType = CoverageSystem.CoverageType.None;
            // Each branch below derives the range from the entity's level and collects the blocks
            // around its current position and sizing.
            if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(entity))
            {
                coverageType = CoverageSystem.CoverageType.Infobooth;
                ((InfoBoothData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Infobooth,
                        blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.Infobooth,
                        blocksRelevant, entity);
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityCollectorBooth(entity))
            {
                coverageType = CoverageSystem.CoverageType.Collector;
                ((CollectorBoothData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Collector,
                         blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.Collector,
                         blocksRelevant, entity);
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityJanitorBooth(entity))
            {
                coverageType = CoverageSystem.CoverageType.Janitor;
                ((JanitorBoothData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Janitor,
                        blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.Janitor,
                        blocksRelevant, entity);
                }
                // Janitor values are recomputed whether coverage was added or removed.
                janitorSystem.UpdateAllJanitorSystemInfos(true, false);
            }
            else if (ParkEntityIdentityHelper.IsParkEntitySecurityGuardBooth(entity))
            {
                coverageType = CoverageSystem.CoverageType.SecurityGuard;
                ((SecurityGuardBoothData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.SecurityGuard,
                        blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.SecurityGuard,
                        blocksRelevant, entity);
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityLoveBirdShop(entity))
            {
                // Love bird shops only change a count in CoverageSystem. coverageType stays None,
                // so no achievement is dispatched for them.
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddToLoveBirdShopCount();
                }
                else
                {
                    CoverageSystem.Instance().RemoveFromLoveBirdShopCount();
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
            {
                coverageType = CoverageSystem.CoverageType.Maintenance;
                ((MaintenanceData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Maintenance,
                        blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.Maintenance,
                        blocksRelevant, entity);
                }
            }
            else if (ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(entity))
            {
                coverageType = CoverageSystem.CoverageType.GiftTreeProp;
                ((GiftTreePropData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                // Gift trees add coverage regardless of connection, matching the editing path,
                // which also re-adds it unconditionally.
                CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.GiftTreeProp,
                    blocksRelevant, entity);
            }
            else if (ParkEntityIdentityHelper.IsParkEntityEntertainer(entity))
            {
                coverageType = CoverageSystem.CoverageType.Entertainer;
                ((EntertainerData)entity.parkEntityData).Range(entity.Level, out int range);
                var blocksRelevant = worldObject.GetWorldBlocks(entity.PositionInGrid,
                    entity.GetCurrentSizing(), range);
                if (entity.ConnectedToEntrance)
                {
                    CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Entertainer,
                        blocksRelevant, entity);
                }
                else
                {
                    CoverageSystem.Instance().RemoveCoverageForType(CoverageSystem.CoverageType.Entertainer,
                        blocksRelevant, entity);
                }
            }
            else
            {
                // That call starts a separate coroutine, so its work may finish after this one has
                // released isInfluenceUpdating.
                UpdateParkEntityCoverage(entity);
            }
            if (coverageType != CoverageSystem.CoverageType.None)
            {
                AchievementManager.Instance.DispatchCoverageAchievement(coverageType);
            }
            // Dirty marking happens for every entity type, including the delegated and love bird
            // cases.
            CoverageSystem.Instance().SetCoverageDirty();

            isInfluenceUpdating = false;
        }

        /// <summary>
        /// Starts CoverageSystem's own coroutine, forwarding the pre-edit position and rotation and
        /// the callback unchanged. It does not wait on isInfluenceUpdating.
        /// </summary>
        public void UpdateParkEntityCoverage(ParkEntity parkEntity, 
            Point? beforeEditGridPosition = null, 
            ParkConstants.RotationAngleMultiplier beforeEditRotation = ParkConstants.RotationAngleMultiplier.Rotated_0,
            Action callback = null)
        {
            CoroutineRunner.RunCoroutine(CoverageSystem.Instance().UpdateParkEntityCoverage(parkEntity, beforeEditGridPosition, beforeEditRotation, callback));
        }

        /// <summary>
        /// Grabs the blocks based on the state of the influence giving park entity and returns the list of the unique rides
        /// that are on the blocks of range applicable to the influence type being processed.
        /// </summary>
        public List<ParkEntity> GetListOfInfluencedEntitiesInRange(ParkEntity influentialParkEntity, Point gridPosition)
        {
            // The range is 0 when the data is not InfluenceablePEData or its Range gives 0. In
            // either case an empty list returns without any block lookup.
            int range = 0;
            if (influentialParkEntity.parkEntityData is InfluenceablePEData)
            {
                ((InfluenceablePEData)influentialParkEntity.parkEntityData).Range(influentialParkEntity.Level, out range);
            }
            if (range == 0)
            {
                return new List<ParkEntity>();
            }
            List<ParkEntity> influencedRidesFromBlocks = new List<ParkEntity>();
            // gridPosition may be a drag preview position rather than the entity's stored place.
            List<WorldBlock> blocks = worldObject.GetWorldBlocks(gridPosition, influentialParkEntity.GetCurrentSizing(), range);
            for (int i = 0; i < blocks.Count; i++)
            {
                ParkEntity blockEntity = blocks[i].ParkEntity;
                // A multi-block ride appears on several blocks; the Contains check keeps it once,
                // and the giver itself is excluded.
                if (blockEntity != null && blockEntity != influentialParkEntity && !influencedRidesFromBlocks.Contains(blockEntity))
                {
                    // Each giver type is paired with the receiver check of its brick. Because &&
                    // binds tighter than ||, the last two lines form two separate alternatives:
                    // info booth with info-influenceable rides, and collector booth with
                    // collectable rides.
                    if ((ParkEntityIdentityHelper.IsParkEntityProp(influentialParkEntity) && DecoratedBrick.CanBeAffectedByProps(blockEntity))
                        || (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(influentialParkEntity) && BreakableBrick.CanBeAffectedByMechanicalBooths(blockEntity))
                        || (ParkEntityIdentityHelper.IsParkEntityDataInfoBooth(influentialParkEntity.parkEntityData) && ParkEntityIdentityHelper.IsParkEntityInfluencableByInfoBooth(blockEntity) || 
                        ParkEntityIdentityHelper.IsParkEntityDataCollectorBooth(influentialParkEntity.parkEntityData) && CollectableBrick.CanBeAffectedByCollectorBooths(blockEntity)))
                    {
                            influencedRidesFromBlocks.Add(blockEntity);
                    }
                }
            }
            return influencedRidesFromBlocks;
        }

        /// <summary>
        /// When a card is upgraded, the park entities of that card type need to have their influence updated to ensure
        /// they are being affected by the new park entity data fidelity. If the card is not a type with influence, just return.
        /// </summary>
        public void UpdateWithUpgradedCard(OwnedCard upgradedCard)
        {
            // Cards whose type influences nothing return before the flag is raised, leaving
            // isUpdatingAfterUpgrade unchanged.
            if (!ParkEntityIdentityHelper.DoesCardTypeInfluenceOthers(upgradedCard))
            {
                return;
            }
            isUpdatingAfterUpgrade = true;
            CoroutineRunner.RunCoroutine(UpdateWithUpgradedCardCoroutine(upgradedCard));
        }

        /// <summary>
        /// After one frame, refreshes every placed entity of the upgraded card. The range comes
        /// from the card's level, so it is the same for all of them. This coroutine does not wait
        /// on isInfluenceUpdating.
        /// </summary>
        public IEnumerator UpdateWithUpgradedCardCoroutine(OwnedCard upgradedCard)
        {
            yield return null;

            //pump the update of influence:
            CoverageSystem.CoverageType coverageType = CoverageSystem.CoverageType.None;
            // Entities are matched by the card's identificationName. A null result skips every
            // loop, but the dirty marking at the end still runs.
            List<ParkEntity> allUpgradedEntities = ParkManager.currentPark.GetParkEntitiesById(upgradedCard.entityData.identificationName);
            if (ParkEntityIdentityHelper.IsCardProp(upgradedCard))
            {
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        var influenceBrick = upgradedEntity.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            List<ParkEntity> influencedEntities = GetListOfInfluencedEntitiesInRange(upgradedEntity, upgradedEntity.PositionInGrid);
                            influenceBrick.UpdateListOfDecoratedEntities(influencedEntities);
                        }
                        // Yields at i = 5, 10 and so on, so the first frame handles six props and
                        // each later frame handles five.
                        if (i > 0 && i % 5 == 0)
                        {
                            yield return null;
                        }
                    }
                }
                // Decoration averages are recomputed once, after every prop has been updated.
                AchievementManager.Instance.UpdateAverageDecorationData();
            }
            else if (ParkEntityIdentityHelper.IsCardBathroomBooth(upgradedCard))
            {
                // Bathrooms only provide coverage, so there is no influence list to refresh.
                coverageType = CoverageSystem.CoverageType.Bathroom;
                ((BathroomData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        // Disconnected entities are skipped: their coverage is neither added nor
                        // removed.
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Bathroom,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardMaintenanceBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.Maintenance;
                ((MaintenanceData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        var influenceBrick = upgradedEntity.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            // Indexing allUpgradedEntities[i] yields the same entity as
                            // upgradedEntity.
                            List<ParkEntity> influencedEntities = GetListOfInfluencedEntitiesInRange(allUpgradedEntities[i], allUpgradedEntities[i].PositionInGrid);
                            influenceBrick.UpdateListOfMechanicallyEnhancedEntities(influencedEntities);
                        }
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Maintenance,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardInfoBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.Infobooth;
                ((InfoBoothData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        var influenceBrick = upgradedEntity.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            List<ParkEntity> influencedEntities = GetListOfInfluencedEntitiesInRange(upgradedEntity, upgradedEntity.PositionInGrid);
                            influenceBrick.UpdateListOfInfoBoothInfluencedEntities(influencedEntities);
                        }
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Infobooth,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardCollectorBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.Collector;
                ((CollectorBoothData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        var influenceBrick = upgradedEntity.construction.GetBrick<InfluenceBrick>();
                        if (influenceBrick != null)
                        {
                            List<ParkEntity> influencedEntities = GetListOfInfluencedEntitiesInRange(upgradedEntity, upgradedEntity.PositionInGrid);
                            influenceBrick.UpdateListOfCollectorBoothInfluencedEntities(influencedEntities);
                        }
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Collector,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardEntertainerBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.Entertainer;
                ((EntertainerData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Entertainer,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardJanitorBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.Janitor;
                ((JanitorBoothData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.Janitor,
                                affectedBlocks, upgradedEntity);
                            // Janitor values are recomputed once for each connected janitor booth,
                            // inside the loop.
                            janitorSystem.UpdateAllJanitorSystemInfos(true, false);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardSecurityGuardBooth(upgradedCard))
            {
                coverageType = CoverageSystem.CoverageType.SecurityGuard;
                ((SecurityGuardBoothData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.SecurityGuard,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            else if (ParkEntityIdentityHelper.IsCardFoodCourt(upgradedCard))
            {
                // Food courts gain coverage here, although the editing and connection paths give
                // them no coverage type of their own.
                coverageType = CoverageSystem.CoverageType.FoodCourt;
                ((RestoData)upgradedCard.entityData).Range(upgradedCard.Level, out int range);
                if (allUpgradedEntities != null)
                {
                    for (int i = 0, count = allUpgradedEntities.Count; i < count; i++)
                    {
                        ParkEntity upgradedEntity = allUpgradedEntities[i];
                        if (upgradedEntity.ConnectedToEntrance)
                        {
                            List<WorldBlock> affectedBlocks = worldObject.GetWorldBlocks(upgradedEntity.PositionInGrid,
                                upgradedEntity.GetCurrentSizing(), range);
                            CoverageSystem.Instance().AddCoverageForType(CoverageSystem.CoverageType.FoodCourt,
                                affectedBlocks, upgradedEntity);
                        }
                    }
                }
            }
            // The achievement is dispatched only for types that set coverageType, so props never
            // trigger one here.
            if (coverageType != CoverageSystem.CoverageType.None)
            {
                AchievementManager.Instance.DispatchCoverageAchievement(coverageType);
            }
            CoverageSystem.Instance().SetCoverageDirty();
            // Cleared only at the end, so the flag spans every yielded frame of the refresh.
            isUpdatingAfterUpgrade = false;
        }

        #endregion

        /// <summary>
        /// Stops showing the entity rides as being influenced in case entity had rides highlighted previously or
        /// any other type of influence (from a security guard for example).
        /// </summary>
        public void StopAndClearHighlightedRides()
        {
            // Fast path when nothing is tinted.
            if (highlightedRides.Count == 0 && ridesCoveredByInfluenceType.Count == 0)
            {
                return;
            }

            // A ride in both lists receives RemoveTint twice.
            for (int i = 0, count = highlightedRides.Count; i < count; i++)
            {
                highlightedRides[i].construction.GetBrick<BasicBrick>().RemoveTint();
            }

            for (int i = 0, count = ridesCoveredByInfluenceType.Count; i < count; i++)
            {
                ridesCoveredByInfluenceType[i].construction.GetBrick<BasicBrick>().RemoveTint();
            }
            highlightedRides.Clear();
            ridesCoveredByInfluenceType.Clear();
        }

        #region Deletion Park Entity Logic

        /// <summary>
        /// Deletes the influence and coverage being provided by a deleted park entity. Property bonuses and coverage
        /// updates/removals will happen in this step if the park entity has the corresponding functionalities.
        /// </summary>
        /// <param name="parkEntityToDelete">Park entity being deleted</param>
        public void DeleteInfluenceAndCoverageData(ParkEntity parkEntityToDelete)
        {
            // Tears down influence for a deleted entity. It first leaves every source's receiver
            // lists, then, as a giver, stops its bonuses and clears tints, then hides any preview
            // and removes its coverage.
            var decoratedBrick = parkEntityToDelete.construction.GetBrick<DecoratedBrick>();
            if (decoratedBrick != null)
            {
                decoratedBrick.RemoveFromAllDecorationBonusSources();
                decoratedBrick.RemoveFromAllGiftTreeDecorationBonusSources();
            }

            var breakableBrick = parkEntityToDelete.construction.GetBrick<BreakableBrick>();
            if (breakableBrick != null)
            {
                breakableBrick.RemoveFromAllDurabilityBonusSources();
            }

            var collectableBrick = parkEntityToDelete.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.RemoveFromAllInfoBoothBonusSources();
                collectableBrick.RemoveFromAllCollectorBoothBonusSources();
            }

            // Each giver type ends its own kind of bonus and also drops every tint left from a
            // preview.
            var influenceBrick = parkEntityToDelete.construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                if (ParkEntityIdentityHelper.IsParkEntityProp(parkEntityToDelete))
                {
                    influenceBrick.StopDecoratingSurroundingEntities();
                    StopAndClearHighlightedRides();
                }
                else if (ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(parkEntityToDelete))
                {
                    influenceBrick.StopMechanicallyEnhancingSurroundingEntities();
                    StopAndClearHighlightedRides();
                }
                else if (ParkEntityIdentityHelper.IsParkEntityInfoBooth(parkEntityToDelete))
                {
                    influenceBrick.StopInfoBoothInfluencingSurroundingEntities();
                    StopAndClearHighlightedRides();
                }
                else if (ParkEntityIdentityHelper.IsParkEntityCollectorBooth(parkEntityToDelete))
                {
                    influenceBrick.StopCollectorBoothInfluencingSurroundingEntities();
                    StopAndClearHighlightedRides();
                }
            }
            var restoBrick = parkEntityToDelete.construction.GetBrick<RestoBrick>();
            // The RestoBrick area is hidden only when there is no InfluenceBrick, matching
            // HideAreasOfInfluence's order.
            HideAreasOfInfluence(influenceBrick, restoBrick);
            // Coverage removal is keyed by the entity alone, so no range or blocks are needed
            // here.
            CoverageSystem.Instance().RemoveParkEntityCoverage(parkEntityToDelete);
        }

        #endregion

        /// <summary>
        /// Both the event type and the payload type must match; any other pairing is ignored
        /// silently.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is InfluenceSystemEvent && data is InfluenceSystemEventCommandStruct)
            {
                InfluenceSystemEventCommandStruct eventStruct = (InfluenceSystemEventCommandStruct)data;
                InfluenceSystemEvent influenceEvent = (InfluenceSystemEvent)gameEvent;
                switch (influenceEvent)
                {
                    // A change of connection re-applies influence and coverage from the entity's current
                    // state, whether connected or not.
                    case InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus:
                        UpdateInfluenceAndCoverageData(eventStruct.parkEntity);
                        break;
                    default:
                        break;
                }
            }
        }

        #region Method supporting influenced tiles display

        /// <summary>
        /// The logic to incorporate the graphical depiction of influenced tiles, besides the rides, for
        /// janitor booth.
        /// </summary>
        /// <param name="addedPaths">Paths that had coverage added.</param>
        /// <param name="removedPaths">Paths that had the coverage removed.</param>
        public void UpdateChangeInPathsForJanitor(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
        {
            // Pass-through to the janitor helper, which owns the per-path janitor state.
            janitorSystem.HandleChangeInPaths(addedPaths, removedPaths);
        }

        /// <summary>
        /// Pass-through; the value comes entirely from the janitor helper's state.
        /// </summary>
        public float GetHygienePenaltyFromJanitorCoverage()
        {
            return janitorSystem.GetHygienePenaltyFromJanitorCoverage();
        }

        /// <summary>
        /// Pass-through; the value comes entirely from the janitor helper's state.
        /// </summary>
        public float GetJanitorPercentageVisualCleanliness()
        {
            return janitorSystem.GetJanitorPercentageVisualCleanliness();
        }

        /// <summary>
        /// Show Tiles and/or rides that the park entity being edited is covering/influencing .
        /// </summary>
        /// <param name="parkEntity">Park entity being edited.</param>
        public void ShowAreasOfInfluence(ParkEntity parkEntity, InfluenceBrick influenceBrick, out CoverageSystem.CoverageType coverageType)
        {
            // Runs only when no preview is present and an entity is given. Otherwise coverageType
            // is None and no brick area is shown. The marker parent is created only when at least
            // one tile comes back, so with zero tiles it stays null and the next call runs again.
            if (influenceTilesParent == null && parkEntity != null)
            {
                // Returns path tiles covered by other entities of the same service, excluding this
                // entity's own coverage, and reports that service's coverage type.
                List<Point> pathTilesCovered = CoverageSystem.Instance().GetPathTilesCoveredByServiceExceptParkEntityOwnCoverage(parkEntity, out coverageType);

                if (pathTilesCovered != null && pathTilesCovered.Count > 0)
                {
                    influenceTilesParent = new GameObject(INFLUENCED_TILES_PARENT_NAME);
                    Transform parentTransform = influenceTilesParent.transform;
                    // Markers sit at height 0.1 above the grid plane. The x and z values are
                    // copied from each block's 2D position into this reused vector.
                    Vector3 newPosition = new Vector3(0f, 0.1f, 0f);
                    for (int i = 0, count = pathTilesCovered.Count; i < count; i++)
                    {
                        var blockInCoords = pathTilesCovered[i];
                        // Points with no block at them get no marker.
                        WorldBlock block = worldObject[blockInCoords.x, blockInCoords.y];
                        if (block != null)
                        {
                            // The prefab is loaded and instantiated once per covered tile.
                            GameObject tileGameObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(PARK_ENTITY_INFLUENCE_TYPE_TILE_NAME));
                            Transform tileTransform = tileGameObject.transform;
                            var point2D = block.Get2DPosition();
                            newPosition.x = point2D.x;
                            newPosition.z = point2D.y;
                            tileTransform.position = newPosition;
                            // worldPositionStays true keeps the world position just set while
                            // moving the marker under the parent.
                            tileTransform.SetParent(parentTransform, true);
                        }
                    }
                }
                // The brick's own area is shown even when no path tiles were covered.
                if (influenceBrick != null)
                {
                    influenceBrick.ShowAreaOfInfluence();
                }
                else if (parkEntity.construction.GetBrick<RestoBrick>() != null)
                {
                    parkEntity.construction.GetBrick<RestoBrick>().ShowAreaOfInfluence();
                }
            }
            else
            {
                // The out parameter must be assigned on every path; None makes
                // InitializeHighlightedRides apply no white tint.
                coverageType = CoverageSystem.CoverageType.None;
            }
        }

        /// <summary>
        /// Hide Tiles and/or rides that park entity being edited has just stopped influencing.
        /// </summary>
        public void HideAreasOfInfluence(InfluenceBrick influenceBrick, RestoBrick restoBrick)
        {
            // Destroying the parent also destroys every marker under it; the null reset lets the
            // next ShowAreasOfInfluence build a new set.
            if (influenceTilesParent != null)
            {
                UnityEngine.Object.Destroy(influenceTilesParent);
                influenceTilesParent = null;
            }
            // InfluenceBrick takes priority, as in ShowAreasOfInfluence, so an entity with both
            // bricks only hides the influence area.
            if (influenceBrick != null)
            {
                influenceBrick.HideAreaOfInfluence();
            }
            else if (restoBrick != null)
            {
                restoBrick.HideAreaOfInfluence();
            }
        }
        #endregion
    }
}
