/*
 * Builds a card pack's contents from an editor-defined template and then credits those cards to
 * the player when the pack is opened. The static members hold the loaded pack templates and shared
 * rarity multiplier arrays, and each instance holds the cards it generated. Generate starts
 * DelayGenerate, which fills the pack in fixed priority order: not-owned cards, forced rarities,
 * forced card types, colors, specific card ids, then weighted filler. It ends by adjusting common,
 * rare and epic counts so the total matches the target. OpenPack then moves the generated amounts
 * into the card inventory, saves, and dispatches mission events over later frames.
 */
using Copper.Utils;

using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using UnityEngine;

namespace Evrivik.RCTM.Cardulum
{
  [Serializable]
  public class CardPack
  {
    #region Multipliers for multiple card rarity
    /// <summary>
    /// Positions in the rarity multiplier arrays, which are indexed by the integer value of
    /// CardRarityEnum, so these positions must match that enum's numbering; slots 0 and 5 always
    /// hold 1.
    /// </summary>
    private const int CARD_RARITY_COMMON_INDEX    = 1;
    private const int CARD_RARITY_RARE_INDEX      = 4;
    private const int CARD_RARITY_EPIC_INDEX      = 2;
    private const int CARD_RARITY_LEGENDARY_INDEX = 3;
    private const int CARD_RARITY_INDEX_COUNT     = 6;
    #endregion

    #region Other private statics
    private static readonly string PACK_COLORS       = "Pack_Colors";
    private static readonly string PACK_COLORS_50OFF = "Pack_Colors_50Off";

    /// <summary>
    /// Compared against the player's level in DelayGenerate; the level-scaled multipliers are
    /// recomputed only when the two differ.
    /// </summary>
    [NonSerialized]
    private static int lastCalculatedLevel = -1;

    /// <summary>
    /// Shared by every pack: set when level-scaled multipliers are recomputed, and read again in
    /// the filler step to scale the pack total.
    /// </summary>
    [NonSerialized]
    private static float levelMultiplier = 1f;
    #endregion

    /// <summary>
    /// Template this pack was generated from, or the matching database entry after deserialization.
    /// </summary>
    [NonSerialized]
    public CardPack cardPackData;

    /// <summary>
    /// Filled by LoadCardPackDatabase; the dictionary maps identificationName to the same CardPack
    /// objects as the list.
    /// </summary>
    [NonSerialized]
    public static List<CardPack> cardPackDatabase;
    [NonSerialized]
    public static Dictionary<string, CardPack> cardPackDictionary;

    /// <summary>
    /// Static arrays shared by all packs and overwritten in place on later generations, so a pack
    /// keeps a reference to whichever values were written last.
    /// </summary>
    [NonSerialized]
    private static int[] rarityMultipliersWithLevelScaling;
    [NonSerialized]
    private static int[] rarityMultipliersWithoutLevelScaling;

    /// <summary>
    /// Kept parallel to cardsId: index k in both lists describes the same card, and AddCard and
    /// RemoveCardsOfRarity update them together.
    /// </summary>
    [NonSerialized]
    private List<Card> cards;
    [NonSerialized]
    private List<string> cardsId;
    /// <summary>
    /// Sum of every card's amount, kept in step by AddCard, IncreaseCardsOfRarity and
    /// RemoveCardsOfRarity rather than recounted.
    /// </summary>
    [NonSerialized]
    private int totalCards;

    [NonSerialized]
    public bool delayedOpen;
    [NonSerialized]
    public ulong totalConvertedCoins;

    [NonSerialized]
    public bool adminPack;

    [NonSerialized]
    public IEnumerator generateCoroutine;
    [NonSerialized]
    public bool generated;
    [NonSerialized]
    public bool delayed;
    /// <summary>
    /// Not-owned draws that found no card; the filler step adds this count to its iteration budget
    /// so those slots can still be filled.
    /// </summary>
    [NonSerialized]
    public int remainingNotOwn;

