/*
 * Scales this object with the park camera's zoom: every frame it multiplies the scale captured at
 * Start by one plus the zoom-distance ratio.
 */
using Evrivik.RCTM.Utils;
using UnityEngine;

public class ChangeScaleWithCameraZoom : MonoBehaviour
{
    private const float STARTING_SCALE = 1.0f;

    private ParkCamera parkCamera;
    private Vector3 initialScale;

    public void Start()
    {
        parkCamera = CameraUtils.parkCamera;
        initialScale = transform.localScale;
    }

    void Update()
    {
        if (parkCamera == null)
        {
            return;
        }

        // For example, a distance of 20 with a minimum of 10 gives 3 times the initial scale.
        var deltaScale = STARTING_SCALE + Mathf.Abs(parkCamera.CurrentZoomDistance / parkCamera.ZoomMinDistance);
        transform.localScale = deltaScale * initialScale;
    }
}
