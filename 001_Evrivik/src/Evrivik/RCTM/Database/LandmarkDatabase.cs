/*
 * Loads the main-park landmark configuration tables through GameDataManager into static fields and
 * serves them through static getters and small lookups by rarity or position. InitializeDatabase
 * must run before any getter. Until then every field is null, or 0 for the unlock level, and the
 * Mall lookups, which have no null checks, would throw. Getters hand out the stored references
 * rather than copies, so a caller that changes a returned object or list changes it for every
 * other reader.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// To control the landmark database
    /// </summary>
    public class LandmarkDatabase
    {
        /// <summary>
        /// Static state shared by every caller. Each field is overwritten, not merged, each time
        /// InitializeDatabase runs.
        /// </summary>
        private static TicketBillboardData ticketBillboardData;
        private static OfficeData officeData;
        private static List<MallDropChance> mallDropChances;
        private static List<MallCost> mallCosts;
        private static MallOtherVariables mallOtherVariables;
        private static List<TradingFairData> tradingFairData;
        private static int tradingFairUnlockLevel;
        private static CasinoLandmarkData.CasinoData casinoData;
        private static List<CasinoLandmarkData.CasinoSlotData> casinoSlotData;
        private static List<CasinoLandmarkData.CasinoCardPackData> casinoCardPackData;
        private static List<CasinoLandmarkData.CasinoCardDropData> casinoCardDropData;
        private static HeliportData heliportData;
        private static FireworkShowData fireworksShowData;

        /// <summary>
        /// Initialize the database
        /// </summary>
        public static void InitializeDatabase()
        {
            // Single-row tables are read with GetInstanceFromDatabase and multi-row tables with
            // GetListFromDatabase, all under GameStatus.MainPark, so the order of these
            // assignments only matters if one of them throws.
            ticketBillboardData = GameDataManager.GetInstanceFromDatabase<TicketBillboardData>("TicketBillboard", GameStatus.MainPark);
            officeData = GameDataManager.GetInstanceFromDatabase<OfficeData>("Office", GameStatus.MainPark);
            mallDropChances = GameDataManager.GetListFromDatabase<MallDropChance>("MallDropChance", true, GameStatus.MainPark);
            mallCosts = GameDataManager.GetListFromDatabase<MallCost>("MallCost", true, GameStatus.MainPark);
            mallOtherVariables = GameDataManager.GetInstanceFromDatabase<MallOtherVariables>("MallOtherVariables", GameStatus.MainPark);
            tradingFairData = GameDataManager.GetListFromDatabase<TradingFairData>("TradingFair", true, GameStatus.MainPark);
            // Only the unlockLevel number is kept from the TradingFairUnlock row. If
            // GetInstanceFromDatabase returned null here, the field read would throw and leave the
            // Casino, Heliport and Firework fields unset.
            tradingFairUnlockLevel = GameDataManager.GetInstanceFromDatabase<TradingFairUnlockData>("TradingFairUnlock", GameStatus.MainPark).unlockLevel;
            casinoData = GameDataManager.GetInstanceFromDatabase<CasinoLandmarkData.CasinoData>("Casino", GameStatus.MainPark);
            casinoSlotData = GameDataManager.GetListFromDatabase<CasinoLandmarkData.CasinoSlotData>("CasinoSlot", true, GameStatus.MainPark);
            casinoCardPackData = GameDataManager.GetListFromDatabase<CasinoLandmarkData.CasinoCardPackData>("CasinoCardPack", true, GameStatus.MainPark);
            casinoCardDropData = GameDataManager.GetListFromDatabase<CasinoLandmarkData.CasinoCardDropData>("CasinoCardDrop", true, GameStatus.MainPark);
            heliportData = GameDataManager.GetInstanceFromDatabase<HeliportData>("Helicopter", GameStatus.MainPark);
            fireworksShowData = GameDataManager.GetInstanceFromDatabase<FireworkShowData>("Firework", GameStatus.MainPark);
        }

        #region Ticket Machine
        public static TicketBillboardData GetTicketBillboardData()
        {
            return ticketBillboardData;
        }
        #endregion

        #region Donation Booth
        public static OfficeData GetOfficeData()
        {
            return officeData;
        }
        #endregion

        #region Mall
        /// <summary>
        /// Looks up by list position, not by the rows' cardSlot field. A pos at or beyond Count
        /// gives null, but a negative pos passes the check and reaches the List indexer, which
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static MallDropChance GetMallDropChance(int pos)
        {
            if(pos < mallDropChances.Count)
            {
                return mallDropChances[pos];
            }
            return null;
        }

        /// <summary>
        /// Linear search that returns the first row whose rarity matches, or null if none does, so
        /// rows with a repeated rarity are never reached. mallCosts is not null-checked, so
        /// InitializeDatabase must have run first.
        /// </summary>
        public static MallCost GetMallCost(CardRarityEnum rarity)
        {
            for (int i = 0, c = mallCosts.Count; i < c; i++)
            {
                MallCost mc = mallCosts[i];
                if (mc.rarity == rarity)
                {
                    return mc;
                }
            }
            return null;
        }

        public static MallOtherVariables GetMallOtherVariables()
        {
            return mallOtherVariables;
        }
        #endregion

        #region Trading Fair
        /// <summary>
        /// Same first-match search, keyed on rarityInput. It returns null both before
        /// initialization and when no row matches, so a caller cannot tell the two cases apart.
        /// </summary>
        public static TradingFairData GetTradingFairData(CardRarityEnum rarity)
        {
            if (tradingFairData == null)
            {
                return null;
            }

            foreach (TradingFairData data in tradingFairData)
            {
                if (data.rarityInput == rarity)
                {
                    return data;
                }
            }
            return null;
        }
        /// <summary>
        /// Plain int copied out at load time, so it reads 0 until InitializeDatabase has run.
        /// </summary>
        public static int GetTradingFairUnlockLevel
        {
            get
            {
                return tradingFairUnlockLevel;
            }
        }
        #endregion

        #region Casino
        public static CasinoLandmarkData.CasinoData CasinoData
        {
            get
            {
                return casinoData;
            }
        }
        /// <summary>
        /// Returns the loaded list itself. Adding or removing entries through it changes what every
        /// later caller sees, including GetCasinoCardDropData for the card drop list.
        /// </summary>
        public static List<CasinoLandmarkData.CasinoSlotData> CasinoSlotData
        {
            get
            {
                return casinoSlotData;
            }
        }
        public static List<CasinoLandmarkData.CasinoCardPackData> CasinoCardPackData
        {
            get
            {
                return casinoCardPackData;
            }
        }
        public static List<CasinoLandmarkData.CasinoCardDropData> CasinoCardDropData
        {
            get
            {
                return casinoCardDropData;
            }
        }
        /// <summary>
        /// Returns the first row whose rarity matches, or null if the list is not loaded or has no
        /// row with that rarity.
        /// </summary>
        public static CasinoLandmarkData.CasinoCardDropData GetCasinoCardDropData(CardRarityEnum rarity)
        {
            if (casinoCardDropData == null)
            {
                return null;
            }

            foreach (CasinoLandmarkData.CasinoCardDropData data in casinoCardDropData)
            {
                if (data.rarity == rarity)
                {
                    return data;
                }
            }
            return null;
        }
        #endregion

        #region Heliport
        /// <summary>
        /// Returns the Helicopter table row as loaded, so it is null before InitializeDatabase.
        /// </summary>
        public static HeliportData HeliportData
        {
            get
            {
                return heliportData;
            }
        }
        #endregion

        #region Firework Shows
        public static FireworkShowData GetFireworksShowData()
        {
            return fireworksShowData;
        }
        #endregion
    }
}
