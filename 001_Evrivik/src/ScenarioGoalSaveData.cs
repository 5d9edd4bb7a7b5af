/*
 * Saves a scenario's goals by storing the scenario's goal list directly, and marks the record as
 * shared through IsShared.
 */
using System.Collections.Generic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Scenario;

public class ScenarioGoalSaveData : SaveData<Scenario, ScenarioGoalSaveData>
{
    public List<ScenarioGoal> listOfScenarioGoal;

    public ScenarioGoalSaveData()
    {

    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_SCENARIO_GOAL; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsShared
    {
        get { return true; }
    }

    protected override ScenarioGoalSaveData CompileSaveData(Scenario objectToSave)
    {
        // The list object is shared with the scenario, not copied.
        listOfScenarioGoal = objectToSave.listOfScenarioGoal;
        return this;
    }
}
