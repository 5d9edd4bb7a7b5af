using UnityEngine;

[System.Serializable]
public class ScenarioVIPRewardBonusData
{
    #region Public Variables
    public Evrivik.RCTM.GeneratedEnums.RewardTypeEnum type;
    public float bonus;
    #endregion
}
