using System;
using UnityEngine;

/// <summary>
/// The container that holds the firework show data
/// </summary>
[Serializable]
public class FireworkShowData
{
    /// <summary>
    /// The heart drop count when the player use the fireworks show
    /// </summary>
    public int heartDropCount;

    /// <summary>
    /// How long till player can use the fireworks show again
    /// </summary>
    public int cooldown;
}
