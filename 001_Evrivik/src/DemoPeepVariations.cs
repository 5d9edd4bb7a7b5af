/*
 * A ScriptableObject asset that holds peep prefab lists by age group, a janitor prefab and a list
 * of entertainer data.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;

public class DemoPeepVariations : ScriptableObject
{
    #region public variables
    public List<GameObject> peepKids;
    public List<GameObject> peepTeens;
    public List<GameObject> peepAdults;
    [Space]
    public GameObject peepJanitor = null;
    [Space]
    public List<EntertainerPeepData> peepEntertainers;
    /// <summary>
    /// NonSerialized fields are not saved with the asset, so they start null or empty on each load.
    /// </summary>
    [System.NonSerialized]
    public GameObject peepNonSeasonalEntertainer;
    [System.NonSerialized]
    public Dictionary<FilterEnum, GameObject> peepSeasonalEntertainers = new Dictionary<FilterEnum, GameObject>();
    #endregion
}
