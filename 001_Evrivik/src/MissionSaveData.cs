/*
 * Turns the MissionManager's missions into a fixed three-slot array of plain records. Each record
 * keeps rewards, state, badge flag, start time and objective counters, and is saved to the mission
 * file and to Playfab. MissionSaveDataOld describes a different layout stored as "Mission.gd". Its
 * compile step throws, so it can't produce save data.
 */
using System;
using Evrivik.RCTM.DataManager;

[Serializable]
public class MissionSaveData : SaveData<MissionManager, MissionSaveData>
{
    public MissionItemSaveData[] missions;
    
    public override string SAVE_PATH => SaveManager.FILENAME_MISSION;

    public override bool SaveToPlayfab => true;

    protected override MissionSaveData CompileSaveData(MissionManager missionToSave)
    {
        // If Missions is null, the missions array from the previous compile is kept.
        if (missionToSave.Missions != null)
        {
            // Always three slots, whatever the length of Missions, so Missions must hold at least
            // three entries or the indexing below throws.
            missions = new MissionItemSaveData[3];
            
            for (int i = 0; i < 3; i++)
            {
                Mission mission = missionToSave.Missions[i];
                
                // A mission that is null or has no missionTable leaves its slot null in the saved
                // array.
                if (mission != null && mission.missionTable != null)
                {
                    missions[i] = new MissionItemSaveData
                                    {
                                        missionId = mission.missionId,
                                        state = mission.state,
                                        xp = mission.xp,
                                        coin = mission.coin,
                                        ticket = mission.ticket,
                                        cardPackId = mission.cardPackId,
                                        hasNewBadge = mission.hasNewBadge,
                                        startDateTime = JsonUtilityX.DateTime2String(mission.startDateTime),
                                        counter1 = mission.objective.counter1,
                                        objective1 = mission.objective.objective1,
                                        objective2 = mission.objective.objective2,
                                        param = mission.objective.param
                                    };
                }
            }
        }

        return this;
    }
}

[Serializable]
public class MissionItemSaveData
{
    public string missionId;
    public int xp;
    public int coin;
    public int ticket;
    public string cardPackId;
    public string startDateTime;
    
    // Objective stuffs
    public ulong counter1;
    public ulong objective1;
    public ulong objective2;
    /// <summary>
    /// These defaults apply to any field a loaded record does not set.
    /// </summary>
    public MissionState state = MissionState.Closed;
    public bool hasNewBadge = true;
    public string param = string.Empty;
}

/// <summary>
/// Its CompileSaveData throws unconditionally, so this type cannot be used to save.
/// </summary>
[Serializable]
public class MissionSaveDataOld : SaveData<MissionManager, MissionSaveDataOld>
{
    public MissionItemSaveDataOld[] missions;
    public string[] startDateTime;

    public override string SAVE_PATH => "Mission.gd";
    public override bool SaveToPlayfab => true;
    protected override MissionSaveDataOld CompileSaveData(MissionManager missionToSave)
    {
        throw new Exception();
    }
}
[Serializable]
public class MissionItemSaveDataOld
{
    public string assetName;
    public ulong neededUL;
    public ulong counterUL;
    public MissionState state = MissionState.Closed;
}
