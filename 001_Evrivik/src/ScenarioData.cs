using System;
using UnityEngine;

/// <summary>
/// To hold the scenarios data
/// </summary>
[Serializable]
public class ScenarioData
{
    /// <summary>
    /// The flag to check whether the data is in database
    /// </summary>
    public bool isIn;

    /// <summary>
    /// The identification name
    /// </summary>
    public string identificationName;

    /// <summary>
    /// The scenario name loc ID
    /// </summary>
    public string locNameID;

    /// <summary>
    /// The scenario description loc ID
    /// </summary>
    public string locDescID;

    /// <summary>
    /// The scenario extended description loc ID
    /// </summary>
    public string locExtendedDescID;

    /// <summary>
    /// This scenario is seasonal or not
    /// </summary>
    public string seasonal;

    /// <summary>
    /// This scenario duration
    /// </summary>
    public int duration;

    /// <summary>
    /// The layout name
    /// </summary>
    public string layout;

    /// <summary>
    /// The starting card set name
    /// </summary>
    public string startingCardSet;

    /// <summary>
    /// The twists
    /// </summary>
    public string[] twist;

    /// <summary>
    /// To hold the value of the twist
    /// </summary>
    public int[] twistValue;

    /// <summary>
    /// The reward when complete the scenario
    /// </summary>
    public string[] completionReward;

    /// <summary>
    /// The criteria of the goal 1
    /// </summary>
    public string[] goal1Criteria;

    /// <summary>
    /// The criteria of the goal 2
    /// </summary>
    public string[] goal2Criteria;

    /// <summary>
    /// The criteria of the goal 3
    /// </summary>
    public string[] goal3Criteria;

    /// <summary>
    /// The first target of the goal 1
    /// </summary>
    public int[] goal1Value;

    /// <summary>
    /// The first target of the goal 2
    /// </summary>
    public int[] goal2Value;

    /// <summary>
    /// The first target of the goal 3
    /// </summary>
    public int[] goal3Value;

    /// <summary>
    /// The second target of the goal 1
    /// </summary>
    public int[] goal1SecondValue;

    /// <summary>
    /// The second target of the goal 2
    /// </summary>
    public int[] goal2SecondValue;

    /// <summary>
    /// The second target of the goal 3
    /// </summary>
    public int[] goal3SecondValue;

    /// <summary>
    /// To hold the reward of the goal 1
    /// </summary>
    public string[] rewardGoal1;

    /// <summary>
    /// To hold the reward of the goal 2
    /// </summary>
    public string[] rewardGoal2;

    /// <summary>
    /// To hold the reward of the goal 3
    /// </summary>
    public string[] rewardGoal3;
}

/// <summary>
/// The scenario Objective which multiple goal uses
/// </summary>
[Serializable]
public class ScenarioObjectiveLoc
{
    /// <summary>
    /// The goal criteria
    /// </summary>
    public string criteria;

    /// <summary>
    /// The localization ID
    /// </summary>
    public string locId;
}
