/*
 * Keeps one billboard icon marker per park entity, keyed by the entity's intGuid, plus a separate
 * entrance marker, and shows or hides them as game-state and UI events arrive. Each marker is
 * instantiated from a Resources prefab that is loaded once and cached. Icon markers go under one
 * holder object and their companion text markers go under a second holder, and both holders are
 * created by Initialize. Initialize must run before markers are added or filters are set, because
 * those calls use the dictionary, filter list and holders it creates. Opening the marker view
 * attaches the holders to the view and subscribes to events, and closing it detaches them and
 * unsubscribes. A filter list set by UpdateShowIconFilters decides which marker types may show and
 * whether tapping is allowed.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// HandleEvent receives events from EventSystem only between OnParkEntitiesIconMarkersViewOpened
/// and OnParkEntitiesIconMarkersViewClosed, since those methods register and unregister this
/// observer.
/// </summary>
public class ParkEntitiesIconMarkerManager : IEventObserver
{
    /// <summary>
    /// Created lazily by Instance and set back to null by Dispose, so the next Instance access
    /// builds a fresh manager that needs Initialize again.
    /// </summary>
    private static ParkEntitiesIconMarkerManager instance = null;

    private ParkEntityIconMarker entranceIconMarker = null;
    /// <summary>
    /// Remembers whether the entrance marker should be visible, so UpdateAndShowEntranceIconMarker
    /// can change the icon without overriding an earlier hide or heatmap mode.
    /// </summary>
    private bool entranceIconMarkerEnabled = false;
    /// <summary>
    /// Null until Initialize and again after Dispose; GetIconMarker and RemoveParkEntityIconMarker
    /// return early in that case.
    /// </summary>
    private Dictionary<int, ParkEntityIconMarker> parkEntitiesIconMarkers = null;
    /// <summary>
    /// An empty list means no filtering: every marker type passes and tapping is allowed.
    /// </summary>
    private List<ParkEntitiesIconMarkersView.IconMarkerTypeFilter> iconMarkerFilters = null;

    private const string PARK_ENTITY_MARKER_PATH = @"Billboards/ParkEntityIconMarkerUI";
    private const string PARK_ENTITY_MARKER_TEXT_PATH = @"Billboards/ParkEntityIconMarkerText";
    /// <summary>
    /// Static, so its value outlives a single manager instance; it is set to true only by the
    /// normal-state branch of HandleEvent and to false by every other game-state branch except
    /// ParkExited.
    /// </summary>
    private static bool canUpdateCollectorDelay = false;

    /// <summary>
    /// Resources.Load runs only while this field is null, so later markers reuse the loaded prefab.
    /// </summary>
    private GameObject cachedResourceMarker = null;
    private GameObject cachedTextResourceMarker = null;
    /// <summary>
    /// Holds every icon marker, including the entrance marker, so toggling this one object shows or
    /// hides all icons at once.
    /// </summary>
    private GameObject iconMarkersParent = null;
    /// <summary>
    /// Holds the text markers; HeatmapsState is the only event that makes it visible.
    /// </summary>
    private GameObject textMarkersParent = null;
    /// <summary>
    /// Ensures all entity markers are repositioned once, on the first return to a normal state
    /// after construction or after ParkExited.
    /// </summary>
    private bool hasUpdatedPositions = false;

    private readonly Type[] eventsToListen =
    {
        typeof(GameStateEvent),
        typeof(UIEvent)
    };

    /// <summary>
    /// Private so that instances come only from Instance.
    /// </summary>
    private ParkEntitiesIconMarkerManager() 
    {
        this.hasUpdatedPositions = false;
    }

    public static ParkEntitiesIconMarkerManager Instance
    {
        get
        {
            if (ParkEntitiesIconMarkerManager.instance == null)
            {
                ParkEntitiesIconMarkerManager.instance = new ParkEntitiesIconMarkerManager();
            }

            return ParkEntitiesIconMarkerManager.instance;
        }
    }

    /// <summary>
    /// Unlike Instance, this reports whether the singleton exists without creating it.
    /// </summary>
    public static bool IsActive()
    {
        return ParkEntitiesIconMarkerManager.instance != null;
    }

    public static bool CanUpdateCollectorDelay
    {
        get
        {
            return canUpdateCollectorDelay;
        }
    }

    public GameObject CachedResourceMarker
    {
        get
        {
            if (cachedResourceMarker == null)
            {
                cachedResourceMarker = Resources.Load<GameObject>(PARK_ENTITY_MARKER_PATH);
            }

            return cachedResourceMarker;
        }
    }

    public GameObject CachedTextResourceMarker
    {
        get
        {
            if (cachedTextResourceMarker == null)
            {
                cachedTextResourceMarker = Resources.Load<GameObject>(PARK_ENTITY_MARKER_TEXT_PATH);
            }

            return cachedTextResourceMarker;
        }
    }

    /// <summary>
    /// The new holders start as scene root objects until a view opens and adopts them.
    /// </summary>
    public void Initialize()
    {
        this.parkEntitiesIconMarkers = new Dictionary<int, ParkEntityIconMarker>();
        this.entranceIconMarker = null;
        this.entranceIconMarkerEnabled = false;
        this.iconMarkerFilters = new List<ParkEntitiesIconMarkersView.IconMarkerTypeFilter>();
        this.iconMarkersParent = new GameObject();
        this.textMarkersParent = new GameObject();
    }

    /// <summary>
    /// Only the two holders are destroyed explicitly; markers parented under them are destroyed
    /// with them, because Unity destroys children along with their parent.
    /// </summary>
    public void Dispose()
    {
        ParkEntitiesIconMarkerManager.instance = null;
        this.parkEntitiesIconMarkers = null;
        this.entranceIconMarker = null;
        GameObject.Destroy(this.iconMarkersParent);
        this.iconMarkersParent = null;
        GameObject.Destroy(this.textMarkersParent);
        this.textMarkersParent = null;
    }

    public void OnParkEntitiesIconMarkersViewOpened(GameObject viewGameObject)
    {
        Transform viewTransform = viewGameObject.transform;
        // Passing false for worldPositionStays keeps each holder's local transform values relative
        // to the view.
        this.iconMarkersParent.transform.SetParent(viewTransform, false);
        this.iconMarkersParent.SetActive(true);
        this.textMarkersParent.transform.SetParent(viewTransform, false);
        // Text markers start hidden and appear only once HeatmapsState arrives.
        this.textMarkersParent.SetActive(false);

        EventSystem.Register(this, this.eventsToListen);
    }

    public void OnParkEntitiesIconMarkersViewClosed()
    {
        // Detaching to the scene root keeps the holders, and the markers under them, alive after
        // the view goes away.
        this.iconMarkersParent.transform.SetParent(null, false);
        this.iconMarkersParent.SetActive(false);
        this.textMarkersParent.transform.SetParent(null, false);
        this.textMarkersParent.SetActive(false);

        EventSystem.Unregister(this, this.eventsToListen);
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            GameStateEvent stateEvent = (GameStateEvent)gameEvent;

            switch (stateEvent)
            {
                // Heatmap state is the only case that shows text markers alongside the icons.
                case GameStateEvent.HeatmapsState:
                    this.iconMarkersParent.SetActive(true);
                    this.textMarkersParent.SetActive(true);
                    canUpdateCollectorDelay = false;
                    break;

                // Returning to regular play shows icons, hides text and allows collector-delay
                // updates; the first such event after Initialize or ParkExited also repositions
                // every entity marker.
                case GameStateEvent.NormalGameState:
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    this.iconMarkersParent.SetActive(true);
                    this.textMarkersParent.SetActive(false);
                    canUpdateCollectorDelay = true;
                    
                    if (!hasUpdatedPositions)
                    {
                        hasUpdatedPositions = true;
                        UpdateParkEntitiesIconMarkerPosition();
                    }
                    break;

                // Building, editing and clean-UI states hide both holders.
                case GameStateEvent.EntityBuildingState:
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.CleanUIGameState:
                case GameStateEvent.OpenParkEntityEditorHUDView:
                    this.iconMarkersParent.SetActive(false);
                    this.textMarkersParent.SetActive(false);
                    canUpdateCollectorDelay = false;
                    break;

                // Only clears the flag, so the next normal-state event repositions the markers;
                // visibility is left as it is.
                case GameStateEvent.ParkExited:
                    this.hasUpdatedPositions = false;
                    break;

                // Any other game-state event turns collector-delay updates off without changing
                // visibility.
                default:
                    canUpdateCollectorDelay = false;
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            // These UI events toggle only the icon holder; the text holder keeps its current
            // state.
            switch((UIEvent)gameEvent)
            {
                case UIEvent.OpenPackPressed:
                case UIEvent.PurchaseRecapStarted:
                case UIEvent.GiftRecapStarted:
                case UIEvent.CardUpgradePressed:
                    this.iconMarkersParent.SetActive(false);
                    break;
                case UIEvent.OpenPackEnded:
                case UIEvent.PurchaseRecapEnded:
                case UIEvent.CardUpgradeEnded:
                    this.iconMarkersParent.SetActive(true);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The new entrance marker starts enabled; it takes the current world from ParkManager instead
    /// of a park entity.
    /// </summary>
    public void AddParkEntranceIconMarker()
    {
        // do not create more than one entrance icon marker object
        this.RemoveParkEntranceIconMarker();

        // The prefab must carry a ParkEntityIconMarker component, since GetComponent is used
        // without a null check.
        GameObject iconMarkerGameObject = GameObject.Instantiate<GameObject>(this.CachedResourceMarker);
        this.entranceIconMarker = iconMarkerGameObject.GetComponent<ParkEntityIconMarker>();
        this.entranceIconMarker.InitializeAsEntranceIconMarker(ParkManager.currentParkManager.GetWorld());
        this.entranceIconMarker.transform.SetParent(this.iconMarkersParent.transform, false);
        this.entranceIconMarkerEnabled = true;

        // The text marker is linked through the icon's textMarker field but parented under the
        // text holder, so its visibility follows that holder.
        GameObject textMarkerGameObject = GameObject.Instantiate<GameObject>(this.CachedTextResourceMarker);
        this.entranceIconMarker.textMarker = textMarkerGameObject.GetComponent<ParkEntityTextMarker>();
        textMarkerGameObject.transform.SetParent(this.textMarkersParent.transform, false);
    }

    /// <summary>
    /// Clearing the enabled flag means a later UpdateAndShowEntranceIconMarker hides rather than
    /// shows.
    /// </summary>
    public void RemoveParkEntranceIconMarker()
    {
        if (this.entranceIconMarker != null)
        {
            GameObject.Destroy(this.entranceIconMarker.gameObject);
            this.entranceIconMarkerEnabled = false;
        }
    }

    /// <summary>
    /// The marker type is always applied, but visibility follows entranceIconMarkerEnabled; for
    /// example, after SetParkEntranceIconMarkerToHeatmapMode clears the flag, an update changes the
    /// icon and keeps it hidden.
    /// </summary>
    public void UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker marker)
    {
        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarker.SetMarker(marker);

            if (this.entranceIconMarkerEnabled)
            {
                this.entranceIconMarker.ShowMarker();
            }
            else
            {
                this.entranceIconMarker.HideMarker();
            }
        }
    }

    /// <summary>
    /// Setting the flag here makes later UpdateAndShowEntranceIconMarker calls show the marker.
    /// </summary>
    public void ShowEntranceIconMarker()
    {
        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarkerEnabled = true;
            this.entranceIconMarker.ShowMarker();
        }
    }

    public void HideEntranceIconMarker()
    {
        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarkerEnabled = false;
            this.entranceIconMarker.HideMarker();
        }
    }

    /// <summary>
    /// Clears the enabled flag as well, and SetParkEntranceIconMarkerToRegularMode does not set it
    /// back, so ShowEntranceIconMarker is needed to make later updates visible again.
    /// </summary>
    public void SetParkEntranceIconMarkerToHeatmapMode(string value)
    {
        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarkerEnabled = false;
            this.entranceIconMarker.SetHeatmapMode(value);
        }
    }

    public void SetParkEntranceIconMarkerToRegularMode()
    {
        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarker.SetRegularMode();
        }
    }

    public ParkEntityIconMarker GetEntranceIconMarker()
    {
        return this.entranceIconMarker;
    }

    /// <summary>
    /// Entities without a UniqueId are ignored, and a second call for the same intGuid returns
    /// early, so each entity gets at most one marker.
    /// </summary>
    public void AddParkEntityIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity == null || !parkEntity.UniqueId.HasValue)
        {
            return;
        }

        if (this.parkEntitiesIconMarkers.ContainsKey(parkEntity.intGuid))
        {
            // do not create more than one object for the same park entity
            return;
        }

        GameObject iconMarkerGameObject = GameObject.Instantiate<GameObject>(this.CachedResourceMarker);
        ParkEntityIconMarker parkEntityIconMarker = iconMarkerGameObject.GetComponent<ParkEntityIconMarker>();
        parkEntityIconMarker.Initialize(parkEntity);

        this.parkEntitiesIconMarkers[parkEntity.intGuid] = parkEntityIconMarker;
        iconMarkerGameObject.transform.SetParent(this.iconMarkersParent.transform, false);

        GameObject textMarkerGameObject = GameObject.Instantiate<GameObject>(this.CachedTextResourceMarker);
        parkEntityIconMarker.textMarker = textMarkerGameObject.GetComponent<ParkEntityTextMarker>();
        textMarkerGameObject.transform.SetParent(this.textMarkersParent.transform, false);
    }

    /// <summary>
    /// The entity position is refreshed before the marker is set; nothing happens for an entity
    /// that has no marker.
    /// </summary>
    public void UpdateAndShowParkEntityIconMarker(ParkEntity parkEntity, ParkEntityIconMarker.Marker marker)
    {
        ParkEntityIconMarker iconMarker = this.GetIconMarker(parkEntity);

        if (iconMarker != null)
        {
            iconMarker.SetEntityPosition();
            iconMarker.SetMarker(marker);
            iconMarker.ShowMarker();
        }
    }

    /// <summary>
    /// With hideHeatmapMarker true, the marker is also returned to regular mode before it is
    /// hidden.
    /// </summary>
    public void HideParkEntityIconMarker(ParkEntity parkEntity, bool hideHeatmapMarker)
    {
        ParkEntityIconMarker iconMarker = this.GetIconMarker(parkEntity);

        if (iconMarker != null)
        {
            if (hideHeatmapMarker)
            {
                iconMarker.SetRegularMode();
            }

            iconMarker.HideMarker();
        }
    }

    /// <summary>
    /// Calls SetPosition(true) on each entity marker; the entrance marker is not in the dictionary,
    /// so it is not included.
    /// </summary>
    public void UpdateParkEntitiesIconMarkerPosition()
    {
        Dictionary<int, ParkEntityIconMarker>.ValueCollection markers = this.parkEntitiesIconMarkers.Values;

        foreach (ParkEntityIconMarker marker in markers)
        {
            marker.SetPosition(true);
        }
    }

    public void SetParkEntityIconMarkerToHeatmapMode(ParkEntity parkEntity, string value)
    {
        ParkEntityIconMarker iconMarker = this.GetIconMarker(parkEntity);

        if (iconMarker != null)
        {
            iconMarker.SetHeatmapMode(value);
        }
    }

    public void SetParkEntityIconMarkerToRegularMode(ParkEntity parkEntity)
    {
        ParkEntityIconMarker iconMarker = this.GetIconMarker(parkEntity);

        if (iconMarker != null)
        {
            iconMarker.SetRegularMode();
        }
    }

    /// <summary>
    /// Returns null for a null entity, an entity without a UniqueId, a manager before Initialize or
    /// after Dispose, or an entity that has no marker.
    /// </summary>
    public ParkEntityIconMarker GetIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity == null || !parkEntity.UniqueId.HasValue || this.parkEntitiesIconMarkers == null)
        {
            return null;
        }

        ParkEntityIconMarker marker = null;
        this.parkEntitiesIconMarkers.TryGetValue(parkEntity.intGuid, out marker);
        return marker;
    }

    /// <summary>
    /// Destroys the marker's GameObject and drops its dictionary entry; unknown entities are
    /// ignored.
    /// </summary>
    public void RemoveParkEntityIconMarker(ParkEntity parkEntity)
    {
        if (parkEntity == null || !parkEntity.UniqueId.HasValue || this.parkEntitiesIconMarkers == null)
        {
            return;
        }

        ParkEntityIconMarker marker = null;
        this.parkEntitiesIconMarkers.TryGetValue(parkEntity.intGuid, out marker);

        if (marker != null)
        {
            GameObject.Destroy(marker.gameObject);
            this.parkEntitiesIconMarkers.Remove(parkEntity.intGuid);
        }
    }

    /// <summary>
    /// Replaces the filter list wholesale, and null or empty input clears filtering; every entity
    /// marker and the entrance marker are then notified of the change.
    /// </summary>
    public void UpdateShowIconFilters(ParkEntitiesIconMarkersView.IconMarkerTypeFilter[] filters = null)
    {
        this.iconMarkerFilters.Clear();

        if (filters != null && filters.Length > 0)
        {
            for (int i = 0; i < filters.Length; ++i)
            {
                this.iconMarkerFilters.Add(filters[i]);
            }
        }

        foreach (KeyValuePair<int, ParkEntityIconMarker> keyValuePair in this.parkEntitiesIconMarkers)
        {
            keyValuePair.Value.OnShowIconFiltersUpdated();
        }

        if (this.entranceIconMarker != null)
        {
            this.entranceIconMarker.OnShowIconFiltersUpdated();
        }
    }

    /// <summary>
    /// With no filters every type passes, even in a friend's park; with filters set, a friend's
    /// park lets only Gift through, and it still needs ShowGift.
    /// </summary>
    public bool ShouldShowIconMarkerType(ParkEntityIconMarker.Marker marker)
    {
        if (this.iconMarkerFilters.Count == 0)
        {
            return true;
        }

        if (SystemManager.IsVisitingFriendPark() && marker != ParkEntityIconMarker.Marker.Gift)
        {
            return false;
        }

        // Each type passes only if its matching filter is present; Collect and CollectFull share
        // ShowCollect. For example, with filters {ShowCollect}, CollectFull returns true and
        // Broken returns false. Types not listed here fall through to false.
        switch(marker)
        {
            case ParkEntityIconMarker.Marker.Broken:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowBroken))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.Disconnected:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowDisconnected))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.Collect:
            case ParkEntityIconMarker.Marker.CollectFull:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowCollect))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.NotOpen:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowNotOpen))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.Gift:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowGift))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.NewFrame:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowNewFrame))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.Hearts:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowHearts))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.CollectAll:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowCollectAll))
                {
                    return true;
                }

                break;
            case ParkEntityIconMarker.Marker.MiniGame:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowMiniGame))
                {
                    return true;
                }
                break;
            case ParkEntityIconMarker.Marker.FireworksShow:
                if (this.iconMarkerFilters.Contains(ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowFireworksShow))
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// Tapping is allowed only while no filter is active.
    /// </summary>
    public bool ShouldAllowTapping()
    {
        return this.iconMarkerFilters.Count == 0;
    }
}
