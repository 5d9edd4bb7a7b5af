/*
 * Integer values for each ride metric in under, on and over average cases: speed, height, bank,
 * length, duration, air time, inversion and drop. CoasterDatabase loads these records as a list
 * from the SimulationEINValues table.
 */
using UnityEngine;
using System;

[Serializable]
public class CoasterSimulationEINValuesData
{
    public int underAverageSpeed;
    public int onAverageSpeed;
    public int overAverageSpeed;
    public int underAverageHeight;
    public int onAverageHeight;
    public int overAverageHeight;
    public int underAverageBank;
    public int onAverageBank;
    public int overAverageBank;
    public int underAverageLength;
    public int onAverageLength;
    public int overAverageLength;
    public int underAverageDuration;
    public int onAverageDuration;
    public int overAverageDuration;
    public int underAverageAirTime;
    public int onAverageAirTime;
    public int overAverageAirTime;
    public int underAverageInversion;
    public int onAverageInversion;
    public int overAverageInversion;
    public int underAverageDrop;
    public int onAverageDrop;
    public int overAverageDrop;
}
