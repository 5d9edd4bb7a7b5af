/*
 * Wraps an array of spline points in one serializable object.
 */
using System;
using Dreamteck.Splines;
using Evrivik.RCTM.DataManager;
using UnityEngine;

[Serializable]
public class ListOfSplinePoints
{
    public SplinePoint[] splinePointsList;
}
