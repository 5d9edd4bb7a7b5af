/*
 * Flattens a park's entities into per-field lists for saving, and rebuilds per-entity
 * ParkEntitySaveData records from those lists after loading. CompileSaveData clears the lists and
 * calls CompileDataIntoLists once per entity, so entry i of the lists describes the i-th entity.
 * SetColorCardIds routes color IDs into the station, track or train lists through three private
 * list references. CompileLoadedData reads the lists back by index and tolerates the shorter lists
 * of older saves. It may also swap an entity's card for an owned higher tier, and it moves
 * embedded coaster spline data into separate coaster saves before re-saving the park without that
 * data. Fields that do not apply to an entity are stored as -1 or an empty string and are skipped
 * on load.
 */
using System;
using System.Collections.Generic;

using Evrivik.RCTM;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Views;

using UnityEngine;

public class ParkSaveData : SaveData<Park, ParkSaveData>
{
    /// <summary>
    /// Static, so every instance shares the one save path taken from SaveManager when the type is
    /// initialized.
    /// </summary>
    private static string SavePath = SaveManager.FILENAME_PARK;

    public override string SAVE_PATH
    {
        get { return SavePath; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    [NonSerialized]
    bool backwardCompatibilityExecutedForCoasterData = false;

    /// <summary>
    /// Filled by CompileLoadedData with one record per entry of parkEntityNames, in the same order;
    /// it is not serialized, and the lists below hold the saved data.
    /// </summary>
    [NonSerialized]
    public ParkEntitySaveData[] parkEntitiesSaveData;

    public ParkEntranceSaveData parkEntranceSaveData;
    /// <summary>
    /// Entry i of each per-entity list belongs to the i-th entity passed to CompileDataIntoLists.
    /// Some lists can be shorter in older saves, and CompileLoadedData checks their length before
    /// reading them.
    /// </summary>
    public List<string> parkEntityNames = new List<string>();
    public List<int> parkEntityInstanceNumbers = new List<int>();
    public List<string> identificationName = new List<string>();
    public List<Point> position = new List<Point>();
    public List<ParkConstants.RotationAngleMultiplier> rotation = new List<ParkConstants.RotationAngleMultiplier>();
    public List<int> currentPrice = new List<int>();
    public List<float> peepsPerHourPresimulation = new List<float>();
    public List<int> numRequestsPresimulation = new List<int>();
    public List<float> cashFlowPresimulation = new List<float>();
    public List<float> avgSatisfaction = new List<float>();
    public List<int> durabilityBonuses = new List<int>();
    public List<bool> hasPathTextureBase = new List<bool>();
    public List<string> lastCashCollectDateTimeString = new List<string>();
    public List<string> lastHeartCollectDateTimeString = new List<string>();
    public List<string> mainColorCardIds = new List<string>();
    public List<string> secondaryColorCardIds = new List<string>();
    public List<string> detailColorCardIds = new List<string>();
    public List<string> mainTrackColorCardIds = new List<string>();
    public List<string> secondaryTrackColorCardIds = new List<string>();
    public List<string> detailTrackColorCardIds = new List<string>();
    public List<string> mainTrainColorCardIds = new List<string>();
    public List<string> secondaryTrainColorCardIds = new List<string>();
    public List<string> detailTrainColorCardIds = new List<string>();
    public List<float> loadPresimulation = new List<float>();
    public List<string> guid = new List<string>();
    public List<ListOfSplinePoints> splinePoints = new List<ListOfSplinePoints>();
    public List<ListOfSpecialtyPieces> specialtyPieces = new List<ListOfSpecialtyPieces>();
    public List<CoasterStationModifierData> coasterStationModifiers = new List<CoasterStationModifierData>();
    public List<CoasterTrainModifierData> coasterTrainModifiers = new List<CoasterTrainModifierData>();
    public List<bool> isOpen = new List<bool>();
    public List<string> appliedSkinIds = new List<string>();
    public List<string> collectivePriceChangeEntitiesIds = new List<string>();

    /// <summary>
    /// Working references that SetColorCardIds points at one trio of public color lists before
    /// appending, so appends through them land in that public list.
    /// </summary>
    private List<string> mainListToUse = new List<string>();
    private List<string> secondaryListToUse = new List<string>();
    private List<string> detailListToUse = new List<string>();

    /// <summary>
    /// Constructor Called for the Serialize
    /// </summary>
    public ParkSaveData()
    {
        AddAsPublicToServerSaveSystem();
    }

    protected override ParkSaveData CompileSaveData(Park parkToSave)
    {
        List<ParkEntity> routes = parkToSave.GetParkEntities();
        // ClearLists must run first because CompileDataIntoLists only appends; without it, a
        // second compile on the same instance would double every list.
        ClearLists();
        mainListToUse.Clear();
        secondaryListToUse.Clear();
        detailListToUse.Clear();

        // When the park returns no entity list, the lists stay empty and parkEntranceSaveData
        // keeps whatever it held before.
        if (routes != null)
        {
            parkEntitiesSaveData = new ParkEntitySaveData[routes.Count];
            for (int i = 0, count = routes.Count; i < count; i++)
            {
                CompileDataIntoLists(routes[i]);
            }

            parkEntranceSaveData = ParkEntranceSaveData.CreateSaveDataObject(parkToSave.GetParkEntrance());

            collectivePriceChangeEntitiesIds = parkToSave.collectivePriceChangeEntitiesIds;
        }

        return this;
    }

    /// <summary>
    /// Must run after the public lists have been deserialized. It builds one record per name in
    /// parkEntityNames. identificationName, position, rotation, currentPrice,
    /// numRequestsPresimulation, avgSatisfaction, guid and parkEntityNames are read at index i
    /// without a length check, so they must be at least that long. The other lists are read only
    /// when long enough.
    /// </summary>
    public void CompileLoadedData()
    {
        parkEntitiesSaveData = new ParkEntitySaveData[parkEntityNames.Count];
        for (int i = 0, count = parkEntityNames.Count; i < count; i++)
        {
            ParkEntitySaveData parkEntitySaveData = new ParkEntitySaveData();

            parkEntitySaveData.identificationName = identificationName[i];

            // Support of old parks.
            if (hasPathTextureBase.Count > i)
            {
                parkEntitySaveData.hasPathTextureBase = hasPathTextureBase[i];
            }

            // Support of old parks.
            if (isOpen.Count > i)
            {
                parkEntitySaveData.isOpen = isOpen[i];
            }

            // Support of old parks.
            if (appliedSkinIds.Count > i)
            {
                parkEntitySaveData.appliedSkinId = appliedSkinIds[i];
            }

            // Tier upgrade: if the entity's card is unlocked by a tiered achievement below tier 3,
            // every tier of that achievement is checked. The entity switches to the card of any
            // higher tier the player owns. Each match overwrites the name, so the last owned
            // higher tier in list order wins. For example, a tier-1 entity with tiers 2 and 3 both
            // owned ends as the tier-3 card when tier 3 comes later in the list.
            var baseCardData = CardDatabase.GetCardByIdentificationName(parkEntitySaveData.identificationName);
            if (baseCardData != null)
            {
                var achievementUnlockId = baseCardData.achievementUnlock;
                if (achievementUnlockId != null && achievementUnlockId != string.Empty)
                {
                    var currentRoute = AchievementDatabase.GetAchievementData(baseCardData.achievementUnlock);
                    if (currentRoute != null
                     && currentRoute.isTier
                     && currentRoute.tierNumber < 3
                    )
                    {
                        var achievementDatas = AchievementDatabase.GetAchievementTierData(baseCardData.achievementUnlock);
                        for (int j = 0, m = achievementDatas.Count; j < m; j++)
                        {
                            var achievementData = achievementDatas[j];
                            if (achievementData.tierNumber > currentRoute.tierNumber)
                            {
                                // The card is looked up by the tier's asset name; a missing or
                                // unowned card leaves the current name in place.
                                BaseCardData cardOfNextTier = CardInventory.Instance.GetCardOfAchievementUnlock(achievementData.assetName);
                                if (cardOfNextTier != null && cardOfNextTier.IsCardOwned())
                                {
                                    parkEntitySaveData.identificationName = cardOfNextTier.identificationName;
                                }
                            }
                        }
                    }
                }
            }

            parkEntitySaveData.positionInGrid = position[i];
            parkEntitySaveData.rotation = rotation[i];
            // -1 marks an entity without a CollectableBrick. Its cash timestamp was saved as an
            // empty string, so it is read only together with a real price.
            if (currentPrice[i] != -1)
            {
                parkEntitySaveData.currentPrice = currentPrice[i];
                parkEntitySaveData.lastCashCollectDateTimeString = lastCashCollectDateTimeString[i];
            }

            // Support of old parks.
            if (lastHeartCollectDateTimeString.Count > i)
            {
                parkEntitySaveData.lastHeartCollectDateTimeString = lastHeartCollectDateTimeString[i];
            }

            // numRequestsPresimulation acts as the flag for all four presimulation values, which
            // were written together as -1 for entities without a BasicBrick.
            if (numRequestsPresimulation[i] != -1)
            {
                parkEntitySaveData.peepsPerHourPresimulation = peepsPerHourPresimulation[i];
                parkEntitySaveData.numRequestsPresimulation = numRequestsPresimulation[i];
                parkEntitySaveData.cashFlowPresimulation = cashFlowPresimulation[i];
                parkEntitySaveData.loadPresimulation = loadPresimulation[i];
            }

            // -1f means the entity had no BasicBrick, so the record keeps its default
            // satisfaction.
            if (avgSatisfaction[i] != -1f)
            {
                parkEntitySaveData.avgSatisfaction = avgSatisfaction[i];
            }

            // Support of old parks.
            if (durabilityBonuses.Count <= i || durabilityBonuses.Count == 0)
            {
                // Previously the field was not used so we want to calculate its value here.
                parkEntitySaveData.durabilityBonus = BreakableBrick.DURABILITY_NOT_FOUND;
            }
            else if (durabilityBonuses[i] != -1)
            {
                parkEntitySaveData.durabilityBonus = durabilityBonuses[i];
            }

            // Support of old parks.
            if (mainColorCardIds.Count > i)
            {
                parkEntitySaveData.mainColorCardId = mainColorCardIds[i];
            }

            // Support of old parks.
            if (secondaryColorCardIds.Count > i)
            {
                parkEntitySaveData.secondaryColorCardId = secondaryColorCardIds[i];
            }

            // Support of old parks.
            if (detailColorCardIds.Count > i)
            {
                parkEntitySaveData.detailColorCardId = detailColorCardIds[i];
            }


            // Train
            // Support of old parks.
            if (mainTrainColorCardIds.Count > i)
            {
                parkEntitySaveData.mainTrainColorCardId = mainTrainColorCardIds[i];
            }

            // Support of old parks.
            if (secondaryTrainColorCardIds.Count > i)
            {
                parkEntitySaveData.secondaryTrainColorCardId = secondaryTrainColorCardIds[i];
            }

            // Support of old parks.
            if (detailTrainColorCardIds.Count > i)
            {
                parkEntitySaveData.detailTrainColorCardId = detailTrainColorCardIds[i];
            }


            // Track
            // Support of old parks.
            if (mainTrackColorCardIds.Count > i)
            {
                parkEntitySaveData.mainTrackColorCardId = mainTrackColorCardIds[i];
            }

            // Support of old parks.
            if (secondaryTrackColorCardIds.Count > i)
            {
                parkEntitySaveData.secondaryTrackColorCardId = secondaryTrackColorCardIds[i];
            }

            // Support of old parks.
            if (detailTrackColorCardIds.Count > i)
            {
                parkEntitySaveData.detailTrackColorCardId = detailTrackColorCardIds[i];
            }


            parkEntitySaveData.guid = guid[i];
            parkEntitySaveData.parkEntityName = parkEntityNames[i];
            // The null check allows a save that has no instance-number list; the record then keeps
            // the instance number it was created with.
            if (parkEntityInstanceNumbers != null && parkEntityInstanceNumbers.Count > i)
            {
                parkEntitySaveData.parkEntityInstanceNumber = parkEntityInstanceNumbers[i];
            }

            // For old parks
            // We need to create a new save file for each coaster
            // And delete the old save file, replacing it with a bunch of new save files.
            if (splinePoints != null && splinePoints.Count > i 
             && splinePoints[i].splinePointsList != null && splinePoints[i].splinePointsList.Length > 0
            )
            {
                backwardCompatibilityExecutedForCoasterData = true;

                // A coaster without an instance number gets the next free number for its card
                // before CoasterSaveData is built from this record.
                if (parkEntitySaveData.parkEntityInstanceNumber == ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
                {
                    parkEntitySaveData.parkEntityInstanceNumber = ParkEntityNamingManager.Instance.GetParkEntityInstanceNextNumber(parkEntitySaveData.identificationName);
                    if (parkEntityInstanceNumbers == null)
                    {
                        parkEntityInstanceNumbers = new List<int>();
                    }
                    // Pads the list with NOT_ASSIGNED so that index i exists before it is written.
                    // For example, with 2 entries and i = 4, three entries are added (indices 2 to
                    // 4), and index 4 is then overwritten with the new number.
                    while (parkEntityInstanceNumbers.Count <= i)
                    {
                        parkEntityInstanceNumbers.Add(ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED);
                    }
                    parkEntityInstanceNumbers[i] = parkEntitySaveData.parkEntityInstanceNumber; // For the final save below. We avoid a backwards compatibility weirdness (e.g. coasters overlapping each other).

                }

                var coasterSaveData = new CoasterSaveData(parkEntitySaveData);

                coasterSaveData.splinePoints = splinePoints[i].splinePointsList;
                coasterSaveData.specialtyPieces = specialtyPieces[i].specialtyPiecesList;

                // The modifier lists may be shorter than the spline list; a missing entry saves a
                // null modifier name.
                if (i < coasterTrainModifiers.Count)
                {
                    coasterSaveData.coasterTrainModifierDataIDName = coasterTrainModifiers[i].identificationName;
                }
                else
                {
                    coasterSaveData.coasterTrainModifierDataIDName = null;
                }
                if (i < coasterStationModifiers.Count)
                {
                    coasterSaveData.coasterStationModifierDataIDName = coasterStationModifiers[i].identificationName;
                }
                else
                {
                    coasterSaveData.coasterStationModifierDataIDName = null;
                }

                // Each migrated coaster is written at once as its own save.
                coasterSaveData.ForceSave();
            }

            parkEntitiesSaveData[i] = parkEntitySaveData;
        }

        // Once any coaster has been migrated, the legacy spline and specialty lists are emptied
        // and set to null. The park is then re-saved, so the next load finds no spline data and
        // skips migration.
        if (backwardCompatibilityExecutedForCoasterData)
        {
            splinePoints.Clear();
            splinePoints = null;
            specialtyPieces.Clear();
            specialtyPieces = null;

            this.ForceSave();
        }
    }

    /// <summary>
    /// Appends one entry per entity to each non-color list, using -1 or an empty string when the
    /// entity lacks the relevant brick, so indexes stay aligned for CompileLoadedData. The color
    /// lists get entries only when the entity has a ParkEntityComponent.
    /// </summary>
    private void CompileDataIntoLists(ParkEntity parkEntityToSave)
    {
        position.Add(parkEntityToSave.PositionInGrid);
        identificationName.Add(parkEntityToSave.parkEntityData.identificationName);
        rotation.Add(parkEntityToSave.GetRotation());

        var collectableBrick = parkEntityToSave.construction.GetBrick<CollectableBrick>();
        if (collectableBrick != null)
        {
            currentPrice.Add(collectableBrick.CurrentPrice);
            lastCashCollectDateTimeString.Add(JsonUtilityX.DateTime2String(collectableBrick.LastCashCollectDateTime));
        }
        else
        {
            currentPrice.Add(-1);
            lastCashCollectDateTimeString.Add(string.Empty);
        }

        var securityGuardBrick = parkEntityToSave.construction.GetBrick<SecurityGuardBrick>();
        if (securityGuardBrick != null)
        {
            // Stores the SecurityGuardBrick's next heart collect time in this list.
            lastHeartCollectDateTimeString.Add(JsonUtilityX.DateTime2String(securityGuardBrick.NextHeartCollectDataTime));
        }
        else
        {
            lastHeartCollectDateTimeString.Add(string.Empty);
        }

        var breakableBrick = parkEntityToSave.construction.GetBrick<BreakableBrick>();
        if (breakableBrick != null)
        {
            durabilityBonuses.Add(breakableBrick.DurabilityBonusValue);
        }
        else
        {
            durabilityBonuses.Add(-1);
        }

        var basicBrick = parkEntityToSave.construction.GetBrick<BasicBrick>();
        if (basicBrick != null)
        {
            peepsPerHourPresimulation.Add(basicBrick.PeepsPerHourPresimulation);
            numRequestsPresimulation.Add(basicBrick.NumRequestsPresimulation);
            cashFlowPresimulation.Add(basicBrick.CashFlowPresimulation);
            loadPresimulation.Add(basicBrick.LoadPresimulation);
            avgSatisfaction.Add(basicBrick.AvgSatisfaction);
        }
        else
        {
            peepsPerHourPresimulation.Add(-1f);
            numRequestsPresimulation.Add(-1);
            cashFlowPresimulation.Add(-1f);
            loadPresimulation.Add(-1f);
            avgSatisfaction.Add(-1f);
        }

        // Color Parts
        ParkEntityComponent parkEntityComponent = parkEntityToSave.ParkEntityComponentInstance;
        if (parkEntityComponent != null)
        {
            // BYO cards store three color trios (station, track and train). Every other card
            // stores one trio in the station lists plus empty track and train entries.
            if (parkEntityToSave.parkEntityData.cardType == CardTypeEnum.BYO)
            {
                SetColorCardIds(parkEntityComponent, CoasterColorPartFilters.Station);
                SetColorCardIds(parkEntityComponent, CoasterColorPartFilters.Track);
                SetColorCardIds(parkEntityComponent, CoasterColorPartFilters.Train);
            }
            else
            {
                SetColorCardIds(parkEntityComponent, CoasterColorPartFilters.None);
            }
        }

        guid.Add(parkEntityToSave.UniqueId.ToString());
        parkEntityNames.Add(parkEntityToSave.ParkEntityName);
        parkEntityInstanceNumbers.Add(parkEntityToSave.instanceNumber);
        hasPathTextureBase.Add(parkEntityToSave.HasPathTextureBase());
        appliedSkinIds.Add(parkEntityToSave.AppliedSkinId);
        // An entity not connected to the entrance is saved as closed, even if its own IsOpen is
        // true.
        isOpen.Add(parkEntityToSave.ConnectedToEntrance && parkEntityToSave.IsOpen);
    }

    /// <summary>
    /// Points the three working references at the trio for the filter, then appends one ID per
    /// color part. The ID is empty when the part uses its default color or has no custom ID. For
    /// example, with filter None, a stall with only a custom main color appends that ID to
    /// mainColorCardIds and an empty string to each of the other two station lists. It also appends
    /// one empty string to each of the six track and train lists.
    /// </summary>
    private void SetColorCardIds(ParkEntityComponent parkEntityComponent, CoasterColorPartFilters filter)
    {
        switch(filter)
        {
            case CoasterColorPartFilters.Track:
            {
                mainListToUse = mainTrackColorCardIds;
                secondaryListToUse = secondaryTrackColorCardIds;
                detailListToUse = detailTrackColorCardIds;
                break;
            }
            case CoasterColorPartFilters.Train:
            {
                mainListToUse = mainTrainColorCardIds;
                secondaryListToUse = secondaryTrainColorCardIds;
                detailListToUse = detailTrainColorCardIds;
                break;
            }
            case CoasterColorPartFilters.Station:
            {
                mainListToUse = mainColorCardIds;
                secondaryListToUse = secondaryColorCardIds;
                detailListToUse = detailColorCardIds;
                break;
            }
            case CoasterColorPartFilters.None:
            {
                // Default for older save files
                mainListToUse = mainColorCardIds;
                secondaryListToUse = secondaryColorCardIds;
                detailListToUse = detailColorCardIds;

                // These empty track and train entries keep those six lists the same length as the
                // station lists for non-BYO entities.
                mainTrackColorCardIds.Add(string.Empty);
                secondaryTrackColorCardIds.Add(string.Empty);
                detailTrackColorCardIds.Add(string.Empty);

                mainTrainColorCardIds.Add(string.Empty);
                secondaryTrainColorCardIds.Add(string.Empty);
                detailTrainColorCardIds.Add(string.Empty);
                break;
            }
        }

        if (parkEntityComponent.IsDefaultColor(EntityColorParts.Main, filter))
        {
            mainListToUse.Add(string.Empty);
        }
        else
        {
            string customColorId = parkEntityComponent.GetCustomColorId(EntityColorParts.Main, filter);
            if (customColorId != null)
            {
                mainListToUse.Add(customColorId);
            }
            else
            {
                mainListToUse.Add(string.Empty);
            }
        }

        if (parkEntityComponent.IsDefaultColor(EntityColorParts.Secondary, filter))
        {
            secondaryListToUse.Add(string.Empty);
        }
        else
        {
            string customColorId = parkEntityComponent.GetCustomColorId(EntityColorParts.Secondary, filter);
            if (customColorId != null)
            {
                secondaryListToUse.Add(customColorId);
            }
            else
            {
                secondaryListToUse.Add(string.Empty);
            }
        }


        if (parkEntityComponent.IsDefaultColor(EntityColorParts.Detail, filter))
        {
            detailListToUse.Add(string.Empty);
        }
        else
        {
            string customColorId = parkEntityComponent.GetCustomColorId(EntityColorParts.Detail, filter);
            if (customColorId != null)
            {
                detailListToUse.Add(customColorId);
            }
            else
            {
                detailListToUse.Add(string.Empty);
            }
        }

    }

    /// <summary>
    /// Empties the per-entity lists so that a new compile starts from zero entries.
    /// </summary>
    private void ClearLists()
    {
        parkEntityNames.Clear();
        identificationName.Clear();
        position.Clear();
        rotation.Clear();
        currentPrice.Clear();
        peepsPerHourPresimulation.Clear();
        numRequestsPresimulation.Clear();
        cashFlowPresimulation.Clear();
        lastCashCollectDateTimeString.Clear();
        lastHeartCollectDateTimeString.Clear();
        mainColorCardIds.Clear();
        secondaryColorCardIds.Clear();
        detailColorCardIds.Clear();

        // Track
        mainTrackColorCardIds.Clear();
        secondaryTrackColorCardIds.Clear();
        detailTrackColorCardIds.Clear();

        // Train
        mainTrainColorCardIds.Clear();
        secondaryTrainColorCardIds.Clear();
        detailTrainColorCardIds.Clear();

        loadPresimulation.Clear();
        avgSatisfaction.Clear();
        guid.Clear();
        parkEntityNames.Clear();
        parkEntityInstanceNumbers.Clear();
        durabilityBonuses.Clear();
        hasPathTextureBase.Clear();
        isOpen.Clear();
        appliedSkinIds.Clear();
        collectivePriceChangeEntitiesIds.Clear();
    }

    /// <summary>
    /// Saves this instance through SaveManager; CompileLoadedData calls it after migrating legacy
    /// coaster data.
    /// </summary>
    public void ForceSave()
    {
        SaveManager.ForceSave<Park, ParkSaveData>(this);
    }
}
