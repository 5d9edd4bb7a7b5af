/*
 * Builds the stat rows of a card. Initialize rewinds the current rows' animations and calls
 * AddStats, which empties every column, picks stats by the runtime type of bigCard.entity, and
 * adds each one through AddStatItem and AddStatItemPrefab as a StatItem prefab in column 0 or 1.
 * Each row carries the value at the shown level and, where there is one, the next-level value.
 * Columns left without rows are hidden. ShowStatsAnim hides the rows' graphics and starts a
 * coroutine that reveals them one at a time with animation and sound.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;

public class CardStatsUI : MonoBehaviour {
    [SerializeField]
    protected BigCardUI bigCard = null;
    [SerializeField]
    protected GameObject[] statListContents = null;
    [SerializeField]
    private GameObject statItem = null;

    /// <summary>
    /// These names are passed to each StatItem, and AddStatItem compares them with string_Nausea
    /// and string_LengthBonus to decide which zero values still show.
    /// </summary>
    protected static readonly string string_Intensity = "Intensity";
    protected static readonly string string_Excitement = "Excitement";
    protected static readonly string string_Nausea = "Nausea";
    private static readonly string string_Fun = string.Empty;
    private static readonly string string_Food = "Food";
    private static readonly string string_Hygiene = "Hygiene";
    private static readonly string string_DecorationBonus = "DecorationBonus";
    private static readonly string string_Range = "Range";
    private static readonly string string_LengthBonus = "LengthBonus";
    private static readonly string string_MaxLength = "MaxLength";
    protected static readonly string string_MaxLoad = "MaxLoad";
    private static readonly string string_BonusStorage = "BonusStorage";
    private static readonly string string_BonusLoad = "BonusLoad";
    protected static readonly string string_MaxStorage = "MaxStorage";
    protected static readonly string string_Durability = "Durability";
    private static readonly string string_DurabilityBonus = "DurabilityBonus";
    private static readonly string string_DoubleHeartBonus = "DoubleHeartBonus";
    private static readonly string string_RevenueBonus = "RevenueBonus";

    /// <summary>
    /// Animator state names used by the entry animation and by the reset.
    /// </summary>
    private static readonly string Empty = "Empty";
    private static readonly string anim_statItem_Entry = "anim_statItem_Entry";
    private static readonly string anim_ParkEntityInfoView_Entry = "anim_ParkEntityInfoView_Entry";


    /// <summary>
    /// Cleared the first time the entry animation runs, so a later rebuild on the same component
    /// shows its rows without it.
    /// </summary>
    private bool statsAnimStart = true;

    /// <summary>
    /// One flag per entry of statListContents, set when a row lands in that column; AddStats reads
    /// it at the end to hide empty columns.
    /// </summary>
    private bool[] columnUsed;

    public virtual void Initialize(BaseCardData entityData, int showLevel = 0, bool isOpeningCard = false, bool afterAnim = false) {
        // A destroyed component compares equal to null in Unity, so a late call returns here.
        if (this == null) {
            return;
        }

        // The rewind runs only while this component is enabled and its object active.
        if (enabled && gameObject.activeSelf) {
            ShowStatsAnimReset();
        }
        AddStats(showLevel);
    }
    /// <summary>
    /// Yields a stat's value for a level and returns whether one exists; AddStatItem calls it with
    /// level and level + 1 to get the current and next values.
    /// </summary>
    private delegate bool GetParam<T>(int level, out T value);

    private void AddStats(int showLevel = 0) {
        var data = bigCard.entity;
        // With no entity on bigCard nothing is rebuilt, and the columns keep their old rows.
        if (data == null) return;

        // 0 means the owned card's level, or level 1 for a card not owned; e.g. an owned card at
        // level 4 shows level-4 values with level-5 as next.
        if (showLevel == 0) {
            showLevel = 1;
            if (bigCard.ownedCard != null) {
                showLevel = bigCard.ownedCard.Level;
            }
        }

        // DestroyImmediate removes the old rows at once, so child counts read later in this frame
        // by ShowStatsAnim and the coroutine see only the new rows; Destroy would keep them until
        // the end of the frame.
        for (int index = 0, length = statListContents.Length; index < length; index++) {
            for (int i = statListContents[index].transform.childCount - 1; i >= 0; i--) {
                DestroyImmediate(statListContents[index].transform.GetChild(i).gameObject);
            }
        }
        // Recreated on every rebuild, so a column counts as used only for this card's rows.
        columnUsed = new bool[statListContents.Length];

        // In each chain only the first type that matches adds a row, so one entity gets at most
        // one Intensity row; coaster data passes its plain value as both current and next.
        if (data is RideData) {
            AddStatItem<int>(string_Intensity, ((RideData)data).Intensity, showLevel, 0);
        } else if (data is CoasterBaseSetData) {
            AddStatItem<int>(string_Intensity, ((CoasterBaseSetData)data).Intensity, showLevel, 0);
        } else if (data is CoasterSpecialInsertData) {
            AddStatItem<int>(string_Intensity, ((CoasterSpecialInsertData)data).Intensity, showLevel, 0);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_Intensity, ((BaseCoasterData)data).Intensity, ((BaseCoasterData)data).Intensity, showLevel, 0);
        }

        if (data is RideData) {
            AddStatItem<int>(string_Excitement, ((RideData)data).Excitement, showLevel, 0);
        } else if (data is CoasterBaseSetData) {
            AddStatItem<int>(string_Excitement, ((CoasterBaseSetData)data).Excitement, showLevel, 0);
        } else if (data is CoasterSpecialInsertData) {
            AddStatItem<int>(string_Excitement, ((CoasterSpecialInsertData)data).Excitement, showLevel, 0);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_Excitement, ((BaseCoasterData)data).Excitement, ((BaseCoasterData)data).Excitement, showLevel, 0);
        }

        if (data is RideData) {
            AddStatItem<int>(string_Nausea, ((RideData)data).Nausea, showLevel, 0);
        } else if (data is CoasterBaseSetData) {
            AddStatItem<int>(string_Nausea, ((CoasterBaseSetData)data).Nausea, showLevel, 0);
        } else if (data is CoasterSpecialInsertData) {
            AddStatItem<int>(string_Nausea, ((CoasterSpecialInsertData)data).Nausea, showLevel, 0);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_Nausea, ((BaseCoasterData)data).Nausea, ((BaseCoasterData)data).Nausea, showLevel, 0);
        }

        if (data is ShopData) {
            AddStatItem<int>(string_Fun, ((ShopData)data).Fun, showLevel, 0);
        }

        if (data is RestoData) {
            AddStatItem<int>(string_Food, ((RestoData)data).Food, showLevel, 0);

            if (ParkEntityIdentityHelper.IsParkEntityDataFoodCourt(data)) {
                AddStatItem<int>(string_Range, ((RestoData)data).Range, showLevel, 0);
            }

            // A row with a null getter is still added, with value 0, and its stat name alone sets
            // what it shows, as for Collector and SecurityGuard below.
            if (data.identificationName == CardDatabase.Resto_Foodgod_Foodcourt) {
                AddStatItem<int>("FoodGod", null, showLevel, 1);
            }
        }
        if (data is RestoData) {
            AddStatItem<int>(string_Hygiene, ((RestoData)data).Hygiene, showLevel, 0);
        } else if (data is BathroomData) {
            AddStatItem<int>(string_Hygiene, ((BathroomData)data).Hygiene, showLevel, 0);
        }
        if (data is PropData) {
            AddStatItem<int>(string_DecorationBonus, ((PropData)data).Decoration, showLevel, 0);
        }

        // Range comes from whichever of these types matches first.
        if (data is PropData) {
            AddStatItem<int>(string_Range, ((PropData)data).Range, showLevel, 0);
        } else if (data is InfoBoothData) {
            AddStatItem<int>(string_Range, ((InfoBoothData)data).Range, showLevel, 0);
        } else if (data is MaintenanceData) {
            AddStatItem<int>(string_Range, ((MaintenanceData)data).Range, showLevel, 0);
        } else if (data is JanitorBoothData) {
            AddStatItem<int>(string_Range, ((JanitorBoothData)data).Range, showLevel, 0);
        } else if (data is SecurityGuardBoothData) {
            AddStatItem<int>(string_Range, ((SecurityGuardBoothData)data).Range, showLevel, 0);
        } else if (data is BathroomData) {
            AddStatItem<int>(string_Range, ((BathroomData)data).Range, showLevel, 0);
        } else if (data is EntertainerData) {
            AddStatItem<int>(string_Range, ((EntertainerData)data).Range, showLevel, 0);
        } else if (data is CollectorBoothData) {
            AddStatItem<int>(string_Range, ((CollectorBoothData)data).Range, showLevel, 0);
            AddStatItem<int>("Collector", null, showLevel, 1);
        }

        if (data is CoasterBaseSetData) {
            AddStatItem<int>(string_LengthBonus, ((CoasterBaseSetData)data).LengthBonus, showLevel, 0);
        }
        if (data is BaseCoasterData) {
            AddStatItemPrefab(string_MaxLength, ((BaseCoasterData)data).MaxLength, ((BaseCoasterData)data).MaxLength, showLevel, 0);
        }

        // Capacity, storage, durability and bonus stats go to column 1 and the rest to column 0;
        // AddStatItemPrefab clamps column 1 into column 0 when only one column exists.
        if (data is CollectiblePEData) {
            AddStatItem<int>(string_MaxLoad, ((CollectiblePEData)data).MaxCapacity, showLevel, 1);
        } else if (data is BathroomData) {
            AddStatItem<int>(string_MaxLoad, ((BathroomData)data).MaxCapacity, showLevel, 1);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_MaxLoad, ((BaseCoasterData)data).MaxCapacity, ((BaseCoasterData)data).MaxCapacity, showLevel, 1);
        } else if (data is CoasterTrainData) {
            AddStatItem<int>(string_MaxLoad, ((CoasterTrainData)data).MaxCapacity, showLevel, 1);
        }
        if (data is CoasterTrainModifierData) {
            AddStatItem<int>(string_BonusLoad, ((CoasterTrainModifierData)data).GetBonusMaxCapacity, showLevel, 1);
        }

        if (data is CollectiblePEData) {
            AddStatItem<int>(string_MaxStorage, ((CollectiblePEData)data).Storage, showLevel, 1);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_MaxStorage, ((BaseCoasterData)data).Storage, ((BaseCoasterData)data).Storage, showLevel, 1);
        }
        if (data is CoasterStationModifierData) {
            AddStatItem<int>(string_BonusStorage, ((CoasterStationModifierData)data).GetBonusStorage, showLevel, 1);
        }

        // The trailing true marks durability values as day-hour values for StatItem.
        if (data is RideData) {
            AddStatItem<int>(string_Durability, ((RideData)data).Durability, showLevel, 1, true);
        } else if (data is CoasterChainAndBreakData) {
            AddStatItem<int>(string_Durability, ((CoasterChainAndBreakData)data).Durability, showLevel, 1, true);
        } else if (data is BaseCoasterData) {
            AddStatItemPrefab(string_Durability, ((BaseCoasterData)data).Durability, ((BaseCoasterData)data).Durability, showLevel, 1, true);
        }
        if (data is MaintenanceData) {
            AddStatItem<int>(string_DurabilityBonus, ((MaintenanceData)data).DurabilityBonus, showLevel, 1, true);
        }

        if (data is GiftTreePropData) {
            AddStatItem<int>(string_RevenueBonus, ((GiftTreePropData)data).RevenueBonus, showLevel, 1);
        }

        if (data is SecurityGuardBoothData) {
            AddStatItem<int>("SecurityGuard", null, showLevel, 1);
        }
        if (data is LoveBirdShopData) {
            AddStatItem<int>("LoveBirdShop", ((LoveBirdShopData)data).DoubleHeartBonus, showLevel, 0);
        }

        // The object toggled is two levels above each column, so a column with no rows hides its
        // whole panel.
        for (int index = 0, length = statListContents.Length; index < length; index++) {
            statListContents[index].transform.parent.parent.gameObject.SetActive(columnUsed[index]);
        }

        if (showLevel == 0) {
            ShowStatsAnim();
        }
    }

    /// <summary>
    /// T must be int or float, because any other type makes the unboxing cast throw. A null getter,
    /// or one that reports no value, still adds a row with value 0; otherwise a row is added only
    /// when the value is nonzero or forced.
    /// </summary>
    private void AddStatItem<T>(string statName, GetParam<T> getParam, int level, int column, bool isDayHour = false) {
        if (statListContents.Length > 0) {
            T value;
            float fvalue = 0f;
            if (getParam != null && getParam(level, out value)) {
                if (typeof(T) == typeof(int)) {
                    fvalue = (int)(object)value;
                } else {
                    fvalue = (float)(object)value;
                }
                bool forceDisplay = false;
                // Nausea on FlatRide, BYO, Blueprint and Station cards, and LengthBonus on base
                // sets, are shown even at 0; every other zero stat gets no row.
                if (statName == string_Nausea) {
                    if (bigCard.entity.cardType == CardTypeEnum.FlatRide
                      || bigCard.entity.cardType == CardTypeEnum.BYO
                      || bigCard.entity.cardType == CardTypeEnum.Blueprint
                      || bigCard.entity.cardType == CardTypeEnum.Station) {
                        forceDisplay = true;
                    }
                }
                if (statName == string_LengthBonus && bigCard.entity is CoasterBaseSetData) {
                    forceDisplay = true;
                }
                if (fvalue != 0 || forceDisplay) {
                    T nextValue;
                    float fnextValue = 0f;
                    // If no next level exists the next value stays 0, which AddStatItemPrefab then
                    // leaves unset on the row.
                    if (getParam(level + 1, out nextValue)) {
                        if (typeof(T) == typeof(int)) {
                            fnextValue = (int)(object)nextValue;
                        } else {
                            fnextValue = (float)(object)nextValue;
                        }
                    }
                    AddStatItemPrefab(statName, fvalue, fnextValue, level, column, isDayHour);
                }
            } else {
                AddStatItemPrefab(statName, fvalue, 0, level, column, isDayHour);
            }
        }
    }

    /// <summary>
    /// Instantiates one StatItem under the chosen column, marks the column used, and fills its
    /// values before Refresh.
    /// </summary>
    protected void AddStatItemPrefab(string statName, float fvalue, float fnextValue, int level, int column, bool isDayHour = false) {
        if (statListContents.Length > 0) {
            // Clamps to the last column; e.g. column 1 with a single column goes to column 0.
            column = Mathf.Min(column, statListContents.Length - 1);
            GameObject newStatsItem = Instantiate(statItem);
            newStatsItem.transform.SetParent(statListContents[column].transform, false);
            columnUsed[column] = true;

            StatItem newStatsItem_StatItem = newStatsItem.GetComponent<StatItem>();
            newStatsItem_StatItem.statName = statName;
            newStatsItem_StatItem.fvalue = fvalue;
            // Coaster rows, and owned cards at or past the level count, get next equal to current;
            // otherwise a positive next value is copied and a zero leaves the prefab's value.
            // Example: owned card at level 5 of 5 with fvalue 30 gives fnextValue 30.
            if (bigCard.entity is BaseCoasterData) {
                newStatsItem_StatItem.fnextValue = fvalue;
            } else if (fnextValue > 0) {
                newStatsItem_StatItem.fnextValue = fnextValue;
            }
            if (bigCard.ownedCard != null && level >= bigCard.entity.GetLevelAmount()) {
                newStatsItem_StatItem.fnextValue = fvalue;
            }
            newStatsItem_StatItem.level = level;
            newStatsItem_StatItem.isDayHour = isDayHour;
            newStatsItem_StatItem.Refresh(true);
        }
    }

    /// <summary>
    /// Runs at most once per component and only while it is enabled and active; every Image and
    /// Text in the rows is hidden so the coroutine can reveal them in order.
    /// </summary>
    private void ShowStatsAnim() {
        if (statListContents.Length > 0 && statsAnimStart && enabled && gameObject.activeSelf) {
            statsAnimStart = false;
            for (int index = 0, length = statListContents.Length; index < length; index++) {
                for (int i = 0, iLength = statListContents[index].transform.childCount; i < iLength; i++) {
                    var item = statListContents[index].transform.GetChild(i).GetComponent<StatItem>();
                    Image[] imgs = item.GetComponentsInChildren<Image>();
                    for (int imgi = 0, imgiLength = imgs.Length; imgi < imgiLength; imgi++) {
                        imgs[imgi].enabled = false;
                    }
                    Text[] txts = item.GetComponentsInChildren<Text>();
                    for (int txti = 0, txtiLength = txts.Length; txti < txtiLength; txti++) {
                        txts[txti].enabled = false;
                    }
                }
            }
            StartCoroutine(ShowStatsAnimStart());
        }
    }

    /// <summary>
    /// Plays the view's entry animation if an Animator is present, then reveals rows column by
    /// column, each with its entry animation and a pop-in sound; each row needs a StatItem and an
    /// Animator.
    /// </summary>
    private IEnumerator ShowStatsAnimStart() {
        if (statListContents.Length > 0) {
            if (GetComponent<Animator>() != null) {
                GetComponent<Animator>().Play(anim_ParkEntityInfoView_Entry);
            }

            // One WaitForSeconds is reused for every row, so rows appear 0.1 seconds apart.
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.1f);
            for (int index = 0, length = statListContents.Length; index < length; index++) {
                for (int i = 0, iLength = statListContents[index].transform.childCount; i < iLength; i++) {
                    var item = statListContents[index].transform.GetChild(i).GetComponent<StatItem>();
                    Image[] imgs = item.GetComponentsInChildren<Image>();
                    for (int imgi = 0, imgiLength = imgs.Length; imgi < imgiLength; imgi++) {
                        imgs[imgi].enabled = true;
                    }
                    Text[] txts = item.GetComponentsInChildren<Text>();
                    for (int txti = 0, txtiLength = txts.Length; txti < txtiLength; txti++) {
                        txts[txti].enabled = true;
                    }
                    item.GetComponent<Animator>().Play(anim_statItem_Entry);
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1.0f);

                    yield return waitForSecondsInstance;
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Sets each existing row's Animator to the Empty state; each row needs an Animator.
    /// </summary>
    private void ShowStatsAnimReset() {
        if (statListContents.Length > 0) {
            for (int index = 0, length = statListContents.Length; index < length; index++) {
                for (int i = 0, iLength = statListContents[index].transform.childCount; i < iLength; i++) {
                    var item = statListContents[index].transform.GetChild(i).GetComponent<StatItem>();
                    item.GetComponent<Animator>().Play(Empty);
                }
            }
        }
    }
}