    public CardPack()
    {
      cards = new List<Card>();
      cardsId = new List<string>();

      totalCards = 0;
    }

    public string identificationName;
    public PackTypeEnum packType;
    public float price;
    public CurrencyTypeEnum currencyType;
    public int craftTime;

    public string locId     = string.Empty;
    public string packIcon  = string.Empty;
    public string ceremonyPack = string.Empty;

    public Card GetCardsAt(int i)
    {
      return cards[i];
    }
    public int GetCardsCount()
    {
      return cards.Count;
    }
    public int GetTotalCards()
    {
      return totalCards;
    }
    /// <summary>
    /// Linear search of cardsId, returning null when the pack has no card with that id.
    /// </summary>
    public Card GetCardById(string identificationName)
    {
      var index = cardsId.IndexOf(identificationName);
      return (index == -1) ? null : cards[index];
    }

    /// <summary>
    /// A pack generates only once; later calls return at once even if the first run has not
    /// finished.
    /// </summary>
    public void Generate(CardPack cardPackData, bool delayed = false)
    {
      if (this.generated)
      {
          return;
      }

      this.delayed = delayed;

      // Kept so the running generation can be referenced, and cleared once DelayGenerate reaches
      // its end.
      this.generateCoroutine = DelayGenerate(cardPackData);

      CoroutineRunner.RunCoroutine(this.generateCoroutine);
    }

    /// <summary>
    /// Fills the pack step by step from the template. Every step adds to the same cards list, so
    /// later steps see earlier picks. For example, the color step skips colors already added, and
    /// the filler step tops up to the target total. Returns with nothing generated, and without
    /// setting generated, when the template is null.
    /// </summary>
    public IEnumerator DelayGenerate(CardPack cardPackData)
    {
      if (cardPackData == null)
      {
          yield break;
      }

      this.cardPackData = cardPackData;

      identificationName = cardPackData.identificationName;

      // switch multipliers based on having level scaling or not.

      int[] rarityMultipliers;

      // With level scaling, common, epic and rare multipliers are multiplied by the level factor
      // and floored, and any result of 0 or less becomes 1. For example, a factor of 1.5 and
      // multiplierCommon 3 give floor(4.5) = 4.
      if (cardPackData.pLevelScale) {
        int playerLevel = Account.Instance.PlayerLevel;
        if (lastCalculatedLevel != playerLevel) {
          levelMultiplier = PlayerLevel.GetCardAmountMultiplierForPlayerLevel(cardPackData, playerLevel);

          if (CardPack.rarityMultipliersWithLevelScaling == null) {
            int commonMultiplied = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierCommon);
            int epicMultiplied = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierEpic);
            // The legendary multiplier is taken as is, without the level factor, and only clamped
            // to at least 1.
            int legendaryMultiplied = cardPackData.multiplierLegendary;
            int rareMultiplied = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierRare);

            rarityMultipliersWithLevelScaling = new int[CARD_RARITY_INDEX_COUNT] {
                1,
                commonMultiplied > 0 ? commonMultiplied : 1,  // CARD_RARITY_COMMON
                epicMultiplied > 0 ? epicMultiplied : 1,  // CARD_RARITY_EPIC
                legendaryMultiplied > 0 ? legendaryMultiplied : 1,  // CARD_RARITY_LEGENDARY
                rareMultiplied > 0 ? rareMultiplied : 1, // CARD_RARITY_RARE
                1,
            }; // cached
          }

          else {
            int multipliedValue = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierCommon);
            rarityMultipliersWithLevelScaling[CARD_RARITY_COMMON_INDEX] = multipliedValue > 0 ? multipliedValue : 1;

            multipliedValue = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierEpic);
            rarityMultipliersWithLevelScaling[CARD_RARITY_EPIC_INDEX] = multipliedValue > 0 ? multipliedValue : 1;

            multipliedValue = cardPackData.multiplierLegendary;
            rarityMultipliersWithLevelScaling[CARD_RARITY_LEGENDARY_INDEX] = multipliedValue > 0 ? multipliedValue : 1;

