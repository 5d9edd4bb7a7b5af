/*
 * Card data that adds one string field, rideIdName.
 */
using System;

[Serializable]
public class SkinData : BaseCardData
{
    public string rideIdName;
}
