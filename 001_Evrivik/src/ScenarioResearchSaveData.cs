using Evrivik.RCTM.DataManager;

[System.Serializable]
public class ScenarioResearchSaveData : SaveData<ScenarioResearchManager, ScenarioResearchSaveData>
{
    /// <summary>
    /// pack names the researched scenario pack file.
    /// </summary>
    public string pack;     // file name of the scenario pack currently being researched
    /// <summary>
    /// time holds either the research start or, with no pack, the next video reset time.
    /// </summary>
    public string time;     // time string that indicates when the pack was put into research, or the next video reset time, if no pack is in research
    public bool videoWatched;   // true if video has already been wached
    public int researchCount;   // count the current number of scenario being researched 

    public ScenarioResearchSaveData()
    {
    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_SCENARIO_RESEARCH; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    protected override ScenarioResearchSaveData CompileSaveData(ScenarioResearchManager dataToSave)
    {
        pack = dataToSave.pack;
        // Stored as a string through DateTime2String.
        time = dataToSave.time.DateTime2String();
        videoWatched = dataToSave.videoWatched;
        researchCount = dataToSave.researchCount;

        return this;
    }
}
