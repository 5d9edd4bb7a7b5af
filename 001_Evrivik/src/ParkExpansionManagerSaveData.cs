/*
 * Saves the lock state of every park expansion by building one ParkExpansionSaveData per
 * expansion, in the order GetParkExpansions returns them.
 */
using System;
using Evrivik.RCTM.DataManager;
using UnityEngine;

[Serializable]
public class ParkExpansionManagerSaveData : SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>
{
    public ParkExpansionSaveData[] parkExpansionSaveDatas;

    /// <summary>
    /// Every new instance registers itself as public with the server save system, which matches
    /// IsPrivate returning false.
    /// </summary>
    public ParkExpansionManagerSaveData() : base()
    {
        AddAsPublicToServerSaveSystem();
    }
    
    public override string SAVE_PATH => SaveManager.FILENAME_PARK_EXPANSIONS_STATES;
    public override bool SaveToPlayfab => true;
    public override bool IsPrivate => false;

    protected override ParkExpansionManagerSaveData CompileSaveData(ParkExpansionManager objectToSave) {
        
        ParkExpansion[] parkExpansions = objectToSave.GetParkExpansions();
        // The array is rebuilt on each compile, so expansions that are gone leave no stale entries
        // behind.
        parkExpansionSaveDatas = new ParkExpansionSaveData[parkExpansions.Length];

        for (int i = 0, total = parkExpansions.Length; i < total; i++)
        {
            parkExpansionSaveDatas[i] = SaveData<ParkExpansion, ParkExpansionSaveData>.CreateSaveDataObject(parkExpansions[i]);
        }

        return this;
    }

    public ParkExpansionSaveData GetParkExpansionSaveDataByID(int idNumber) {

        if (parkExpansionSaveDatas == null) {
            return null;
        }
        
        // Linear search that returns the first entry with a matching ID; the result is null when
        // no entry matches or nothing has been compiled or loaded yet.
        for (int i = 0, total = parkExpansionSaveDatas.Length; i < total; i++) {

            if (parkExpansionSaveDatas[i].parkExpansionID == idNumber) {
                return parkExpansionSaveDatas[i];
            }
        }

        return null;
    }
    
    public void ForceSave()
    {
        SaveManager.ForceSave<ParkExpansionManager, ParkExpansionManagerSaveData>(this);
    }
}
