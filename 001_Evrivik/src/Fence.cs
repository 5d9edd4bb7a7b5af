/*
 * Spawns the fence model for one tile from a 4-bit neighbour mask. Each call first destroys the
 * previous child model, then instantiates the shape that FENCE_PATTERN_CHART picks for the mask
 * and rotates it by the FENCE_PATTERN_ROTATION_CHART entry.
 */
using UnityEngine;

public class Fence : MonoBehaviour
{
    public static readonly int DONT_DRAW_ID = -1;
    public static readonly int NO_FENCE = 0;

    /// <summary>
    /// Both charts are indexed by the mask 0..15; e.g. mask 10 gives shape 0 with rotation 0, while
    /// mask 5 gives shape 0 with rotation 1.
    /// </summary>
    public static readonly int[] FENCE_PATTERN_CHART = { 0, 0, 0, 1, 0, 0, 1, 2, 0, 1, 0, 2, 1, 2, 2, 3 };
    public static readonly int[] FENCE_PATTERN_ROTATION_CHART = { 0, 1, 0, 2, 1, 1, 1, 3, 0, 3, 0, 0, 0, 1, 2, 0};

    private GameObject fenceObject;

    public void ApplyFencePattern(int fencePattern, int fenceTypeID)
    {
        // A mask outside 0..15 returns before the destroy, so the existing model stays in place.
        if (fencePattern > 15 || fencePattern < NO_FENCE)
            return;

        if (fenceObject != null)
        {
            Destroy(fenceObject);
        }

        // With NO_FENCE as the type, the call only removes the old model.
        if (fenceTypeID == NO_FENCE)
            return;

        FenceResource fenceResource = FenceResourceManager.Instance.GetFenceResource(fenceTypeID);
        this.fenceObject = Instantiate(fenceResource.GetFence((FenceResourceManager.FenceShape)FENCE_PATTERN_CHART[fencePattern]));

        fenceObject.transform.SetParent(this.gameObject.transform, false);
        int rotationMultipler = FENCE_PATTERN_ROTATION_CHART[fencePattern];

        fenceObject.transform.rotation = Quaternion.identity;
        // The y turn is 90 degrees times the chart value, so a chart value of 3 turns the model
        // 270 degrees.
        fenceObject.transform.Rotate(-90, 90 * rotationMultipler, 0);
    }

}
