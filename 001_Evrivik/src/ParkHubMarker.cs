using UnityEngine;

/// <summary>
/// Start and OnDestroy are virtual; overrides should call base to keep the tap subscription paired.
/// </summary>
public class ParkHubMarker : MonoBehaviour
{
    public ParkHubIconMarkersManager.ParkHubMarkers markerType;

    // Start is called before the first frame update
    public virtual void Start()
    {
        InputSystem.onTap += OnTapHandler;

        if (markerType == ParkHubIconMarkersManager.ParkHubMarkers.MainPark)
        {
            //Loading Tutorial data
            if(!TutorialManager.Instance.isLoaded)
                TutorialManager.Instance.Load();
            
            //Dispatch 1st Tutorial & 2nd Tutorial
            Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ParkHub");
            // Both tutorials are dispatched after loading, so they run against loaded progress.
            Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ScenarioHub");
        }
    }

    public virtual void OnDestroy()
    {
        // Unsubscribing is required because onTap is a static event; without it, destroyed markers
        // would stay subscribed and still receive taps.
        InputSystem.onTap -= OnTapHandler;
    }

    private void OnTapHandler(Vector2 tapPosition)
    {
        //OnTap will do raycast to find marker hit, and check if its the current game object
        Collider colliderHit = Evrivik.RCTM.Utils.CameraUtils.RaycastFromInput(tapPosition);
        // Every marker hears every tap, so only the marker whose own collider was hit reacts. A
        // miss returns null and does nothing.
        if (colliderHit != null && colliderHit.gameObject == gameObject)
        {
            //call the marker tap in park hub manager
            if (markerType == ParkHubIconMarkersManager.ParkHubMarkers.MainPark)
            {
                ParkHubManager.Instance.ParkHubMarkerTapped(markerType);
            }
            else
            {
                ParkHubIconMarkersManager.Instance.OpenIconMarkerBubbles(markerType);
            }
        }
    }
}
