/*
 * Blueprint coaster card data whose stats come from a saved blueprint layout.
 * ComputeBlueprintStats finds the BYO coaster of the same type and loads the saved blueprint. It
 * folds the blueprint's special inserts and modifiers into the recipe, then writes the summed
 * stats to this card and to the save data. A name without "Custom" marks a premade blueprint, and
 * the static helpers recompute the custom blueprint of a type.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

[System.Serializable]
public class BlueprintCoasterData : BaseCoasterData
{
    /// <summary>
    /// These caches are not stored with the card; ComputeBlueprintStats fills them, and
    /// CanDropBlueprintCard may also fill the length and save data.
    /// </summary>
    [NonSerialized]
    private BYOCoasterData coasterBYO;
    [NonSerialized]
    private Dictionary<CoasterSpecialInsertData, int> specialInserts;
    [NonSerialized]
    private CoasterStationModifierData stationModifier;
    [NonSerialized]
    private CoasterTrainModifierData trainModifier;
    [NonSerialized]
    private float blueprintLength = 0;
    [NonSerialized]
    private CoasterSaveData coasterSaveData = null;

    public BlueprintCoasterData() { }


    public BYOCoasterData CoasterBYO { get { return coasterBYO; } }
    public Dictionary<CoasterSpecialInsertData, int> SpecialInserts { get { return specialInserts; } }
    public CoasterStationModifierData StationModifier { get { return stationModifier; } }
    public CoasterTrainModifierData TrainModifier { get { return trainModifier; } }
    public float BlueprintLength { get { return blueprintLength; } }
    public CoasterSaveData CoasterSaveData { get { return coasterSaveData; } }

    public void ComputeBlueprintStats(bool isChangingRecipe = false)
    {
        // The recipe must exist before the inserts and modifiers below are added to it.
        if (recipe == null)
        {
        ComputeRecipe();
        }

        // Takes the first BYO coaster with a matching type; if none matches, coasterBYO keeps its
        // previous value.
        List<BYOCoasterData> byos = CardDatabase.BYOCoasterDatabase;
        if (byos != null)
        {
            for(int i = 0, c = byos.Count; i < c; i++)
            { 
	            BYOCoasterData b = byos[i];
	            if (b.coasterType == this.coasterType)
	            {
	                this.coasterBYO = b;
	                break;
	            }
            }
        }



        // The save data is loaded once and then cached, and isChangingRecipe forces a reload.
        if (coasterSaveData == null || isChangingRecipe)
        {
            coasterSaveData = SaveManager.LoadCoasterBlueprintData(this);
            if (coasterSaveData != null)
            {
                if (coasterSaveData.specialtyPieces != null)
                {
                    // Pieces are counted by card, so three pieces with the same identification
                    // name give one entry with count 3.
                    specialInserts = new Dictionary<CoasterSpecialInsertData, int>();
                    for (int i = 0, c = coasterSaveData.specialtyPieces.Length; i < c; i++)
                    {

                        CoasterSpecialInsertData csid = CardDatabase.GetCardByIdentificationName(coasterSaveData.specialtyPieces[i].identificationName) as CoasterSpecialInsertData;
                        if (specialInserts.ContainsKey(csid))
                        {
                            specialInserts[csid] += 1;
                        }
                        else
                        {
                            specialInserts.Add(csid, 1);
                        }
                    }

                    // Inserts are merged only into a non-empty recipe, and a card already present
                    // keeps its count.
                    if (recipe.Count > 0)
                    {
                        foreach (var insert in specialInserts)
                        {
                            BaseCardData card = insert.Key;
                            if (!recipe.ContainsKey(card))
                            {
                                int c = insert.Value;
                                recipe.Add(card, c);
                            }
                        }
                    }
                }
                // Each modifier is resolved from its saved identification name and joins the
                // recipe with count 1 if found and not already present.
                stationModifier = CardDatabase.GetCardByIdentificationName(coasterSaveData.coasterStationModifierDataIDName) as CoasterStationModifierData;
                if (stationModifier != null)
                {
                    if (!recipe.ContainsKey(stationModifier))
                    {
                        recipe.Add(stationModifier, 1);
                    }
                }
                trainModifier = CardDatabase.GetCardByIdentificationName(coasterSaveData.coasterTrainModifierDataIDName) as CoasterTrainModifierData;
                if (this.trainModifier != null)
                {
                    if (!recipe.ContainsKey(trainModifier))
                    {
                        this.recipe.Add(trainModifier, 1);
                    }
                }

                blueprintLength = coasterSaveData.lenght;
            }
        }

        if (coasterSaveData != null)
        {
            int result;
            // Storage is the station's value at its level plus the station modifier's bonus at its
            // own level, e.g. 40 + 10 = 50, and is mirrored into the save data.
            Station.Storage(Station.GetLevel(), out result);

            storageTotal = result;

            if (stationModifier != null)
            {
                stationModifier.GetBonusStorage(stationModifier.GetLevel(), out result);
                storageTotal += result;
            }

            coasterSaveData.storage = storageTotal;

            // Capacity follows the same pattern with the train and train modifier; durability
            // comes from the chain and brake card alone.
            Train.MaxCapacity(Train.GetLevel(), out result);

            maxCapacityTotal = result;
            if (this.trainModifier != null)
            {
                this.trainModifier.GetBonusMaxCapacity(this.trainModifier.GetLevel(), out result);
                maxCapacityTotal += result;
            }
            coasterSaveData.maxCapacity = maxCapacityTotal;

            ChainAndBreak.Durability(ChainAndBreak.GetLevel(), out result);

            durabilityTotal = result;

            CoasterBaseSetData coasterBaseSetData = coasterBYO.BaseSet;
            int level = coasterBaseSetData.GetLevel();
            coasterBaseSetData.Excitement(level, out result);
            // Each ride stat is the saved layout value plus the BYO base set's value at its level,
            // and inserts then add value times count, e.g. 20 + 5 + 3×2 = 31 for two inserts worth
            // 3.
            excitementTotal = coasterSaveData.excitementLayout + result;
            coasterBaseSetData.Intensity(level, out result);
            intensityTotal = coasterSaveData.intensityLayout + result;
            coasterBaseSetData.Nausea(level, out result);
            nauseaTotal = coasterSaveData.nauseaLayout + result;
            if (specialInserts != null && specialInserts.Count > 0)
            {
                foreach (var insert in specialInserts)
                {
                    CoasterSpecialInsertData csid = insert.Key;
                    int sic = insert.Value;
                    level = csid.GetLevel();
                    csid.Excitement(level, out result);
                    excitementTotal += result * sic;
                    csid.Intensity(level, out result);
                    intensityTotal += result * sic;
                    csid.Nausea(level, out result);
                    nauseaTotal += result * sic;
                }
            }
            coasterSaveData.excitement = excitementTotal;
            coasterSaveData.intensity = intensityTotal;
            coasterSaveData.nausea = nauseaTotal;
        }
        // Runs even when no save data was found, so the selection view reorders its cards the next
        // time.
        ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
    }

    /// <summary>
    /// Reloads and recomputes the custom blueprint of the given type, and does nothing when there
    /// is none.
    /// </summary>
    public static void ComputeCustomRecipe(CoasterTypeEnum coasterType)
    {

        BlueprintCoasterData coasterBlueprintData = GetCustomBlueprintCoasterData(coasterType);
        if (coasterBlueprintData != null)
        {
            coasterBlueprintData.ComputeBlueprintStats(true);
        }
    }
    public static BlueprintCoasterData GetCustomBlueprintCoasterData(CoasterTypeEnum coasterType)
    {
        List<BlueprintCoasterData> blueprints = CardDatabase.BlueprintCoasterDatabase;
        if (blueprints != null)
        {
            for(int i = 0, c= blueprints.Count; i < c; i++)
            { 
	            BlueprintCoasterData b = blueprints[i];
	            // Returns the first blueprint of the type whose name contains "Custom", or null.
	            if (b.coasterType == coasterType && !b.IsPremadeCoaster())
	            {
	                return b;
	            }
            }
        }
        return null;
    }

    /// <summary>
    /// Only premade blueprints can be dropped, and only when the base set is unlocked or owned and
    /// its level reaches the level needed for this blueprint's length.
    /// </summary>
    public bool CanDropBlueprintCard()
    {
        if (IsPremadeCoaster() == false)
        {
            return false;
        }
        // A zero length is read lazily from the save data, which is loaded first if needed.
        if (this.blueprintLength == 0)
        {
            if (this.coasterSaveData == null)
            {
                this.coasterSaveData = SaveManager.LoadCoasterBlueprintData(this);
            }
            if (this.coasterSaveData != null)
            {
                this.blueprintLength = coasterSaveData.lenght;
            }
        }

        if (BaseSet.IsUnlocked() == false && BaseSet.IsCardOwned() == false)
        {
            return false;
        }


        int neededLevel = BaseSet.LevelRequiredForLength(this.blueprintLength, MaxLength, BaseSet.GetLevel());
        if (BaseSet.GetLevel() < neededLevel)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Premade means the identification name does not contain "Custom", compared case-sensitively.
    /// </summary>
    public bool IsPremadeCoaster()
    {
        return !identificationName.Contains(CUSTOM);
    }
    private static readonly string CUSTOM = "Custom";

}
