/*
 * Base marker that pins a UI element to a fixed world point above a hub object. Initialize stores
 * the type, raises the point by ICON_MARKER_OFFSET_Y and forces one placement. LateUpdate
 * re-places the marker only while one of the subclass's possibleVisibleBubbles is active, and then
 * only once per GetFramesToSkip interval. Opening, closing and icon selection are empty virtual
 * hooks for subclasses.
 */
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Utils;
using UnityEngine;

public class ParkHubIconMarker : MonoBehaviour
{
    protected enum ParkHubMarker
    {
        None,
        TooLowLevel,
        Ready,
        Completed
    }

    private const int ICON_MARKER_CAMERA_OFFSET = 300;
    /// <summary>
    /// Half of 300, so 150, passed with the full offset to the on-camera test.
    /// </summary>
    private const int ICON_MARKER_CAMERA_HALF_OFFSET = ICON_MARKER_CAMERA_OFFSET / 2;

    private const int ICON_MARKER_OFFSET_Y = 10;

    private ParkHubIconMarkersManager.ParkHubMarkers markerType;
    public ParkHubIconMarkersManager.ParkHubMarkers MarkerType { get { return markerType; } }

    protected Vector3 iconMarkerPosition;

    private int counter = 0;

    //The object for checking if it is visible to skip update
    protected GameObject[] possibleVisibleBubbles;

    //If it was visible last frame
    private bool isOnScreen;

    public void UpdatePosition(bool force = false)
    {
        Vector3 point;
        bool isOnCam = CameraUtils.Is2DObjectOnCamera(iconMarkerPosition, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_OFFSET, ICON_MARKER_CAMERA_OFFSET, out point);

        // Moves while on camera or when forced. It also moves once on the call where the marker
        // leaves the camera, since isOnScreen still holds last call's value. While it stays off
        // camera, it is not moved.
        if (isOnCam || force || (isOnScreen && !isOnCam))
        {
            gameObject.transform.position = point;
        }
        
        isOnScreen = isOnCam;
    }

    protected void LateUpdate()
    {
        if(possibleVisibleBubbles != null && possibleVisibleBubbles.Length > 0)
        {
            bool allBubblesAreInactive = true;

            for(int n = possibleVisibleBubbles.Length -1; n >= 0; n--)
            {
                if(possibleVisibleBubbles[n] != null && (possibleVisibleBubbles[n].activeSelf == true))
                {
                    allBubblesAreInactive = false;
                    break;
                }
            }

            if (allBubblesAreInactive)
                return;

            // Post-increment compares before adding. With GetFramesToSkip returning 2, counter
            // goes 0 and 1 (skip), then 2 (update, reset to 0), so the marker updates every third
            // frame.
            if(counter++ >= QualitySettings.Instance.GetFramesToSkip())
            {            
                UpdatePosition();

                counter = 0;
            }
        }
    }

    public virtual void Initialize(ParkHubIconMarkersManager.ParkHubMarkers type, Vector3 iconMarkerPosition)
    {
        markerType = type;

        //make it above the cube
        this.iconMarkerPosition = iconMarkerPosition + (ICON_MARKER_OFFSET_Y * Vector3.up);

        UpdatePosition(true);

        CloseMarkerBubble();
    }

    public virtual void OpenMarkerBubble()
    {

    }

    public virtual void CloseMarkerBubble()
    {

    }

    public virtual void UpdateIconMakerToUse()
    {

    }

    public virtual void UpdateBubbleVisibilities()
    {

    }

    #region UIButtons

    /// <summary>
    /// Asks the manager to close marker bubbles, passing None, before opening this marker's own
    /// bubble.
    /// </summary>
    public virtual void UI_LockedButtonPressed()
    {
        ParkHubIconMarkersManager.Instance.CloseIconMarkerBubbles(ParkHubIconMarkersManager.ParkHubMarkers.None);

        OpenMarkerBubble();
    }

    public virtual void UI_MarkerBubblePressed()
    {
        CloseMarkerBubble();
    }

    #endregion
}
