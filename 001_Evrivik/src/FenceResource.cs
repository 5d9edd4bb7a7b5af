/*
 * Holds one fence type's inspector-assigned data: its ID, two name strings and four prefabs, one
 * per shape. GetFence selects a prefab by FenceShape, and Fence.ApplyFencePattern instantiates it.
 */
using UnityEngine;

public class FenceResource : MonoBehaviour
{
    [SerializeField]
    private int fenceID;
    [SerializeField]
    private string fenceTypeName;
    [SerializeField]
    private string seasonal;
    [SerializeField]
    private GameObject fenceStraight;
    [SerializeField]
    private GameObject fenceCorner;
    [SerializeField]
    private GameObject fenceTShape;
    [SerializeField]
    private GameObject fenceCross;
    
    public int FenceID { get { return this.fenceID; } }

    /// <summary>
    /// None yields null, and so does any FenceShape value not listed in the switch. The other four
    /// shapes return their serialized prefab.
    /// </summary>
    public GameObject GetFence(FenceResourceManager.FenceShape fenceShape)
    {
        switch (fenceShape)
        {
            case FenceResourceManager.FenceShape.None:
                return null;

            case FenceResourceManager.FenceShape.Straight:
                return GetStraightFenceResource();

            case FenceResourceManager.FenceShape.Corner:
                return GetCornerFenceResource();

            case FenceResourceManager.FenceShape.TShape:
                return GetTShapeFenceResource();

            case FenceResourceManager.FenceShape.Cross:
                return GetCrossFenceResource();
        }

        return null;
    }

    /// <summary>
    /// These getters return the prefab asset itself, not an instance, so callers must Instantiate
    /// it before placing it in the scene.
    /// </summary>
    public GameObject GetStraightFenceResource()
    {
        return this.fenceStraight;
    }

    public GameObject GetCornerFenceResource()
    {
        return this.fenceCorner;
    }

    public GameObject GetTShapeFenceResource()
    {
        return this.fenceTShape;
    }

    public GameObject GetCrossFenceResource()
    {
        return this.fenceCross;
    }
}
