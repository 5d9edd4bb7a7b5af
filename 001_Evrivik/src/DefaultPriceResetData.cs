using UnityEngine;

/// <summary>
/// Reset the default price
/// </summary>
[System.Serializable]
public class DefaultPriceResetData
{
    /// <summary>
    /// To determine whether to reset the price to default
    /// </summary>
    public bool resetDefaultPrice = false;
}
