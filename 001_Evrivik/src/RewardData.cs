using System;
using UnityEngine;

/// <summary>
/// The rewards data
/// </summary>
[Serializable]
public class RewardData
{
    /// <summary>
    /// The reward ID
    /// </summary>
    public string rewardID;

    /// <summary>
    /// The reward type
    /// </summary>
    public Evrivik.RCTM.GeneratedEnums.RewardTypeEnum type;

    /// <summary>
    /// Reward value
    /// </summary>
    public int value;

    /// <summary>
    /// Amount of cards to reward
    /// </summary>
    public string[] card;
}
