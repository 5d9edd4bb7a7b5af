using System;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// The friends collect data
/// </summary>
[Serializable]
public class FriendCollectData
{
    /// <summary>
    /// The currency to receive
    /// </summary>
    public CurrencyTypeEnum currencyType;

    /// <summary>
    /// The amount to receive
    /// </summary>
    public int currencyAmount;

    /// <summary>
    /// The drop chance
    /// </summary>
    public int weight;
}

/// <summary>
/// The friend pack chances data
/// </summary>
[Serializable]
public class FriendPackChancesData
{
    /// <summary>
    /// The pack name
    /// </summary>
    public string packName;

    /// <summary>
    /// The pack chance at first visit
    /// </summary>
    public int chanceVisit1;

    /// <summary>
    /// The pack chance at second visit
    /// </summary>
    public int chanceVisit2;

    /// <summary>
    /// The pack chance at third visit
    /// </summary>
    public int chanceVisit3;

    /// <summary>
    /// The pack chance at fourth visit
    /// </summary>
    public int chanceVisit4;

    /// <summary>
    /// The pack chance at fifth visit
    /// </summary>
    public int chanceVisit5;
}
