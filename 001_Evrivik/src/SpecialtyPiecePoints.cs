/*
 * Holds a specialty piece's shape as parallel per-point arrays, filled from a JSON text resource,
 * and builds SplinePoint arrays from them, optionally reversed.
 */
using System;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using UnityEngine;
using Evrivik.RCTM.GameSystem;

[Serializable]
public class SpecialtyPiecePoints
{
    public S_Vector3[] points_position;
    public S_Vector3[] points_tanget;
    public S_Vector3[] points_tangent2;
    public S_Vector3[] points_normal;
    public S_Color[] points_color;
    public float[] points_size;
    public SplinePoint.Type[] points_type;

    
    public bool isClosed;

    public string filename;
    public string name;
    public string description;

    public Spline.Type type;

    static string path;


    public SpecialtyPiecePoints()
    {

    }

    /// <summary>
    /// Returns null without positions; every array must be at least as long as points_position.
    /// When inverted, source i goes to slot Length-1-i (with 3 points, source 0 lands in slot 2),
    /// and the two tangents swap so the handles keep their order along the reversed run.
    /// </summary>
    public SplinePoint[] GetSplinePoints(bool inverted = false)
    {
        if (points_position == null || points_position.Length == 0)
        {
            return null;
        }
        SplinePoint[] array = new SplinePoint[points_position.Length];
        for (int i = 0; i < array.Length; i++)
        {
            int index;
            if (inverted == false)
            {
                index = i;
            }
            else
            {
                index = array.Length - 1 - i;
            }

            array[index].type = points_type[i];
            array[index].position = points_position[i].vector;
            array[index].tangent = (inverted ? points_tangent2[i] : points_tanget[i]).vector;
            array[index].tangent2 = (inverted ? points_tanget[i] : points_tangent2[i]).vector;
            array[index].normal = points_normal[i].vector;
            array[index].color = points_color[i].color;
            array[index].size = points_size[i];
        }
        return array;
    }

    /// <summary>
    /// Reads from the water folder when playing a water park, else from the coaster folder. On a
    /// missing resource it returns false and leaves points unchanged.
    /// </summary>
    public static bool Load(string name, ref SpecialtyPiecePoints points)
    {
        string path = SystemManager.IsPlayingWaterPark() ? SpecialtyPiecesContainer.PiecesWaterPath : SpecialtyPiecesContainer.PiecesPath;
        TextAsset textAsset = Resources.Load<TextAsset>(path + name);
        if (textAsset == null)
        {
            return false;
        }
        points = new SpecialtyPiecePoints();
        JsonUtility.FromJsonOverwrite(textAsset.text, points);
        return true;
    }
}
