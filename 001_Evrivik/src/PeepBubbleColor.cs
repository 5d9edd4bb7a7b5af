/*
 * Serializable pair linking a color string to a positive or negative flag.
 */
using UnityEngine;
using System;

[Serializable]
public class PeepBubbleColor
{
    public bool isPositive;
    public string color;
}
