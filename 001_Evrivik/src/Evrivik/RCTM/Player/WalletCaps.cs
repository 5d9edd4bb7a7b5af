/*
 * Holds caps on added coins, tickets and hearts plus an active flag, read from the game database
 * for the main park and cached in one shared static instance.
 */
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using System;
using UnityEngine;

namespace Evrivik.RCTM.Player
{
    [System.Serializable]

    public class WalletCaps
    {
        private static readonly string WalletCapsString = "WalletCaps";

        public bool isActive;
        public float addCoinsLimit;
        public float addTicketsLimit;
        public float addHeartsLimit;

        [NonSerialized]
        public static WalletCaps walletCaps;

        public WalletCaps() { }
        
        public static void LoadWalletCapsDatabase()
        {
            walletCaps = GameDataManager.GetInstanceFromDatabase<WalletCaps>(WalletCapsString, GameStatus.MainPark);
        }

        public static WalletCaps GetWalletCaps()
        {
            // Loads only while the cache is null; a null load result means the next call loads
            // again.
            if (walletCaps == null)
            {
                LoadWalletCapsDatabase();
            }

            return walletCaps;
        }
    }
}