            multipliedValue = Mathf.FloorToInt(levelMultiplier * cardPackData.multiplierRare);
            rarityMultipliersWithLevelScaling[CARD_RARITY_RARE_INDEX] = multipliedValue > 0 ? multipliedValue : 1;
          }
        }
        rarityMultipliers = rarityMultipliersWithLevelScaling;
      }
      else {
        // Without level scaling the template multipliers are copied unchanged and not clamped, so
        // a 0 here stays 0; the filler loop stops when it draws a card whose multiplier is 0 or
        // less.
        if (CardPack.rarityMultipliersWithoutLevelScaling == null) {
         CardPack.rarityMultipliersWithoutLevelScaling = new int[CARD_RARITY_INDEX_COUNT] {
            1,
            cardPackData.multiplierCommon,  // CARD_RARITY_COMMON
            cardPackData.multiplierEpic,    // CARD_RARITY_EPIC
            cardPackData.multiplierLegendary,  // CARD_RARITY_LEGENDARY
            cardPackData.multiplierRare,    // CARD_RARITY_RARE
            1,
          }; // cached
        }
        else {
          rarityMultipliersWithoutLevelScaling[CARD_RARITY_COMMON_INDEX] = cardPackData.multiplierCommon;
          rarityMultipliersWithoutLevelScaling[CARD_RARITY_EPIC_INDEX] = cardPackData.multiplierEpic;
          rarityMultipliersWithoutLevelScaling[CARD_RARITY_LEGENDARY_INDEX] = cardPackData.multiplierLegendary;
          rarityMultipliersWithoutLevelScaling[CARD_RARITY_RARE_INDEX] = cardPackData.multiplierRare;
        }

        rarityMultipliers = rarityMultipliersWithoutLevelScaling;
      }

      // Priority 1: randomize new cards
      var cr = CoroutineRunner.RunCoroutine(this.AddCardsNotOwn(cardPackData, cardPackData.forcedNewCard, rarityMultipliers));
      // When delayed, each step is awaited before the next starts, so the steps run in priority
      // order and each sees the cards already added.
      if (delayed)
      {
        yield return cr;
      }

      // Priority 2: force card rarities
      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfRarity(CardRarityEnum.Common, cardPackData, cardPackData.forcedCommon, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfRarity(CardRarityEnum.Rare, cardPackData, cardPackData.forcedRare, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfRarity(CardRarityEnum.Epic, cardPackData, cardPackData.forcedEpic, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfRarity(CardRarityEnum.Legendary, cardPackData, cardPackData.forcedLegendary, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      // Priority 3: force card types
      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<RideData, RideData>(CardDatabase.RideDatabase, cardPackData, cardPackData.forcedFlatRide, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<PropData, PropData>(CardDatabase.PropDatabase, cardPackData, cardPackData.forcedProp, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<RestoData, RestoData>(CardDatabase.RestoDatabase, cardPackData, cardPackData.forcedResto, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<ShopData, ShopData>(CardDatabase.ShopDatabase, cardPackData, cardPackData.forcedShop, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<BaseParkEntityData, BaseParkEntityData>(CardDatabase.UtilityDatabase, cardPackData, cardPackData.forcedUtilities, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      var allRecipeCards = new List<BaseCardData>();
      var stationModifierCards = new List<BaseCardData>();
      var trainModifierCards = new List<BaseCardData>();

      // The three coaster lists are built only if one of these forced counts is positive;
      // otherwise they stay empty and the matching AddCardsOfType calls add nothing.
      if (cardPackData.forcedBaseSet > 0 || cardPackData.forcedStation > 0 || cardPackData.forcedTrain > 0)
      {
        // All types that are coaster station modes that are not recipes.  Trains are sometimes modifers 
        for (int i = 0, n = CardDatabase.coasterRecipeDatabase.Count; i < n; i++)
        {
          allRecipeCards.Add(CardDatabase.GetCardByIdentificationName(CardDatabase.coasterRecipeDatabase[i].card));
        }
        if(CardDatabase.CoasterStationDatabase != null)
        {
            for (int i = 0, n = CardDatabase.CoasterStationDatabase.Count; i < n; i++)
            {
                var stationCard = CardDatabase.CoasterStationDatabase[i];

                // Station and train cards that also appear as a recipe card are left out, so the
                // station and train lists hold only modifier cards.
                if (allRecipeCards.Contains(stationCard))
                {
                    continue;
                }
                stationModifierCards.Add(stationCard);
            }
        }
        if(CardDatabase.CoasterTrainDatabase != null)
        {
            for (int i = 0, n = CardDatabase.CoasterTrainDatabase.Count; i < n; i++)
            {
                var trainCard = CardDatabase.CoasterTrainDatabase[i];

                if (allRecipeCards.Contains(trainCard))
                {
                    continue;
                }
                trainModifierCards.Add(trainCard);
            }
        }
      }

      // Recipe cards count as the base set.
      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<BaseCardData, BaseCardData>(allRecipeCards, cardPackData, cardPackData.forcedBaseSet, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<BlueprintCoasterData, BlueprintCoasterData>(CardDatabase.BlueprintCoasterDatabase, cardPackData, cardPackData.forcedBlueprint, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<CoasterSpecialInsertData, CoasterSpecialInsertData>(CardDatabase.CoasterSpecialInsertDatabase, cardPackData, cardPackData.forcedSpecialnsert, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<CoasterStationData, BaseCardData>(stationModifierCards, cardPackData, cardPackData.forcedStation, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      cr = CoroutineRunner.RunCoroutine(this.AddCardsOfType<CoasterTrainData, BaseCardData>(trainModifierCards, cardPackData, cardPackData.forcedTrain, rarityMultipliers));
      if (delayed)
      {
        yield return cr;
      }

      // Priority 4: force color palettes
      if (cardPackData.forcedColor > 0)
      {
        var cardsList = new List<BaseCardData>();
        if(CardDatabase.ColorDatabase != null)
        {
            for (int i = 0, n = CardDatabase.ColorDatabase.Count; i < n; i++)
            {
                var card = CardDatabase.ColorDatabase[i];

                // Only colors that pass the pack's include rules and are not already in the pack
                // are candidates.
                if (!CardDatabase.IsInclude(card, cardPackData))
                {
                    continue;
                }

                if (GetCardById(card.identificationName) != null)
                {
                    continue;
                }

                cardsList.Add(card);
            }
        }
        if (cardsList.Count > 0 && cardsList[0] != null)
        {
          ListTool.Shuffle(cardsList);
          int amount = Mathf.RoundToInt(cardPackData.forcedColor);
          // The two color packs ignore forcedColor and take every candidate color; each color is
          // added with amount 1, not with its rarity multiplier.
          if (cardPackData.identificationName == PACK_COLORS || cardPackData.identificationName == PACK_COLORS_50OFF)
          {
            amount = cardsList.Count;
          }
          for (int i = 0; i < amount; i++)
          {
            // Stops early when forcedColor asks for more colors than there are candidates.
            if (i == cardsList.Count)
            {
              break;
            }

            this.AddCard(cardsList[i], 1);
          }
        }
      }

      // Priority 5: force specific cards
      for (int i = 0, n = cardPackData.forcedCardId.Length; i < n; i++)
      {
        // forcedCardId must be non-null; an id with no matching card yields null, which AddCard
        // ignores.
        var entity = CardDatabase.GetCardByIdentificationName(cardPackData.forcedCardId[i]);
        this.AddCard(entity, entity == null ? 0 : rarityMultipliers[(int)entity.cardRarity]);
      }

      // Priority 6: fill missing with a weighted random
      int totalCardAmount;
      if (cardPackData.pLevelScale) {
        // Target total is rounded up, for example total 10 with level factor 1.25 gives
        // CeilToInt(12.5) = 13.
        totalCardAmount = Mathf.CeilToInt(cardPackData.total * CardPack.levelMultiplier);
      }
      else {
        totalCardAmount = Mathf.CeilToInt(cardPackData.total);
      }
      // Positive means cards are still missing; negative means the forced steps already exceeded
      // the target.
      int fillerNum = totalCardAmount - this.GetTotalCards();

      if (fillerNum > 0)
      {
        BaseCardData entity = null;
        // Caps the number of filler draws, so the loop ends even when draws keep succeeding but
        // fillerNum stays positive.
        var fillerAmount = cardPackData.maxFillerAmount + this.remainingNotOwn;

        var rarityMultiplier = 0;
        var commonRarityMultiplier = 0;
        while ((fillerNum > 0) && (fillerAmount > 0))
        {
          entity = CardDatabase.GetWeightedRandomFiller(cardPackData, this);
          if (entity == null)
          {
            break;
          }

          rarityMultiplier      = rarityMultipliers[(int)entity.cardRarity];
          commonRarityMultiplier = rarityMultipliers[CARD_RARITY_COMMON_INDEX];

          // Stops when the remaining gap is smaller than one common stack. For example, with 3
          // cards missing and a common multiplier of 5, the draw is not added, and the 3 are left
          // to the rarity adjustment below.
          if (rarityMultiplier <= 0 || fillerNum <= 0 || fillerNum < commonRarityMultiplier)
          {
            break;
          }

          this.AddCard(entity, rarityMultiplier);
          fillerNum -= rarityMultiplier;

          fillerAmount--;

          if (delayed)
          {
            yield return null;
          }
        }
      }

      // Something wrong with card IDs or color amount
      // Try to fix one rarity at a time
      if (fillerNum > 0)
      {
        // Closes any remaining gap by adjusting commons first, then rares, then epics. Each call
        // returns how many it changed, so a later rarity handles only what the earlier one could
        // not; legendaries are never adjusted here.
        fillerNum -= this.IncreaseCardsOfRarity(CardRarityEnum.Common,    fillerNum);
      }
      else if (fillerNum < 0)
      {
        fillerNum += this.RemoveCardsOfRarity(CardRarityEnum.Common,      -fillerNum);
      }

      if (fillerNum > 0)
      {
        fillerNum -= this.IncreaseCardsOfRarity(CardRarityEnum.Rare,      fillerNum); 
      }
      else if (fillerNum < 0)
      {
        fillerNum += this.RemoveCardsOfRarity(CardRarityEnum.Rare,        -fillerNum);
      }

      if (fillerNum > 0)
      {
        fillerNum -= this.IncreaseCardsOfRarity(CardRarityEnum.Epic,      fillerNum);
      }
      else if (fillerNum < 0)
      {
        fillerNum += this.RemoveCardsOfRarity(CardRarityEnum.Epic,        -fillerNum);
      }

      // Set only after every step, so generated also tells callers that the cards list is
      // complete.
      generated = true;
      this.generateCoroutine = null;
    }

    /// <summary>
    /// Each draw that finds a not-owned card adds it at its rarity multiplier, and each failed draw
    /// is counted in remainingNotOwn for the filler budget.
    /// </summary>
    private IEnumerator AddCardsNotOwn(CardPack cardPackData, int amount, int[] rarityMultipliers)
    {
      remainingNotOwn = 0;
      for (int i = 0; i < amount; i++)
      {
        var card = CardDatabase.GetWeightedRandomCardNotOwn(cardPackData, this);
        if (card != null)
        {
          this.AddCard(card, rarityMultipliers[(int)card.cardRarity]);
        }
        else
        {
          remainingNotOwn++;
        }

        // When delayed, yields one frame after every 16th draw, such as after draws 16 and 32.
        if (delayed && ((i + 1) & 15) == 0)
        {
          yield return null;
        }
      }
    }

    /// <summary>
    /// Adds amount cards of one rarity. When no card of that rarity can be drawn, it instead raises
    /// cards of that rarity already in the pack by that rarity's multiplier.
    /// </summary>
    private IEnumerator AddCardsOfRarity(CardRarityEnum rarity, CardPack cardPackData, int amount, int[] rarityMultipliers)
    {
      for (int i = 0; i < amount; i++)
      {
        var card = CardDatabase.GetWeightedRandomCardOfRarity(rarity, cardPackData, this);

        if (card == null)
        {
          IncreaseCardsOfRarity(rarity, rarityMultipliers[(int)rarity]);
        }
        else
        {
          this.AddCard(card, rarityMultipliers[(int)card.cardRarity]);
        }

        // When delayed, yields one frame after every 4th draw.
        if (delayed && ((i + 1) & 3) == 0)
        {
          yield return null;
        }
      }
    }

    /// <summary>
    /// T and TT are passed through to CardDatabase's weighted pick for the list. A null list, or an
    /// amount of 0, adds nothing, and a draw that returns null is skipped without any compensation.
    /// </summary>
    private IEnumerator AddCardsOfType<T, TT>(List<TT> list, CardPack cardPackData, int amount, int[] rarityMultipliers) where T : BaseCardData where TT : BaseCardData
    {
      if (list == null)
      {
          yield break;
      }

      for (int i = 0; i < amount; i++)
      {
        var card = CardDatabase.GetWeightedRandomCardOfType<T, TT>(list, cardPackData, this);
        if (card != null)
        {
          this.AddCard(card, rarityMultipliers[(int)card.cardRarity]);
        }

        if (delayed && ((i + 1) & 15) == 0)
        {
          yield return null;
        }
      }
    }

    /// <summary>
    /// Must run before packs are looked up, generated or deserialized. Dictionary.Add throws if two
    /// packs share an identificationName.
    /// </summary>
    public static void LoadCardPackDatabase()
    {
      cardPackDatabase = GameDataManager.GetListFromDatabase<CardPack>("CardPackData", true, GameStatus.MainPark);

      cardPackDictionary = new Dictionary<string, CardPack>();
      for (int i = 0, n = cardPackDatabase.Count; i < n; i++)
      {
        var cardPack = cardPackDatabase[i];
        cardPackDictionary.Add(cardPack.identificationName, cardPack);
      }
    }
    public static CardPack CreateCardPack(CardPack cardPackData)
    {
      var cardPack = new CardPack();
      cardPack.Generate(cardPackData);

      return cardPack;
    }
    public static CardPack GetRandomCardPack()
    {
      // Random.Range with int bounds excludes the upper bound, so every pack can be picked; the
      // database must be non-empty.
      return cardPackDatabase[UnityEngine.Random.Range(0, cardPackDatabase.Count)];
    }
    public static CardPack GetRandomCardPackOfPackType(PackTypeEnum packType)
    {
      var cardPackList = new List<CardPack>();

      for (int i = 0, n = cardPackDatabase.Count; i < n; i++)
      {
        var cardPack = cardPackDatabase[i];

        if (cardPack.packType != packType)
        {
          continue;
        }

        cardPackList.Add(cardPack);
      }

      // Returns null when no pack has the requested type.
      return cardPackList.Count == 0 ? null : cardPackList[UnityEngine.Random.Range(0, cardPackList.Count)];
    }
    public static CardPack GetCardPackOfPackId(string packId)
    {
      CardPack ret = null;

      if (cardPackDictionary != null && !string.IsNullOrEmpty(packId))
      {
        cardPackDictionary.TryGetValue(packId, out ret);
      }

      return ret;
    }

    #region Editor Defined Card Pack
    /// <summary>
    /// Relinks a deserialized pack to the loaded template with the same identificationName, leaving
    /// null when none matches; cardPackDatabase must already be loaded.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
      this.cardPackData = cardPackDatabase.Find((CardPack e) => { return e.identificationName.Equals(this.identificationName); });
    }

    public string filter = string.Empty;
    public string tag = string.Empty;

    public string[] forcedCardId;

    public FilterEnum seasonal;
    public FilterEnum theme;
    public bool excludeBaseSet;
    public bool excludeBlueprint;
    public bool excludeColor;
    public bool excludeFlatRide;
    public bool excludeProp;
    public bool excludeResto;
    public bool excludeShop;
    public bool excludeSpecialnsert;
    public bool excludeStation;
    public bool excludeTrain;
    public bool excludeUtilities;
    public bool excludeCompound;
    public bool includeSkin;

    public int commonRate;
    public int rareRate;
    public int epicRate;
    public int legendaryRate;
    public int specialRate;
    #endregion

    #region Unity Editor public fields
    public int forcedCommon;
    public int forcedRare;
    public int forcedEpic;
    public int forcedLegendary;
    public int forcedBaseSet;
    public int forcedBlueprint;
    public int forcedColor;
    public int forcedFlatRide;
    public int forcedProp;
    public int forcedResto;
    public int forcedShop;
    public int forcedSpecialnsert;
    public int forcedStation;
    public int forcedTrain;
    public int forcedUtilities;
    public int forcedNewCard;

    public int fillerWeightCommon;
    public int fillerWeightRare;
    public int fillerWeightEpic;
    public int fillerWeightLegendary;
    public int fillerWeightSpecial;

    public int multiplierCommon;
    public int multiplierRare;
    public int multiplierEpic;
    public int multiplierLegendary;

    public int maxFillerAmount;

    public int total;

    public bool pLevelScale;
    public bool recentUnlockBoost;
    #endregion

    #region Card Pack generation
    /// <summary>
    /// A card already in the pack is merged by id and only gets its amount raised; a new card gets
    /// an entry in both parallel lists. A null entity changes nothing.
    /// </summary>
    public void AddCard(BaseCardData entity, int amount)
    {
      if (entity == null)
      {
        return;
      }

      var card = this.GetCardById(entity.identificationName);

      if (card == null)
      {
        cards.Add(new Card(entity, amount));
        cardsId.Add(entity.identificationName);
      }
      else
      {
        card.amount += amount;
      }

      totalCards += amount;
    }
    /// <summary>
    /// Raises cards of one rarity one at a time, walking from the end of the list, until amount is
    /// reached, and returns how many were added. For example, two commons and an amount of 3 give
    /// the last card +2 and the first +1. With no card of that rarity it returns 0.
    /// </summary>
    public int IncreaseCardsOfRarity(CardRarityEnum rarity, int amount)
    {
      if (amount <= 0)
      {
        return 0;
      }

      // SCENARIO: Prevent card removal in scenario. Can't handle cards with no remaining stored amount.
      int amountAdded = 0;
      // In a scenario there is a first pass that only raises cards whose entity still has stored
      // amount left. The second pass, the only one outside scenarios, raises any card of the
      // rarity.
      int start = SystemManager.IsPlayingScenario() ? 0 : 1;
      for (int s = start; s <= 1; s++)
      {
        // The outer loop repeats the backward sweep, so a few matching cards can absorb a large
        // amount.
        for (int i = 0; i < amount && amountAdded < amount; i++)
        {
          // If there is no new cards, we need to convert dups as well, so iterate from end (dups).
          for (int j = cards.Count - 1; j >= 0 && amountAdded < amount; j--)
          {
            if (cards[j].entityData.cardRarity != rarity)
            {
              continue;
            }

            //  Player should have enough stored amount of card.
            if (s == 0 && cards[j].entityData.GetRemainingStoredSum() <= 0)
            {
              continue;
            }

            cards[j].amount++;
            totalCards++;
            amountAdded++;
          }
        }
      }
      return amountAdded;
    }
    /// <summary>
    /// Removes single cards of one rarity from the end of the list and returns how many were
    /// removed. A card whose amount reaches 0 is dropped from both parallel lists, which keeps them
    /// aligned because the sweep moves downward.
    /// </summary>
    public int RemoveCardsOfRarity(CardRarityEnum rarity, int amount)
    {
      if (amount <= 0)
      {
        return 0;
      }
      int amountRemoved = 0;
      for (int i = 0; i < amount && amountRemoved < amount; i++)
      {
        // Check from last items.
        for (int j = cards.Count - 1; j >= 0 && amountRemoved < amount; j--)
        {
          if (cards[j].entityData.cardRarity != rarity)
          {
              continue;
          }

          cards[j].amount--;
          totalCards--;
          if (cards[j].amount == 0)
          {
            cards.RemoveAt(j);
            cardsId.RemoveAt(j);
          }
          amountRemoved++;
        }
      }
      return amountRemoved;
    }
    #endregion

    #region Card Pack opening
    /// <summary>
    /// Credits every generated card to the player. Amounts over a card's limit are converted to
    /// coins and summed into totalConvertedCoins, and only remainingAmount goes into the inventory.
    /// Then it saves and queues mission events.
    /// </summary>
    public void OpenPack(bool openPackMission)
    {

      Analytic.AnalyticsWrapper.SendEvent(
        AnalyticsConstants.CardPackOpeningEventName, new Dictionary<string, object>()
        {
          { "cardPackOpeningType", this.identificationName },
          { "cardPackOpeningQuantity", this.GetTotalCards() }
        },
        false
      );

      var cardsForMission = new List<Card>();

      for (int i = 0, n = this.GetCardsCount(); i < n; i++)
      {
        var card = this.GetCardsAt(i);

        card.ConvertExceedsToCoins();
        totalConvertedCoins += (ulong)card.convertedCoins;

        var ownedCard = card.entityData.ownedCard;

        // A card the player already owns has its count raised, while an unowned card creates a new
        // inventory entry and triggers selection-view reordering.
        if (ownedCard != null)
        {
          ownedCard.amount += card.remainingAmount;
        }
        else
        {
          CardInventory.Instance.AddCard(new OwnedCard(card.entityData, card.remainingAmount));
          ownedCard = card.entityData.ownedCard;
          ParkEntitySelectionView.SetNeedCardsReorderingNextTime();

          if (ownedCard != null && ownedCard.IsNewCard())
          {
            // Don't award red badges to tier card that are past tier 1
            AchievementData achievementData = AchievementDatabase.GetAchievementData(card.entityData.achievementUnlock);
            // New cards get a red badge unless their achievement is a tier beyond tier 1.
            if(achievementData == null || !achievementData.isTier || achievementData.tierNumber == 1)
              ParkEntitySelectionView.AddRedBadges(card.entityData, 1);
          }
          if(card.entityData.seasonal != FilterEnum.None)
          {
            EventSystem.Dispatch(PictureFrameUnlockEvents.Seasonal, card.entityData.seasonal);
          }
        }

        cardsForMission.Add(card);
      }

      CardInventory.Instance.SaveCardInventory();

      // The inventory is saved locally every time, but the server save is skipped while visiting a
      // friend's park.
      if (!SystemManager.IsVisitingFriendPark())
      {
        SocialPlatformsManager.Instance.DoServerSave();
      }
      // Mission events are sent by a coroutine, so they arrive on later frames, after the
      // inventory is saved.
      CoroutineRunner.RunCoroutine(this.DispatchMissionEvents(cardsForMission, openPackMission));

      MainHUDView.RefreshRedBadge();
    }
    private IEnumerator DispatchMissionEvents(List<Card> cardsForMission, bool openPackMission)
    {
      // Waits one frame, then sends one card's event per frame. Each event uses the card's full
      // generated amount, including any part converted to coins. The open-pack event, when
      // requested, comes last.
      yield return null;

      int count = cardsForMission.Count;

      for (int i = 0; i < count; i++)
      {
        cardsForMission[i].entityData.DispatchMissionEvent(ObjectiveEnum.AcquireCard, (ulong)cardsForMission[i].amount);
        yield return null;
      }

      if (openPackMission)
        EventSystem.Dispatch(ObjectiveEnum.OpenPack);
    }
    #endregion
  }
}
