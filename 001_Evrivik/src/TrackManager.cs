using UnityEngine;

/// <summary>
/// Owns the track view of the HUD and turns it on or off (the tutorial hides it). Made on first use when the
/// scene has none.
/// </summary>
public class TrackManager : MonoBehaviour
{
    private static TrackManager instance;

    [SerializeField]
    private GameObject trackView;

    public static TrackManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("TrackManager").AddComponent<TrackManager>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    public void ActivateOrDesactivateTrackView(bool active)
    {
        if (trackView != null)
        {
            trackView.SetActive(active);
        }
    }
}
