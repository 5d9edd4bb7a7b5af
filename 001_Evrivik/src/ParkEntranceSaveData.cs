/*
 * Captures a park entrance's current price and its last cash-collection time as a string;
 * SAVE_PATH is null, so it has no file of its own.
 */
using System;
using Evrivik.RCTM.DataManager;
using UnityEngine;

[Serializable]
public class ParkEntranceSaveData : SaveData<ParkEntrance, ParkEntranceSaveData>
{
    public int currentPrice;
    public string lastCashCollectDateTimeString;
    
    public override string SAVE_PATH => null;

    protected override ParkEntranceSaveData CompileSaveData(ParkEntrance parkEntranceToSave)
    {
        currentPrice = parkEntranceToSave.GetCurrentPrice();
        lastCashCollectDateTimeString = JsonUtilityX.DateTime2String(parkEntranceToSave.LastCashCollectDateTime);
        return this;
    }
}
