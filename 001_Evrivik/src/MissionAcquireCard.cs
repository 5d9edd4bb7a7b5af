/*
 * Counts cards the player acquires toward a target, optionally only cards of one rarity or of the
 * currently active season. Generate stores the chosen filter string in param and, except for
 * tutorial or start missions, rolls the target objective1 from the table's bounds scaled by the
 * objective ratio and player level. HandleEvent looks up each reported card by name and adds the
 * reported amount to counter1 when the card passes the filter, then checks, refreshes and saves
 * the mission. GetDisplayName maps param back to the localization key at the same index, so
 * paramArray and locArray must keep matching order.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using UnityEngine;

/// <summary>
/// Special case for a mission objective where the card can be special. (only card or specific card rarity)
/// </summary>
public class MissionAcquireCard : MissionObjective, IEventObserver
{
    // Order must respect normal convention
    protected static readonly string[] paramArray =
    {
        Any,
        "Common",
        "Rare",
        "Epic",
        "Vltine",
        "Easter",
        "Summer",
        "Xmas",
        "Barbie",
        "Hlwn"
    };

    // Order must respect paramArray order
    protected static readonly string[] locArray =
    {
        "mission__acquire__card",
        "mission__acquire__common_card",
        "mission__acquire__rare_card",
        "mission__acquire__epic_card",
        "mission__acquire__valentine",
        "mission__acquire__easter",
        "mission__acquire__summer",
        "mission__acquire__xmas",
        "mission__acquire__barbie",
        "mission__acquire__halloween"
    };

    /// <summary>
    /// Entries of paramArray before this index (Any and the three rarities) are always offered;
    /// entries from it onward are seasonal and offered only when they match the active season.
    /// </summary>
    private const int seasonIndex = 4;

    public override void Generate()
    {
        // Tutorial or start missions always count any card, and no amount is rolled, so objective1
        // keeps whatever value it already has.
        if (mission.missionTable.tutoOrStart)
        {
            param = paramArray[0];
        }
        else
        {
            // Default params for this mission will be regular card first and next seasonal card (if at season time)
            List<string> options = new List<string>();

            for (int i = 0; i < seasonIndex; ++i)
            {
                options.Add(paramArray[i]);
            }

            // The season enum's name is compared verbatim with the seasonal entries, so those
            // strings must spell the enum names exactly; if none matches, only the four regular
            // options remain.
            string seasonalString = SeasonalManager.Instance.SeasonEnum.ToString();

            if (!string.IsNullOrEmpty(seasonalString))
            {
                // At most one seasonal option is added because of the break, so the pool holds
                // five entries during a matching season and four otherwise.
                for (int i = seasonIndex, j = paramArray.Length; i < j; ++i)
                {
                    if (seasonalString == paramArray[i])
                    {
                        options.Add(paramArray[i]);
                        break;
                    }
                }
            }

            param = options[RandomNumberGenerator.Instance.Range(0, options.Count)];

            // Worked example: ratio 1, minObjective1 10, maxObjective1 20 and scale 1.5 give a
            // random float between 15 and 30, which CeilToInt rounds up, so 17.2 becomes a target
            // of 18.
            float minObjective1 = GetObjectiveRatio() * mission.missionTable.minObjective1;
            float maxObjective1 = GetObjectiveRatio() * mission.missionTable.maxObjective1;

            // The multiplier comes from a temporary CardPack flagged for player-level scaling and
            // is applied to both bounds before the roll.
            float scale = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(new CardPack() { pLevelScale = true }, -1);
            int amount = Mathf.CeilToInt(RandomNumberGenerator.Instance.Range(minObjective1 * scale, maxObjective1 * scale));
            objective1 = (ulong)amount;
        }
    }

    /// <summary>
    /// Filters run in order: mission state, objective type, optional setSpecific card name, card
    /// lookup, then the param match; only an event passing all of them raises the counter.
    /// </summary>
    public override void HandleEvent(IComparable gameEvent, object data)
    {
        // No updates while touring or mission is closed/completed (recently loaded)
        if (SystemManager.IsVisitingFriendPark() ||
            mission.state == MissionState.Closed ||
            mission.state == MissionState.Resolved)
            return;

        if (gameEvent is ObjectiveEnum)
        {
            ObjectiveEnum gameObjective = (ObjectiveEnum)gameEvent;

            // Observer is registered with its base type or extended type.
            if (gameObjective == mission.missionTable.objective || (action != 0 && gameObjective == action))
            {
                // Incoming event data should be an int positive amount that is added to the counter.
                ulong amount = (ulong)((object[])data)[0];
                // Index 1 of the payload is the card's identification name; like the amount above
                // it, it is cast directly, so a payload that is not an object array holding a
                // boxed ulong and a string throws.
                string specific = (string)((object[])data)[1];

                // An empty setSpecific accepts any card; otherwise only the card with exactly that
                // name counts.
                if (string.IsNullOrEmpty(mission.missionTable.setSpecific) || mission.missionTable.setSpecific == specific)
                {
                    // A name the database does not know yields null, and the event is then
                    // ignored.
                    BaseCardData card = CardDatabase.GetCardByIdentificationName(specific);

                    if (card != null)
                    {
                        // param is tested against both the rarity and the seasonal enum names, so
                        // "Rare" matches any rare card whatever its season, and "Xmas" matches any
                        // seasonal card of that season whatever its rarity.
                        if (param == Any || card.cardRarity.ToString() == param || card.seasonal.ToString() == param)
                        {
                            // The objective is checked against the new count before the UI is
                            // refreshed and the mission is saved, so a completion reached by this
                            // event is shown and persisted in the same pass.
                            SetCounter1(counter1 + amount);

                            mission.CheckObjective();
                            MissionManager.Instance.Refresh();
                            MissionManager.Instance.SaveMission();
                        }
                    }
                }
            }
        }
    }

    public override string GetDisplayName()
    {
        // This mission structure is not used during the tutorial.
        if (mission.missionTable.tutoOrStart)
        {
            return base.GetDisplayName();
        }

        // The index of param is reused in locArray; for example "Epic" sits at index 3 and selects
        // "mission__acquire__epic_card", into which the formatted target is inserted.
        for (int i = 0, j = paramArray.Length; i < j; ++i)
        {
            if (paramArray[i] == param)
            {
                Localization loc = Localization.Instance;

                string valNumber = loc.StringFormatGameCurrency(objective1, false);
                string localizedString = string.Format(GetLocalizedString(locArray[i]), valNumber);

                return DisplayTag(localizedString);
            }
        }

        // If param matches no entry, the raw mission id is shown instead of a localized text.
        return mission.missionId;
    }
}
