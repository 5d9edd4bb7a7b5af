/*
 * Lazily builds one shared manager that creates an icon marker for each landmark the current
 * scenario makes available and parents them all under a single holder GameObject. The constructor
 * loads each marker prefab from Resources, tags it with its landmark type, registers for six event
 * types and starts with everything hidden. HandleEvent turns game state, UI, wallet, campaign,
 * landmark and tutorial events into hide, show, refresh or reset calls on one marker or all of
 * them. Marker positions are computed once per park visit, guarded by hasUpdatedPositions. Dispose
 * unregisters, destroys the holder and clears the singleton, so the next Instance access rebuilds
 * everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using UnityEngine;

public class LandmarksIconMarkerManager : IEventObserver
{
    /// <summary>
    /// Resources paths for the marker prefabs, one per landmark type except None, each loaded only
    /// when the scenario reports that landmark as available.
    /// </summary>
    private static readonly string TrainStationMarkerPath = "Billboards/LandmarksIconMarkerUI";
    private static readonly string BillboardMarkerPath = "Billboards/LandmarksAdsIconMarkerUI";
    private static readonly string OfficeMarkerPath = "Billboards/LandmarksOfficeIconMarkerUI";
    private static readonly string MallMarkerPath = "Billboards/LandmarksTheMallIconMarkerUI";
    private static readonly string TradingFairMarkerPath = "Billboards/LandmarksTradingFairlIconMarkerUI";
    private static readonly string CasinoMarkerPath = "Billboards/LandmarksCasinoIconMarkerUI";
    private static readonly string HeliportMarkerPath = "Billboards/LandmarksHeliportIconMarkerUI";

    /// <summary>
    /// Prefix of a scene object path; FindSpawnpoint appends the enum name, so Casino is looked up
    /// as "LandmarksSpawnpoints/Casino".
    /// </summary>
    private static readonly string LandmarksSpawnpointsRoot = "LandmarksSpawnpoints/";

    /// <summary>
    /// When a Tutorial event carries exactly this string, the holder is shown and every marker is
    /// refreshed.
    /// </summary>
    private static readonly string TutorialFirstSequence = "Sequence1008";

    /// <summary>
    /// Null until Instance is first read, and set back to null by Dispose.
    /// </summary>
    private static LandmarksIconMarkerManager instance;

    /// <summary>
    /// The active flag of this holder is the one switch for the visibility of all markers, and
    /// OpenIconMarkerBubbles does nothing while it is off.
    /// </summary>
    private GameObject landmarkIconMarkersParent;
    /// <summary>
    /// Holds at most one marker per landmark type, since the constructor adds each type at most
    /// once; lookups return the first match.
    /// </summary>
    private List<LandmarkIconMarker> landmarkIconMarkers;

    /// <summary>
    /// False until the first normal, quit-coaster or quit-heatmaps state event, which then
    /// positions every marker once. ParkExited clears it, so the next park gets fresh positions.
    /// While it is false, opening the view does not show the holder.
    /// </summary>
    private bool hasUpdatedPositions;

    /// <summary>
    /// The same array is passed to Register and Unregister, so the subscriptions made in the
    /// constructor are the ones Dispose removes.
    /// </summary>
    private readonly Type[] eventsToListen = new Type[]
    {
        typeof(GameStateEvent),
        typeof(UIEvent),
        typeof(WalletEvents),
        typeof(CampaignBoostEvents),
        typeof(LandmarksEvents),
        typeof(TutorialEvent)
    };

    /// <summary>
    /// Cached 5-second wait, shared by every RemoveCollectVFXInstance run instead of allocating one
    /// per coin collect.
    /// </summary>
    private WaitForSeconds waitForSecondsVFXStopCoroutine = new WaitForSeconds(5f);

    /// <summary>
    /// None is not a real landmark; CloseIconMarkerBubbles and UpdateLandmarkIconMarkersState treat
    /// it as "every marker".
    /// </summary>
    public enum LandmarksMarker
    {
        None,
        TrainStation,
        Billboard,
        Office,
        Mall,
        TradingFair,
        Casino,
        Heliport
    }

    /// <summary>
    /// Private, so the only way to build the manager is through Instance. The list and holder are
    /// created first because the steps below and HideAllMarkers use them.
    /// </summary>
    private LandmarksIconMarkerManager()
    {
        landmarkIconMarkers = new List<LandmarkIconMarker>();
        landmarkIconMarkersParent = new GameObject();
        EventSystem.Register(this, eventsToListen);

        // One variable is reused for each prefab instance in turn; every block below follows the
        // same load, get component, initialize, parent and add sequence.
        GameObject iconMarkerInstance = null;

        // Init Train staition
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.TrainStation))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(TrainStationMarkerPath));
            TrainStationIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<TrainStationIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.TrainStation);
            // Passing false for worldPositionStays keeps the prefab's local layout relative to the
            // holder rather than its world position.
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Billboard
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.Billboard))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(BillboardMarkerPath));
            BillboardIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<BillboardIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.Billboard);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Office
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.Office))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(OfficeMarkerPath));
            OfficeIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<OfficeIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.Office);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Mall
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.Mall))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(MallMarkerPath));
            MallIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<MallIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.Mall);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Trading Fair
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.TradingFair))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(TradingFairMarkerPath));
            TradingFairIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<TradingFairIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.TradingFair);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Casino
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.Casino))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(CasinoMarkerPath));
            CasinoIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<CasinoIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.Casino);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Init Heliport
        if (ScenarioManager.Instance.IsLandmarkAvailable(LandmarksMarker.Heliport))
        {
            iconMarkerInstance = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(HeliportMarkerPath));
            HeliportIconMarker landmarkIconMarker = iconMarkerInstance.GetComponent<HeliportIconMarker>();
            landmarkIconMarker.Initialize(LandmarksMarker.Heliport);
            iconMarkerInstance.transform.SetParent(landmarkIconMarkersParent.transform, false);
            landmarkIconMarkers.Add(landmarkIconMarker);
        }

        // Bubbles are closed and the holder is deactivated, so nothing is visible until a game
        // state event, the first tutorial sequence or the view opening shows it.
        HideAllMarkers();
        hasUpdatedPositions = false;
    }

    /// <summary>
    /// Reading this creates the manager and its markers as a side effect; use IsActive to check
    /// whether it exists without building it.
    /// </summary>
    public static LandmarksIconMarkerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LandmarksIconMarkerManager();
            }

            return instance;
        }
    }

    public static bool IsActive()
    {
        return instance != null;
    }

    /// <summary>
    /// Clears the list and the static instance. A reference kept by a caller is unusable
    /// afterwards, while Instance builds a new manager with new markers.
    /// </summary>
    public void Dispose()
    {
        EventSystem.Unregister(this, eventsToListen);
        landmarkIconMarkers = null;
        UnityEngine.Object.Destroy(landmarkIconMarkersParent);
        landmarkIconMarkersParent = null;
        instance = null;
    }

    /// <summary>
    /// Builds the path from the prefix and the enum name, then finds it with GameObject.Find. A
    /// missing object returns Vector3.zero, which looks the same as a spawnpoint placed at the
    /// origin.
    /// </summary>
    public static Vector3 FindSpawnpoint(LandmarksMarker landmarksMarker)
    {
        string spawnpointName = new StringBuilder(LandmarksSpawnpointsRoot).Append(landmarksMarker.ToString()).ToString();
        GameObject spawnpointGameObject = GameObject.Find(spawnpointName);

        if (spawnpointGameObject != null)
        {
            return spawnpointGameObject.transform.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Ignored while the holder is hidden. Opening the Billboard bubble also dispatches an
    /// "OpenBillboard" tutorial event, but only if that marker exists.
    /// </summary>
    public void OpenIconMarkerBubbles(LandmarksMarker landmarkType)
    {
        if (!landmarkIconMarkersParent.activeSelf)
        {
            return;
        }

        LandmarkIconMarker landmarkIconMarker = GetLandmarkIconMarker(landmarkType);

        if (landmarkIconMarker != null)
        {
            landmarkIconMarker.OpenLandmarkBubble();

            if (landmarkType == LandmarksMarker.Billboard)
            {
                EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "OpenBillboard");
            }
        }
    }

    /// <summary>
    /// With a specific type, closes only that marker's bubble and skips a type that was never
    /// created; with None, closes every bubble.
    /// </summary>
    public void CloseIconMarkerBubbles(LandmarksMarker landmarkType = LandmarksMarker.None)
    {
        if (landmarkType != LandmarksMarker.None)
        {
            LandmarkIconMarker landmarkIconMarker = GetLandmarkIconMarker(landmarkType);

            if (landmarkIconMarker != null)
            {
                landmarkIconMarker.CloseLandmarkBubble();
            }
        }
        else
        {
            foreach (LandmarkIconMarker iconMarker in landmarkIconMarkers)
            {
                iconMarker.CloseLandmarkBubble();
            }
        }
    }

    /// <summary>
    /// Closes every bubble before deactivating the holder, so bubbles are closed when markers
    /// reappear. It leaves hasUpdatedPositions untouched.
    /// </summary>
    public void HideAllMarkers()
    {
        foreach (LandmarkIconMarker iconMarker in landmarkIconMarkers)
        {
            iconMarker.CloseLandmarkBubble();
        }

        landmarkIconMarkersParent.SetActive(false);
    }

    /// <summary>
    /// A specific type refreshes only that marker and ignores a missing one; None refreshes every
    /// marker, as after a level change or the first tutorial sequence.
    /// </summary>
    public void UpdateLandmarkIconMarkersState(LandmarksMarker type = LandmarksMarker.None)
    {
        if (type != LandmarksMarker.None)
        {
            LandmarkIconMarker landmarkIconMarker = GetLandmarkIconMarker(type);

            if (landmarkIconMarker != null)
            {
                landmarkIconMarker.UpdateIconMakerToUse();
            }
        }
        else
        {
            foreach (LandmarkIconMarker iconMarker in landmarkIconMarkers)
            {
                iconMarker.UpdateIconMakerToUse();
            }
        }
    }

    /// <summary>
    /// Restores one marker's defaults; used when a train station campaign stops, a billboard
    /// cooldown ends or an office collect finishes.
    /// </summary>
    public void ResetLandmarkValues(LandmarksMarker type)
    {
        LandmarkIconMarker landmarkIconMarker = GetLandmarkIconMarker(type);

        if (landmarkIconMarker != null)
        {
            landmarkIconMarker.ResetValuesToDefault();
        }
    }

    /// <summary>
    /// Linear search over at most seven markers; returns null when the scenario did not make that
    /// landmark available, and callers check for that.
    /// </summary>
    public LandmarkIconMarker GetLandmarkIconMarker(LandmarksMarker landmarkType)
    {
        foreach (LandmarkIconMarker landmarkIconMarker in landmarkIconMarkers)
        {
            if (landmarkIconMarker.LandmarkType == landmarkType)
            {
                return landmarkIconMarker;
            }
        }

        return null;
    }

    /// <summary>
    /// The holder is always moved under the view, but it is shown only when tutorial sequence 1 is
    /// complete and positions have already been computed; otherwise it keeps its current active
    /// state.
    /// </summary>
    public void OnTrainStationIconMarkersViewOpened(GameObject viewGameObject)
    {
        landmarkIconMarkersParent.transform.SetParent(viewGameObject.transform, false);

        if (TutorialManager.IsSequence1Completed() && hasUpdatedPositions)
        {
            landmarkIconMarkersParent.SetActive(true);
        }
    }

    /// <summary>
    /// Moves the holder back to the scene root before hiding it, so it survives the view's
    /// GameObject going away.
    /// </summary>
    public void OnTrainStationIconMarkersViewClosed()
    {
        landmarkIconMarkersParent.transform.SetParent(null, false);
        landmarkIconMarkersParent.SetActive(false);
    }

    /// <summary>
    /// Dispatches on the runtime enum type of the event; data is read only by the office collect
    /// and tutorial cases.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.NormalGameState:
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    // Only the first of these state events after construction or after ParkExited
                    // positions the markers; later ones just reshow them.
                    if (!hasUpdatedPositions)
                    {
                        hasUpdatedPositions = true;

                        foreach (LandmarkIconMarker iconMarker in landmarkIconMarkers)
                        {
                            iconMarker.UpdatePosition(true);
                        }
                    }

                    // Showing waits for tutorial sequence 1, but positioning above runs
                    // regardless.
                    if (TutorialManager.IsSequence1Completed())
                    {
                        landmarkIconMarkersParent.SetActive(true);
                    }

                    break;
                // Every building, editing, heatmap and clean-UI state hides all markers and closes
                // their bubbles.
                case GameStateEvent.CleanUIGameState:
                case GameStateEvent.EntityBuildingState:
                case GameStateEvent.TerraformEditorState:
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                    HideAllMarkers();
                    break;
                // Only resets the flag; visibility is left to the other state events.
                case GameStateEvent.ParkExited:
                    hasUpdatedPositions = false;
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.BuildButtonPressed:
                    HideAllMarkers();
                    break;
                case UIEvent.AddLevelEvent:
                case UIEvent.SetLevelEvent:
                    // A level change can affect any landmark, so every marker is refreshed.
                    UpdateLandmarkIconMarkersState(LandmarksMarker.None);
                    break;
            }
        }
        else if (gameEvent is WalletEvents)
        {
            WalletEvents walletEvent = (WalletEvents)gameEvent;
            switch (walletEvent)
            {
                case WalletEvents.OnAttractivenessChanged:
                    {
                        // Only the train station marker reacts to attractiveness changes.
                        UpdateLandmarkIconMarkersState(LandmarksMarker.TrainStation);
                    }
                    break;
            }
        }
        else if (gameEvent is CampaignBoostEvents)
        {
            CampaignBoostEvents campaignBoostEvent = (CampaignBoostEvents)gameEvent;

            switch (campaignBoostEvent)
            {
                case CampaignBoostEvents.OnTrainStationCampaignStopped:
                    {
                        ResetLandmarkValues(LandmarksMarker.TrainStation);
                    }
                    break;
            }
        }
        else if (gameEvent is LandmarksEvents)
        {
            switch ((LandmarksEvents)gameEvent)
            {
                case LandmarksEvents.OnBillboardCooldownFinished:
                    {
                        ResetLandmarkValues(LandmarksMarker.Billboard);
                    }

                    break;
                case LandmarksEvents.OnBillboardCooldownStarted:
                    {
                        UpdateLandmarkIconMarkersState(LandmarksMarker.Billboard);
                    }

                    break;
                case LandmarksEvents.OnOfficeCollectAllStarted:
                    {
                        UpdateLandmarkIconMarkersState(LandmarksMarker.Office);
                    }

                    break;
                case LandmarksEvents.OnOfficeCollectAllFinished:
                    {
                        // The reset runs for any payload; the effects below need the collected
                        // amount as a ulong.
                        ResetLandmarkValues(LandmarksMarker.Office);

                        if (data is ulong)
                        {
                            Transform officeBuildingTransform = ParkManager.currentPark.officeBuildingSoftCollectTransform;

                            // The effect is spawned only when both the park's office transform and
                            // the shared prefab exist; the coin popup and sound below do not
                            // depend on this.
                            if (officeBuildingTransform != null && ParkEntityComponent.softCollectVFXPrefab != null)
                            {
                                GameObject softCollectVFXPrefabInstance = UnityEngine.Object.Instantiate(ParkEntityComponent.softCollectVFXPrefab);
                                softCollectVFXPrefabInstance.transform.SetParent(officeBuildingTransform, false);
                                ParticleSystem softCollectVFXPrefabInstanceParticleSystem = softCollectVFXPrefabInstance.GetComponentInChildren<ParticleSystem>();

                                if (softCollectVFXPrefabInstanceParticleSystem != null)
                                {
                                    softCollectVFXPrefabInstanceParticleSystem.Play();
                                }
                                else
                                {
                                    // With no ParticleSystem found under the instance, the office
                                    // transform's own GameObject is activated instead.
                                    officeBuildingTransform.gameObject.SetActive(true);
                                }

                                // Schedules destruction of the effect instance after the cached
                                // 5-second wait.
                                CoroutineRunner.RunCoroutine(RemoveCollectVFXInstance(softCollectVFXPrefabInstance));
                            }

                            OfficeIconMarker officeIconMarker = GetLandmarkIconMarker(LandmarksMarker.Office) as OfficeIconMarker;

                            if (officeIconMarker != null)
                            {
                                // Shows a coins-collected popup at the office marker's position
                                // with the amount from data, e.g. a payload of 250 displays 250
                                // coins.
                                UIFeedbackView.AddCoinsCollectedUIElement(officeIconMarker.OfficePosition, (ulong)data, true);
                            }

                            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
                        }
                    }

                    break;

                case LandmarksEvents.OnHeliportStateChanged:
                    {
                        UpdateLandmarkIconMarkersState(LandmarksMarker.Heliport);
                    }

                    break;
            }
        }
        else if (gameEvent is TutorialEvent)
        {
            TutorialEvent tutorialEvent = (TutorialEvent)gameEvent;

            switch (tutorialEvent)
            {
                case TutorialEvent.Tutorial:
                    // Any other payload type, or any other sequence id, is ignored.
                    if (data is string)
                    {
                        string tutorialSequence = (string)data;

                        if (tutorialSequence == TutorialFirstSequence)
                        {
                            landmarkIconMarkersParent.SetActive(true);
                            UpdateLandmarkIconMarkersState();
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Waits 5 seconds and then destroys the effect; a null instance ends the coroutine at once.
    /// </summary>
    private IEnumerator RemoveCollectVFXInstance(GameObject collectVFXPrefabInstance)
    {
        if (collectVFXPrefabInstance != null)
        {
            yield return waitForSecondsVFXStopCoroutine;
            UnityEngine.Object.Destroy(collectVFXPrefabInstance);
            // Only clears the local parameter; the destroyed object is not referenced anywhere
            // else here.
            collectVFXPrefabInstance = null;
        }
    }
}
