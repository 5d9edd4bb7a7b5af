/*
 * Keeps a player's summary (name, level, VIP flag, park values, currencies, mini-game high scores)
 * and writes it out through PlayerBasicInfoSaveData. Save refreshes the fields from Account,
 * Wallet, SimulationManager and MiniGamesManager, and closes the game instead if any of them has
 * not finished loading. The write itself is deferred one frame by a coroutine, so several Save
 * calls in the same frame produce a single write. Setting PlayfabId reports the old and new values
 * through OnPlayfabIdChanged.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.AI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Social
{
    public class PlayerBasicInfo
    {
        /// <summary>
        /// Invoked on every PlayfabId assignment with the old and new ID, even when the value does
        /// not change.
        /// </summary>
        public Action<string, string> OnPlayfabIdChanged;
        /// <summary>
        /// True while a LateSave coroutine is pending, so further Save calls in that frame only
        /// refresh fields and do not start another write.
        /// </summary>
        private bool needLateSave = false;

        private string playerName = string.Empty;

        public static readonly string PlayerBasicInfoSaveKey = SaveManager.FILENAME_PLAYER_BASIC_INFO_SAVE_DATA;
        public static readonly string PlayerBasicInfoKeyPlayfab = SaveManager.FILENAME_PLAYER_BASIC_INFO_SAVE_DATA + "0";
        public static readonly string UnknownPlayerId = "N/A";
        /// <summary>
        /// Not serialized, and starts as the unknown marker so the getter never returns null before
        /// an ID is assigned.
        /// </summary>
        [NonSerialized] string playfabId = UnknownPlayerId;
        public string PlayfabId
        {
            set
            {
                string oldPlayfabId = playfabId;
                // Null or empty input is stored as UnknownPlayerId, keeping "N/A" as the single
                // marker for a missing ID.
                if (value == null || value.Length == 0)
                {
                    playfabId = UnknownPlayerId;
                }
                else
                {
                    playfabId = value;
                }
                if (OnPlayfabIdChanged != null)
                {
                    OnPlayfabIdChanged(oldPlayfabId, playfabId);
                }
            }
            get { return playfabId; }
        }

        public string PlayerName
        {
            get { return playerName; }
        }

        public ulong Coins;
        public ulong Tickets;
        public int Level;
        public bool VIP;
        public ulong ParkValue;
        public ulong WaterParkValue;

        /// <summary>
        /// One high score per mini-game type, in the order MiniGameDataPerType enumerates them.
        /// </summary>
        public List<int> MiniGamesScore = new List<int>();

        public void SetPlayerName(string name, bool shouldSave = false)
        {
            playerName = name;
            if (shouldSave)
            {
                Save();
            }
        }

        public void Save()
        {
            SimulationManager simulationManager = SimulationManager.Instance;
            // Saving before simulation (read only in the main park), account, wallet and mini-game
            // data are loaded would write defaults over real progress, so the game is closed instead.
            if ((SystemManager.IsPlayingMainPark() && !simulationManager.isLoaded) || !Account.Instance.isLoaded ||
                !Wallet.Instance.isLoaded || !MiniGamesManager.Instance.IsSaveLoaded())
            {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"),
                    "PlayerBasicInfo:Save");
                return;
            }

            Level = Account.Instance.PlayerLevel;
            VIP = Account.Instance.VIP;
            // Outside the main park, ParkValue and MiniGamesScore keep whatever values they held
            // before.
            if (SystemManager.IsPlayingMainPark())
            {
                ParkValue = simulationManager.ParkValue;
                MiniGamesScore.Clear();
                foreach (var entry in MiniGamesManager.Instance.MiniGameDataPerType)
                {
                    MiniGamesScore.Add(entry.Value.currentHighScore);
                }
            }

            Coins = Wallet.Instance.SoftCurrency;
            Tickets = Wallet.Instance.HardCurrency;

            if (!needLateSave)
            {
                needLateSave = true;
                CoroutineRunner.RunCoroutine(LateSave());
            }
        }

        IEnumerator LateSave()
        {
            // Waiting one frame lets later Save calls in the same frame update the fields before
            // the single write happens.
            yield return null;
            if (needLateSave)
            {
                needLateSave = false;
                PlayerBasicInfoSaveData
                    .CreateSaveDataObject(this)
                    .Save();
            }
        }

        public void Copy(PlayerBasicInfo original)
        {
            // Goes through the setter, so OnPlayfabIdChanged fires on this object and an empty ID
            // becomes UnknownPlayerId.
            PlayfabId = original.PlayfabId;
            Level = original.Level;
            VIP = original.VIP;
            ParkValue = original.ParkValue;
            WaterParkValue = original.WaterParkValue;
            // Assigns the list reference, so both objects share one score list afterwards.
            MiniGamesScore = original.MiniGamesScore;
            Coins = original.Coins;
            Tickets = original.Tickets;
            playerName = original.PlayerName;
        }
    }
}
