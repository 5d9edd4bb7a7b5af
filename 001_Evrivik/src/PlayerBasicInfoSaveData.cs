/*
 * Holds the player's level, VIP flag, park values, coin and ticket counts, name and mini-game
 * scores for saving. The getters return the ulong fields and fall back to the float and int fields
 * when the matching ulong is zero.
 */
using System.Collections.Generic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;

using UnityEngine;

public class PlayerBasicInfoSaveData : SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>
{
    public float parkValue;

    public float coins;

    public int tickets;

    public ulong parkValueUL;

    public ulong waterParkValueUL;

    public ulong coinsUL;

    public ulong ticketsUL;

    public int playerLevel;

    public bool VIP;

    public string playerName;

    public List<int> miniGamesScore = new List<int>();

    public PlayerBasicInfoSaveData()
    {
        AddAsPublicToServerSaveSystem();
    }

    public override string SAVE_PATH
    {
        get { return PlayerBasicInfo.PlayerBasicInfoSaveKey; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    /// <summary>
    /// Fills only the ulong fields, so parkValue, coins and tickets keep whatever was loaded.
    /// </summary>
    protected override PlayerBasicInfoSaveData CompileSaveData(PlayerBasicInfo playerBasicInfoToSave)
    {
        this.playerLevel = playerBasicInfoToSave.Level;
        this.VIP = playerBasicInfoToSave.VIP;
        this.parkValueUL = playerBasicInfoToSave.ParkValue;
        this.waterParkValueUL = playerBasicInfoToSave.WaterParkValue;
        this.coinsUL = playerBasicInfoToSave.Coins;
        this.ticketsUL = playerBasicInfoToSave.Tickets;
        this.playerName = playerBasicInfoToSave.PlayerName;
        this.miniGamesScore = playerBasicInfoToSave.MiniGamesScore;
        return this;
    }

    /// <summary>
    /// A zero ulong falls back to the float field, truncated toward zero. For example, parkValueUL
    /// 0 and parkValue 2500.9 give 2500, so a true zero also returns the fallback value.
    /// </summary>
    public ulong GetParkValue()
    {
        if (parkValueUL == 0)
        {
            return (ulong)parkValue;
        }

        return parkValueUL;
    }

    /// <summary>
    /// Same fallback rule as GetParkValue, applied to coins.
    /// </summary>
    public ulong GetCoins()
    {
        if (coinsUL == 0)
        {
            return (ulong)coins;
        }

        return coinsUL;
    }

    /// <summary>
    /// Same fallback rule, using the int ticket count.
    /// </summary>
    public ulong GetTickets()
    {
        if (ticketsUL == 0)
        {
            return (ulong)tickets;
        }

        return ticketsUL;
    }
}
