/*
 * Turns a coaster's layout, special inserts and station and train modifier cards into the
 * excitement, intensity, nausea, storage and capacity values shown by its read-only properties. It
 * also owns the coaster's train objects and staggers their unpausing, and it drives the station
 * visuals and track meshes. ComputeLayoutDependantStats scores the measured layout into
 * layoutDependantStats, and UpdateBonusStats and the modifier add and remove methods keep the
 * *TotalBonus fields current. The SetTotal* helpers then combine those two sources with
 * baseCoasterData into the total* fields. Loading from save data or CopyForPresim writes the
 * totals directly, and they stay until the next recompute. When visiting a friend's park, modifier
 * bonuses are not applied and UpdateBonusStats leaves the totals untouched.
 */
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Train;

public class CoasterBrick : Brick
{
    /// <summary>
    /// Score each measured layout metric adds to the three ride stats; zeroed at the start of every
    /// ComputeLayoutDependantStats call and by ResetLayoutDependantStats.
    /// </summary>
    protected struct LayoutDependantStats
    {
        public int excitement;
        public int intensity;
        public int nausea;
    }

    /// <summary>
    /// Last layout given to ComputeLayoutDependantStats, stored even when incomplete; the length,
    /// speed, height, air time and drop getters read it, and UnpauseTrains reads its duration to
    /// space trains.
    /// </summary>
    public TrackLayoutParameters TrackLayoutParameters;
    protected LayoutDependantStats layoutDependantStats;
    /// <summary>
    /// Filled by AddCoasterTrain in call order; index 0 is the train that SetFirstTrainPaused
    /// targets and the only one that forceEnableTrain applies to when pausing.
    /// </summary>
    private List<Train> trainObjects = new List<Train>();
    private CoasterStationVisuals stationVisuals;

    private List<CoasterSpecialInsertData> specialInserts = new List<CoasterSpecialInsertData>();

    /// <summary>
    /// Resolved lazily on first use by searching the entity's visual children and initializing with
    /// the coaster type, then cached, so the visuals hierarchy must exist before any station change
    /// or load.
    /// </summary>
    private CoasterStationVisuals StationVisuals
    {
        get
        {
            if (this.stationVisuals == null)
            {
                this.stationVisuals = entity.visualComponentsParent.GetComponentInChildren<CoasterStationVisuals>();
                this.stationVisuals.InitializeValues(baseCoasterData.coasterType);
            }

            return this.stationVisuals;
        }
    }

    public ParkEntity entity;
    public BaseCoasterData baseCoasterData;
    public GameObject coasterStationGameObject;
    public MeshRenderer trackMesh;
    public MeshRenderer supportMesh;

    // Friend Visit Modifications
    private CoasterTrainModifierData coasterTrainModifierData = null;
    private CoasterStationModifierData coasterStationModifierData = null;

    /// <summary>
    /// Bonuses on top of base and layout values; UpdateBonusStats rebuilds them from zero, while
    /// the Add and Remove modifier methods adjust storage and capacity by the single modifier's
    /// amount.
    /// </summary>
    private int excitementTotalBonus = 0;
    private int intensityTotalBonus = 0;
    private int nauseaTotalBonus = 0;
    private int storageTotalBonus = 0;
    private int maxCapacityTotalBonus = 0;

    /// <summary>
    /// Values exposed by the public stat properties; written by the SetTotal* helpers,
    /// LoadDatafromSaveData and CopyForPresim.
    /// </summary>
    private int totalExcitement = 0;
    private int totalIntensity = 0;
    private int totalNausea = 0;
    private int totalStorage = 0;
    private int totalMaxCapacity = 0;

    /// <summary>
    /// Set at the end of a completed ComputeLayoutDependantStats; UnpauseTrains uses it as the
    /// number of trains to release.
    /// </summary>
    private int totalNumberOftrains;

    private float minDistanceBetweenTrains;

    public Color? TrackSpineColor = null;
    public Color? TrackRailColor = null;
    public Color? SupportColor = null;
    public Color? StationColor = null;

