using UnityEngine;

/// <summary>
/// Set max value of the park
/// </summary>
[System.Serializable]
public class MaxParkValue
{
    /// <summary>
    /// The value
    /// </summary>
    public int value;
}
