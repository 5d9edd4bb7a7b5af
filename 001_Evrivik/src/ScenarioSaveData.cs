/*
 * Saves when a scenario started, as a date-time string, and its current status, as the enum's
 * integer value.
 */
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Scenario;
using System;
using UnityEngine;

[System.Serializable]
public class ScenarioSaveData : SaveData<Scenario,ScenarioSaveData>
{
    public string startTime; 
    public int status; 

    public ScenarioSaveData()
    {

    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_SCENARIO; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    protected override ScenarioSaveData CompileSaveData(Scenario scenarioToSave)
    {

        startTime = scenarioToSave.StartTime.DateTime2String();
        // Stored as the enum's number, so loading depends on the enum keeping its values.
        status = (int)scenarioToSave.CurrentStatus;
        return this;
    }
}