    public CoasterBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCoasterData baseCoasterData) : base(construction)
    {
        this.entity = entity;
        this.baseCoasterData = baseCoasterData;
    }

    /// <summary>
    /// Takes construction from the source brick's entity and assigns the same specialInserts list
    /// reference, so inserts added or removed through either brick show in both. Totals, bonuses,
    /// layout stats and modifiers start at zero or null; CopyForPresim copies the totals.
    /// </summary>
    public CoasterBrick(CoasterBrick brick) : base(brick.entity.construction)
    {
        this.entity = brick.entity;
        this.baseCoasterData = brick.baseCoasterData;
        this.specialInserts = brick.specialInserts;
    }

    /// <summary>
    /// Base excitement is added only when bonus plus layout is positive. Example: bonus 2, layout
    /// 3, base 10 gives 15; bonus 0, layout -1 stays -1; an incomplete layout with no inserts stays
    /// 0 instead of taking the base.
    /// </summary>
    private void SetTotalExcitement()
    {
        this.totalExcitement = this.excitementTotalBonus + this.layoutDependantStats.excitement;
        if (this.totalExcitement > 0)
        {
            this.totalExcitement += this.baseCoasterData.Excitement;
        }
    }

    /// <summary>
    /// Same rule as excitement: the base intensity joins only a positive sum of bonus and layout.
    /// </summary>
    private void SetTotalIntensity()
    {
        this.totalIntensity = this.intensityTotalBonus + this.layoutDependantStats.intensity;
        if (this.totalIntensity > 0)
        {
            this.totalIntensity += this.baseCoasterData.Intensity;
        }
    }

    /// <summary>
    /// Same rule as excitement: the base nausea joins only a positive sum of bonus and layout.
    /// </summary>
    private void SetTotalNausea()
    {
        this.totalNausea = this.nauseaTotalBonus + this.layoutDependantStats.nausea;
        if (this.totalNausea > 0)
        {
            this.totalNausea += this.baseCoasterData.Nausea;
        }
    }

    /// <summary>
    /// Unlike the three ride stats, the base storage is always added, whatever the bonus is.
    /// </summary>
    private void SetTotalStorage()
    {
        this.totalStorage = this.storageTotalBonus + this.baseCoasterData.Storage;
    }

    /// <summary>
    /// The base capacity is always added, like storage.
    /// </summary>
    private void SetTotalCapacity()
    {
        this.totalMaxCapacity = this.maxCapacityTotalBonus + this.baseCoasterData.MaxCapacity;
    }

    /// <summary>
    /// Copies only the five totals; bonuses, layout stats, inserts and modifiers stay as they are,
    /// so a later SetTotalStats or recompute on this brick replaces the copied values.
    /// </summary>
    public void CopyForPresim(CoasterBrick coasterBrick)
    {
        this.totalExcitement = coasterBrick.totalExcitement;
        this.totalIntensity = coasterBrick.totalIntensity;
        this.totalNausea = coasterBrick.totalNausea;
        this.totalStorage = coasterBrick.totalStorage;
        this.totalMaxCapacity = coasterBrick.totalMaxCapacity;
    }

    public int Excitement { get { return this.totalExcitement; } }
    public int Intensity { get { return this.totalIntensity; } }
    public int Nausea { get { return this.totalNausea; } }
    public int LengthBonus { get { return this.baseCoasterData.LengthBonus; } }
    public int MaxLength { get { return this.baseCoasterData.MaxLength; } }
    public int Storage { get { return this.totalStorage; } }
    public int MaxCapacity { get { return this.totalMaxCapacity; } }
    public int Durability { get { return this.baseCoasterData.Durability; } }
    /// <summary>
    /// For excitement, intensity and nausea these bonuses come only from special inserts, since
    /// modifiers add only to storage and capacity.
    /// </summary>
    public int ExcitementSpecialInsertBonus { get { return this.excitementTotalBonus; } }
    public int IntensitySpecialInsertBonus { get { return this.intensityTotalBonus; } }
    public int NauseaSpecialInsertBonus { get { return this.nauseaTotalBonus; } }
    public int ExcitementLayoutBonus { get { return this.layoutDependantStats.excitement; } }
    public int IntensityLayoutBonus { get { return this.layoutDependantStats.intensity; } }
    public int NauseaLayoutBonus { get { return this.layoutDependantStats.nausea; } }

    public int TotalNumberOftrains { get { return this.totalNumberOftrains; } }
    public float MinDistanceBetweenTrains { get { return this.minDistanceBetweenTrains; } }

    public List<Train> TrainObjects
    {
        get
        {
            return this.trainObjects;
        }
    }

    /// <summary>
    /// Saved totals overwrite the current ones; a saved value of zero or less falls back to the
    /// base value, for example saved excitement 0 gives baseCoasterData.Excitement. Bonus and
    /// layout fields are not touched, so the next SetTotalStats, UpdateBonusStats outside a friend
    /// visit, or completed layout computation replaces these loaded totals.
    /// </summary>
    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData, string path = null)
    {
        CoasterSaveData sd = new CoasterSaveData(peSaveData);
        sd.Load(false, path);
        if (sd.excitement > 0)
            this.totalExcitement = sd.excitement;
        else this.totalExcitement = this.baseCoasterData.Excitement;
        if (sd.intensity > 0)
            this.totalIntensity = sd.intensity;
        else this.totalIntensity = this.baseCoasterData.Intensity;
        if (sd.nausea > 0)
            this.totalNausea = sd.nausea;
        else this.totalNausea = this.baseCoasterData.Nausea;
        if (sd.maxCapacity > 0)
            this.totalMaxCapacity = sd.maxCapacity;
        else this.totalMaxCapacity = this.baseCoasterData.MaxCapacity;
        if (sd.storage > 0)
            this.totalStorage = sd.storage;
        else this.totalStorage = this.baseCoasterData.Storage;
    }

    public void AddCoasterTrain(Train coasterTrain)
    {
        this.trainObjects.Add(coasterTrain);
    }

    /// <summary>
    /// Stops any staggered unpause first so the coroutine does not go on indexing the list after it
    /// is emptied; then destroys each train from the end and clears the list.
    /// </summary>
    public void DeleteCoasterTrains()
    {
        if (trainUnpausing != null)
        {
            CoroutineRunner.StopCoroutine(trainUnpausing);
            trainUnpausing = null;
        }
        for (int i = this.trainObjects.Count - 1; i >= 0; i--)
        {
            this.trainObjects[i].Destroy();
        }
        this.trainObjects.Clear();
    }

    /// <summary>
    /// Only stops a running unpause coroutine; the train objects themselves are left alive.
    /// </summary>
    public void Dispose()
    {
        if (trainUnpausing != null)
        {
            CoroutineRunner.StopCoroutine(trainUnpausing);
            trainUnpausing = null;
        }
    }

    /// <summary>
    /// Requires at least one train in trainObjects, since index 0 is read without a check.
    /// </summary>
    public void SetFirstTrainPaused(bool isPaused = true, bool forceEnableTrain = false)
    {
        this.trainObjects[0].SetPaused(isPaused, forceEnableTrain);
    }

    /// <summary>
    /// A running stagger is stopped first, so a pause call overrides a half-finished unpause.
    /// Pausing is immediate for every train, with forceEnableTrain applied only to the first one;
    /// unpausing starts a coroutine that releases the trains one by one.
    /// </summary>
    public void SetTrainPaused(bool isPaused = true, bool forceEnableTrain = false)
    {
        if (trainUnpausing != null)
        {
            CoroutineRunner.StopCoroutine(trainUnpausing);
            trainUnpausing = null;
        }
        if (isPaused)
        {
            for (int i = 0, l = trainObjects.Count; i < l; i++)
            {
                trainObjects[i].SetPaused(true, forceEnableTrain && i == 0);
            }
        }
        else
        {
            trainUnpausing = UnpauseTrains();
            CoroutineRunner.RunCoroutine(trainUnpausing);
        }
    }
    private IEnumerator trainUnpausing = null;
    /// <summary>
    /// Releases trains spaced by the ride duration divided by TotalNumberOftrains, so they spread
    /// evenly along one lap. Example: duration 60 and 3 trains give a gap of 20: train 0 at once,
    /// train 1 after 20, train 2 after 40. One last wait follows the final train before the handle
    /// clears. trainObjects must hold at least TotalNumberOftrains entries.
    /// </summary>
    private IEnumerator UnpauseTrains()
    {
        float length = this.GetCoasterLength();
        var duration = this.TrackLayoutParameters.duration;
        var nbOfTrains = TotalNumberOftrains;
        var wait = new WaitForSeconds(duration / nbOfTrains);
        for (int i = 0; i < nbOfTrains; i++)
        {
            trainObjects[i].SetPaused(false, false);
            yield return wait;
        }
        trainUnpausing = null;
    }

    public CoasterStationData GetCoasterStationData()
    {
        return this.baseCoasterData.Station;
    }

    /// <summary>
    /// Counts inserts by identificationName, so separate instances of the same card count together;
    /// returns 0 when none match.
    /// </summary>
    public int GetSpecialInsertPlacingNumber(CoasterSpecialInsertData specialInsertData)
    {
        int count = 0;
        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            if (this.specialInserts[i].identificationName == specialInsertData.identificationName)
            {
                count += 1;
            }
        }
        return count;
    }

    /// <summary>
    /// Duplicates are allowed. Bonuses and totals do not change here; they are picked up on the
    /// next UpdateBonusStats.
    /// </summary>
    public void AddSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        specialInsertData.EnsureCardOwnership();
        this.specialInserts.Add(specialInsertData);
    }

    /// <summary>
    /// Removes the first equal entry, if any; the totals keep their old values until
    /// UpdateBonusStats runs.
    /// </summary>
    public void RemoveSpecialInsert(CoasterSpecialInsertData specialInsertData)
    {
        if (this.specialInserts.Contains(specialInsertData))
        {
            this.specialInserts.Remove(specialInsertData);
        }
    }

    /// <summary>
    /// Removes only the first insert whose name matches under string.Compare's culture-sensitive,
    /// case-sensitive comparison, then stops.
    /// </summary>
    public void RemoveSpecialInsert(string specialInsertId)
    {
        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            if (string.Compare(this.specialInserts[i].identificationName, specialInsertId) == 0)
            {
                this.specialInserts.Remove(this.specialInserts[i]);
                return;
            }
        }
    }

    public void RemoveAllSpecialInserts()
    {
        this.specialInserts.Clear();
    }

    public CoasterStationModifierData GetCoasterStationModifierData()
    {
        return this.coasterStationModifierData;
    }

    public CoasterTrainModifierData GetCoasterTrainModifierData()
    {
        return this.coasterTrainModifierData;
    }

    /// <summary>
    /// Recombines the totals from the current bonus and layout fields without rebuilding the
    /// bonuses from inserts or modifiers.
    /// </summary>
    public void SetTotalStats()
    {
        this.SetTotalExcitement();
        this.SetTotalIntensity();
        this.SetTotalNausea();
        this.SetTotalStorage();
        this.SetTotalCapacity();
    }

    /// <summary>
    /// Rebuilds all five bonuses from zero: each insert adds excitement, intensity and nausea at
    /// its owned card level. Outside a friend visit, the station modifier adds storage, the train
    /// modifier adds capacity, and all totals are recomputed. During a friend visit only the insert
    /// bonuses are refreshed and the totals keep their previous values.
    /// </summary>
    public void UpdateBonusStats()
    {
        this.excitementTotalBonus = 0;
        this.intensityTotalBonus = 0;
        this.nauseaTotalBonus = 0;
        this.storageTotalBonus = 0;
        this.maxCapacityTotalBonus = 0;

        for (int i = 0; i < this.specialInserts.Count; i++)
        {
            CoasterSpecialInsertData specialInsert = this.specialInserts[i] as CoasterSpecialInsertData;
            int excitement = 0;
            int intensity = 0;
            int nausea = 0;
            // The owned card's level selects the insert's values; the out results are used
            // directly.
            OwnedCard card = specialInsert.EnsureCardOwnership();

            specialInsert.Excitement(card.Level, out excitement);
            specialInsert.Intensity(card.Level, out intensity);
            specialInsert.Nausea(card.Level, out nausea);

            this.excitementTotalBonus += excitement;
            this.intensityTotalBonus += intensity;
            this.nauseaTotalBonus += nausea;
        }

        if (!SystemManager.IsVisitingFriendPark())
        {
            if (this.coasterStationModifierData != null)
            {
                int storage = 0;
                OwnedCard card = this.coasterStationModifierData.EnsureCardOwnership();
                // Storage is added only when GetBonusStorage reports a bonus for that level.
                if (this.coasterStationModifierData.GetBonusStorage(card.Level, out storage))
                {
                    this.storageTotalBonus += storage;
                }
            }
            if (this.coasterTrainModifierData != null)
            {
                int maxCapacity = 0;
                OwnedCard card = this.coasterTrainModifierData.EnsureCardOwnership();
                if (this.coasterTrainModifierData.GetBonusMaxCapacity(card.Level, out maxCapacity))
                {
                    this.maxCapacityTotalBonus += maxCapacity;
                }
            }

            SetTotalExcitement();
            SetTotalIntensity();
            SetTotalNausea();
            SetTotalStorage();
            SetTotalCapacity();
        }
    }

    /// <summary>
    /// Plays the effect only while the entity has a game object to play it on.
    /// </summary>
    public void PlayCloseTrackVFX()
    {
        if (this.entity.gameObject != null)
        {
            ParkEntityComponent pec = this.entity.ParkEntityComponentInstance;
            pec.PlayTrackCloseVFX();
        }
    }

    public bool HasStationModifier()
    {
        return this.coasterStationModifierData != null;
    }

    public bool HasTrainModifier()
    {
        return this.coasterTrainModifierData != null;
    }

    /// <summary>
    /// Plain station data or null means revert to the basic station; a modifier card means swap to
    /// it. Returns true only when something changed: false if already basic, if the same modifier
    /// instance is passed, or for any other type. The callback goes to the station visuals.
    /// </summary>
    public bool ChangeStationModifier(System.Object stationData, Action<ParkEntity> successCallback)
    {
        if ((stationData is CoasterStationData) || stationData == null)
        {
            if (this.coasterStationModifierData == null)
            {
                return false;
            }

            // The old modifier is cleared before the visuals change, so its storage bonus is
            // removed first.
            this.RemoveStationModifier();
            this.StationVisuals.ChangeToBasicStationVisuals(successCallback, this.entity, null);

            return true;
        }
        else if (stationData is CoasterStationModifierData)
        {
            CoasterStationModifierData modifierData = (CoasterStationModifierData)stationData;
            if (this.coasterStationModifierData == modifierData)
            {
                return false;
            }

            this.RemoveStationModifier();
            this.AddStationModifier(modifierData, successCallback);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Subtracts the storage bonus at the modifier's GetLevel(), refreshes storage, then empties
    /// the slot.
    /// </summary>
    private void RemoveStationModifier()
    {
        if (this.coasterStationModifierData != null)
        {
            int storage = 0;
            if (this.coasterStationModifierData.GetBonusStorage(this.coasterStationModifierData.GetLevel(), out storage))
            {
                this.storageTotalBonus -= storage;
                this.SetTotalStorage();
            }
            this.coasterStationModifierData = null;
        }
    }

    /// <summary>
    /// Acts only on an empty slot, which is why ChangeStationModifier removes first. Storage is
    /// granted only outside a friend visit, but the visuals always switch, and a Place mission
    /// event fires only for a card with a positive placing cost.
    /// </summary>
    private void AddStationModifier(CoasterStationModifierData coasterStationModifierData, Action<ParkEntity> successCallback)
    {
        if (this.coasterStationModifierData == null)
        {
            this.coasterStationModifierData = coasterStationModifierData;

            if (!SystemManager.IsVisitingFriendPark())
            {
                int storage = 0;
                OwnedCard card = coasterStationModifierData.EnsureCardOwnership();
                if (this.coasterStationModifierData.GetBonusStorage(card.Level, out storage))
                {
                    this.storageTotalBonus += storage;
                    this.SetTotalStorage();
                }
            }
            this.StationVisuals.ChangeStationVisuals(this.coasterStationModifierData.identificationName, successCallback, this.entity, null);

            if (coasterStationModifierData.GetPlacingCost(false) > 0)
            {
                coasterStationModifierData.DispatchMissionEvent(ObjectiveEnum.Place, 1);
            }
        }
    }

    /// <summary>
    /// Same contract as ChangeStationModifier for trains, with no visuals: base train data or null
    /// clears the modifier, and a different modifier card replaces it.
    /// </summary>
    public bool ChangeTrainModifier(System.Object trainData)
    {
        if ((trainData is CoasterTrainData) || trainData == null)
        {
            if (this.coasterTrainModifierData == null)
            {
                return false;
            }

            this.RemoveTrainModifier();
            return true;
        }
        else if (trainData is CoasterTrainModifierData)
        {
            CoasterTrainModifierData modifierData = (CoasterTrainModifierData)trainData;
            if (this.coasterTrainModifierData == modifierData)
            {
                return false;
            }

            this.RemoveTrainModifier();
            this.AddTrainModifier(modifierData);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Subtracts the capacity bonus at the modifier's GetLevel(), refreshes capacity, then empties
    /// the slot.
    /// </summary>
    private void RemoveTrainModifier()
    {
        if (this.coasterTrainModifierData != null)
        {
            int maxCapacity = 0;
            if (this.coasterTrainModifierData.GetBonusMaxCapacity(this.coasterTrainModifierData.GetLevel(), out maxCapacity))
            {
                this.maxCapacityTotalBonus -= maxCapacity;
                this.SetTotalCapacity();
            }
            this.coasterTrainModifierData = null;
        }
    }

    /// <summary>
    /// Acts only on an empty slot; the capacity bonus is applied outside a friend visit, and a
    /// Place mission event fires for a card with a positive placing cost.
    /// </summary>
    private void AddTrainModifier(CoasterTrainModifierData coasterTrainModifierData)
    {
        if (this.coasterTrainModifierData == null)
        {
            this.coasterTrainModifierData = coasterTrainModifierData;
            if (!SystemManager.IsVisitingFriendPark())
            {
                int maxCapacity = 0;
                OwnedCard card = coasterTrainModifierData.EnsureCardOwnership();
                if (this.coasterTrainModifierData.GetBonusMaxCapacity(card.Level, out maxCapacity))
                {
                    this.maxCapacityTotalBonus += maxCapacity;
                    this.SetTotalCapacity();
                }
            }

            if (coasterTrainModifierData.GetPlacingCost(false) > 0)
            {
                coasterTrainModifierData.DispatchMissionEvent(ObjectiveEnum.Place, 1);
            }
        }
    }

    // Loading
    public void LoadStationModifier(string identificationName, Action<ParkEntity> successCallback, Action errorCallback)
    {
        // A null or empty name restores the basic station and passes both callbacks on.
        if (identificationName == null || identificationName == String.Empty)
        {
            this.coasterStationModifierData = null;
            this.StationVisuals.ChangeToBasicStationVisuals(successCallback, this.entity, errorCallback);
        }
        else
        {
            // A name that finds no station modifier card leaves the slot and visuals unchanged and
            // calls neither callback.
            BaseCardData modifierData = CardDatabase.GetCardByIdentificationName(identificationName);
            if (modifierData is CoasterStationModifierData)
            {
                this.coasterStationModifierData = (CoasterStationModifierData)modifierData;
                // The field is set first, so this call sees the same instance and returns at once;
                // the storage bonus for a loaded modifier comes from a later UpdateBonusStats.
                this.ChangeStationModifier(this.coasterStationModifierData, null);
                this.StationVisuals.ChangeStationVisuals(this.coasterStationModifierData.identificationName, successCallback, this.entity, errorCallback);
            }
        }
    }

    /// <summary>
    /// Unlike the station load, this goes through ChangeTrainModifier, so for an empty slot
    /// AddTrainModifier applies the capacity bonus outside a friend visit and can dispatch the
    /// Place mission event.
    /// </summary>
    public void LoadTrainModifier(string identificationName)
    {
        if (identificationName == null || identificationName == String.Empty)
        {
            this.coasterTrainModifierData = null;
            return;
        }

        BaseCardData modifierData = CardDatabase.GetCardByIdentificationName(identificationName);
        if (modifierData is CoasterTrainModifierData)
        {
            this.ChangeTrainModifier((CoasterTrainModifierData)modifierData);
        }
    }
    /// <summary>
    /// The train modifier's identifier overrides the coaster's base train when one is set.
    /// </summary>
    public string GetTrainIDToUse()
    {
        if (this.coasterTrainModifierData == null)
        {
            return this.baseCoasterData.Train.identificationName;
        }
        else
        {
            return this.coasterTrainModifierData.identificationName;
        }
    }

    /// <summary>
    /// Clears the layout and its scores and recomputes only the three ride stats, which drop to
    /// their bonus sum, or 0, without the base value. Storage, capacity and the train count are
    /// left as they were.
    /// </summary>
    public void ResetLayoutDependantStats()
    {
        this.TrackLayoutParameters = new TrackLayoutParameters();
        this.layoutDependantStats.excitement = 0;
        this.layoutDependantStats.intensity = 0;
        this.layoutDependantStats.nausea = 0;
        this.SetTotalExcitement();
        this.SetTotalIntensity();
        this.SetTotalNausea();
    }

    /// <summary>
    /// Each insert adds its own inversion count, so one insert may add several inversions or none.
    /// </summary>
    public int GetNumberOfInversions()
    {
        int iSpecialInsert = this.specialInserts.Count;
        int toReturn = 0;
        for (int i = 0; i < iSpecialInsert; i++)
        {
            toReturn += this.specialInserts[i].inversion;
        }
        return toReturn;
    }

    public int GetNumberOfSpecialInserts()
    {
        return this.specialInserts.Count;
    }

    /// <summary>
    /// Stores the layout first, even an incomplete one, and zeroes the scores; for an incomplete
    /// layout it returns before recomputing the totals or the train count, which keep their
    /// previous values. Each metric falls under, over or within the limitation target plus or minus
    /// its threshold, and adds the matching entry from the excitement ([0]), intensity ([1]) and
    /// nausea ([2]) value tables.
    /// </summary>
    public void ComputeLayoutDependantStats(TrackLayoutParameters param)
    {
        TrackLayoutParameters = param;
        CoasterLimitationData cld = CoasterDatabase.CoasterLimitationsDatabase[baseCoasterData.coasterType];
        CoasterSimulationEINValuesData il = CoasterDatabase.CoasterEINValues[1];
        CoasterSimulationEINValuesData exc = CoasterDatabase.CoasterEINValues[0];
        CoasterSimulationEINValuesData nau = CoasterDatabase.CoasterEINValues[2];
        this.layoutDependantStats.excitement = 0;
        this.layoutDependantStats.intensity = 0;
        this.layoutDependantStats.nausea = 0;
        if (!param.completed)
            return;
        int inversions = this.GetNumberOfInversions();
        // The on-target band includes both edges. Example: target 500, threshold 50 makes 440
        // under, 450 and 550 on, and 560 over; the other metrics follow the same rule.
        if (param.length < cld.targetLength - cld.lengthThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageLength;
            this.layoutDependantStats.intensity += il.underAverageLength;
            this.layoutDependantStats.nausea += nau.underAverageLength;
        }
        else if (param.length > cld.targetLength + cld.lengthThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageLength;
            this.layoutDependantStats.intensity += il.overAverageLength;
            this.layoutDependantStats.nausea += nau.overAverageLength;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageLength;
            this.layoutDependantStats.intensity += il.onAverageLength;
            this.layoutDependantStats.nausea += nau.onAverageLength;
        }
        //AirTime
        if (param.airTime < cld.targetAirTime - cld.airTimeThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageAirTime;
            this.layoutDependantStats.intensity += il.underAverageAirTime;
            this.layoutDependantStats.nausea += nau.underAverageAirTime;
        }
        else if (param.airTime > cld.targetAirTime + cld.airTimeThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageAirTime;
            this.layoutDependantStats.intensity += il.overAverageAirTime;
            this.layoutDependantStats.nausea += nau.overAverageAirTime;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageAirTime;
            this.layoutDependantStats.intensity += il.onAverageAirTime;
            this.layoutDependantStats.nausea += nau.onAverageAirTime;
        }
        //Drop
        if (param.drops < cld.targetDrop - cld.dropThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageDrop;
            this.layoutDependantStats.intensity += il.underAverageDrop;
            this.layoutDependantStats.nausea += nau.underAverageDrop;
        }
        else if (param.drops > cld.targetDrop + cld.dropThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageDrop;
            this.layoutDependantStats.intensity += il.overAverageDrop;
            this.layoutDependantStats.nausea += nau.overAverageDrop;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageDrop;
            this.layoutDependantStats.intensity += il.onAverageDrop;
            this.layoutDependantStats.nausea += nau.onAverageDrop;
        }
        //Inversions
        if (inversions < cld.targetInversion - cld.inversionThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageInversion;
            this.layoutDependantStats.intensity += il.underAverageInversion;
            this.layoutDependantStats.nausea += nau.underAverageInversion;
        }
        else if (inversions > cld.targetInversion + cld.inversionThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageInversion;
            this.layoutDependantStats.intensity += il.overAverageInversion;
            this.layoutDependantStats.nausea += nau.overAverageInversion;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageInversion;
            this.layoutDependantStats.intensity += il.onAverageInversion;
            this.layoutDependantStats.nausea += nau.onAverageInversion;
        }
        //Banking
        if (param.averageBanking < cld.targetBank - cld.bankThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageBank;
            this.layoutDependantStats.intensity += il.underAverageBank;
            this.layoutDependantStats.nausea += nau.underAverageBank;
        }
        else if (param.averageBanking > cld.targetBank + cld.bankThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageBank;
            this.layoutDependantStats.intensity += il.overAverageBank;
            this.layoutDependantStats.nausea += nau.overAverageBank;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageBank;
            this.layoutDependantStats.intensity += il.onAverageBank;
            this.layoutDependantStats.nausea += nau.onAverageBank;
        }
        //Height
        if (Mathf.RoundToInt(param.averageHeight / 10f) < cld.targetHeight - cld.heightThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageHeight;
            this.layoutDependantStats.intensity += il.underAverageHeight;
            this.layoutDependantStats.nausea += nau.underAverageHeight;
        }
        else if (Mathf.RoundToInt(param.averageHeight / 10f) > cld.targetHeight + cld.heightThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageHeight;
            this.layoutDependantStats.intensity += il.overAverageHeight;
            this.layoutDependantStats.nausea += nau.overAverageHeight;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageHeight;
            this.layoutDependantStats.intensity += il.onAverageHeight;
            this.layoutDependantStats.nausea += nau.onAverageHeight;
        }
        //Speed
        if (param.averageSpeed < cld.targetSpeed - cld.speedThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageSpeed;
            this.layoutDependantStats.intensity += il.underAverageSpeed;
            this.layoutDependantStats.nausea += nau.underAverageSpeed;
        }
        else if (param.averageSpeed > cld.targetSpeed + cld.speedThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageSpeed;
            this.layoutDependantStats.intensity += il.overAverageSpeed;
            this.layoutDependantStats.nausea += nau.overAverageSpeed;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageSpeed;
            this.layoutDependantStats.intensity += il.onAverageSpeed;
            this.layoutDependantStats.nausea += nau.onAverageSpeed;
        }
        //Duration
        if (param.duration < cld.targetDuration - cld.durationThreshold)
        {
            this.layoutDependantStats.excitement += exc.underAverageDuration;
            this.layoutDependantStats.intensity += il.underAverageDuration;
            this.layoutDependantStats.nausea += nau.underAverageDuration;
        }
        else if (param.duration > cld.targetDuration + cld.durationThreshold)
        {
            this.layoutDependantStats.excitement += exc.overAverageDuration;
            this.layoutDependantStats.intensity += il.overAverageDuration;
            this.layoutDependantStats.nausea += nau.overAverageDuration;
        }
        else
        {
            this.layoutDependantStats.excitement += exc.onAverageDuration;
            this.layoutDependantStats.intensity += il.onAverageDuration;
            this.layoutDependantStats.nausea += nau.onAverageDuration;
        }
        // Only after all seven metrics are summed are the ride totals recombined.
        SetTotalExcitement();
        SetTotalIntensity();
        SetTotalNausea();

        // Starts at one train and adds one for each i while the length reaches the limitation's
        // minimum spacing times (i + 1), up to maximumNumberTrains. Example: spacing 100, maximum
        // 4, length 250: 200 passes and 300 and 400 fail, giving 2 trains.
        totalNumberOftrains = 1;
        for (int i = 1; i < cld.maximumNumberTrains; i++)
        {
            if (param.length >= cld.minDistanceBetweenTrains * (i + 1))
            {
                totalNumberOftrains++;
            }
        }
    }

    /// <summary>
    /// Rounded up, so 120.2 reports as 121.
    /// </summary>
    public int GetCoasterLength()
    {
        return Mathf.CeilToInt(this.TrackLayoutParameters.length);
    }

    /// <summary>
    /// Average speed rounded up to a whole number.
    /// </summary>
    public int GetCoasterSpeed()
    {
        return Mathf.CeilToInt(this.TrackLayoutParameters.averageSpeed);
    }

    /// <summary>
    /// Reports the maximum height, whereas the scoring uses the average height.
    /// </summary>
    public int GetCoasterHeight()
    {
        return Mathf.RoundToInt(this.TrackLayoutParameters.maxHeight);
    }

    public int GetCoasterAirTime()
    {
        return Mathf.RoundToInt(this.TrackLayoutParameters.airTime);
    }

    public int GetCoasterDropTime()
    {
        return this.TrackLayoutParameters.drops;
    }

    /// <summary>
    /// Either mesh may be unassigned; each is toggled only when present.
    /// </summary>
    public void EnableTrackVisuals(bool enable)
    {
        if (trackMesh != null)
            trackMesh.enabled = enable;
        if (supportMesh != null)
            supportMesh.enabled = enable;
    }

    /// <summary>
    /// The same material goes onto both the track and support renderers, skipping any that are
    /// unassigned.
    /// </summary>
    public void ChangeTrackVisualMaterial(Material mat)
    {
        if (trackMesh != null)
            trackMesh.material = mat;
        if (supportMesh != null)
            supportMesh.material = mat;
    }
}
