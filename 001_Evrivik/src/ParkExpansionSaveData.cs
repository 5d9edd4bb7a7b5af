/*
 * Records one park expansion's ID and lock state; its null save path leaves storage to the owning
 * manager record.
 */
using System;
using Evrivik.RCTM.DataManager;

[Serializable]
public class ParkExpansionSaveData : SaveData<ParkExpansion, ParkExpansionSaveData>
{
    public int parkExpansionID;
    public bool isLocked;

    public override string SAVE_PATH => null;

    protected override ParkExpansionSaveData CompileSaveData(ParkExpansion objectToSave) {

        parkExpansionID = objectToSave.ParkExpansionID;
        isLocked = objectToSave.IsLocked();

        return this;
    }
}
