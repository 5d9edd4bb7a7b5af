/*
 * A Unity component that places a tappable icon bubble over a park entity, or over the park
 * entrance gate, and picks its sprite from a marker state. Initialize or
 * InitializeAsEntranceIconMarker must run first to fix a world-space anchor: the entity position
 * plus a height offset. While the button or label is active, LateUpdate projects that anchor to
 * the screen each frame. SetMarker records currentMarker and sets the sprite, then ShowMarker
 * decides visibility from currentMarker, the filter flag shouldShow and heatmap mode.
 * UI_IconMarkerButtonPressed acts on the entity's bricks or opens views according to
 * currentMarker, and in most branches it resets the marker to None.
 */
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;

public class ParkEntityIconMarker : MonoBehaviour
{
    /// <summary>
    /// Marker.None means no icon, and ShowMarker keeps the button inactive while it is current.
    /// </summary>
    public enum Marker
    {
        None,
        Broken,
        Disconnected,
        Collect,
        CollectFull,
        NotOpen,
        Gift,
        NewFrame,
        CollectAll,
        MiniGame,
        FireworksShow,
	Hearts		//note - want to keep adding to the end
    }

    // Metrics
    private const int MARKER_POSITION_OFFSET                 = 5;  // constant

    // Camera view
    private const int ICON_MARKER_CAMERA_OFFSET              = 200;
    /// <summary>
    /// Both camera offsets are passed only to CameraUtils.Is2DObjectOnCamera in SetPosition: the
    /// half value as the second and third arguments, the full value as the fourth and fifth.
    /// </summary>
    private const int ICON_MARKER_CAMERA_HALF_OFFSET         = 100;

    // private properties
    private static readonly string Flat_MerryGoRound = "Flat_MerryGoRound";
    /// <summary>
    /// Tag put on the button when a Collect marker is set on an entity whose identificationName
    /// equals Flat_MerryGoRound.
    /// </summary>
    private static readonly string ParkEntityIconMarkerUI_Collect_MGR = "ParkEntityIconMarkerUI_Collect_MGR";

    // properties
    public Marker currentMarker { get; private set; }

    // fields
    private float markerHeight                                  = 0.0f;              // set dynamically if we have bubbleHeight

    /// <summary>
    /// World-space point the marker is anchored to, before the height offset is added.
    /// </summary>
    private Vector3 entityPosition;             // Set when this gameobject is initialized
    private Vector3 markerHeightUp;             // Set when this gameobject is initialized
    /// <summary>
    /// Despite its name this holds a world-space point, entityPosition + markerHeightUp, which
    /// SetPosition projects to the view.
    /// </summary>
    private Vector3 entityScreenPosition;       // screen position of the entity it is attached to + adjusted y value

    // Reference to owned entity
    private ParkEntity parkEntity                                = null;

    /// <summary>
    /// Set only by InitializeAsEntranceIconMarker; it selects the entrance branch on tap and lets
    /// Collect replace CollectFull in SetMarker.
    /// </summary>
    private bool isEntranceMarker    = false;

    /// <summary>
    /// Filter result refreshed by OnShowIconFiltersUpdated; it starts true, so icons show until the
    /// filters say otherwise.
    /// </summary>
    private bool shouldShow = true;

    /// <summary>
    /// While true, ShowMarker returns early, SetMarker skips showing and HideMarker leaves the
    /// label box and text marker active.
    /// </summary>
    private bool inHeatmapMode = false;

    /// <summary>
    /// Fetched on the first CollectAll payout and reused after that.
    /// </summary>
    private MainHUDView mainHUDView;

    // marker buttons
    [SerializeField]    private Button                              iconMarkerButton;
    /// <summary>
    /// One sprite per marker; the wp variants replace the Collect and CollectAll sprites when a
    /// water park is being played.
    /// </summary>
    [SerializeField]    private Sprite                              brokenIcon;
    [SerializeField]    private Sprite                              disconnectedIcon;
    [SerializeField]    private Sprite                              collectIcon;
    [SerializeField]    private Sprite                              collectFullIcon;
    [SerializeField]    private Sprite                              notOpenIcon;
    [SerializeField]    private Sprite                              giftIcon;
    [SerializeField]    private Sprite                              newFrameIcon;
    [SerializeField]    private Sprite                              collectAllIcon;
    [SerializeField]    private Sprite                              miniGameIcon;
    [SerializeField]    private Sprite                              fireworksShowIcon;
    [SerializeField]    private Sprite                              wpCollectIcon;
    [SerializeField]    private Sprite                              wpCollectAllIcon;
    [SerializeField]	private Sprite				heartsIcon;

    /// <summary>
    /// Background box for the heatmap text; HideMarker turns it on only in heatmap mode, and
    /// ShowMarker always turns it off.
    /// </summary>
    [SerializeField]    private GameObject							        labelBoxGameObject;
    
    [SerializeField]    private bool                                skipFrame = true;

    /// <summary>
    /// Optional; every use is guarded by a null check.
    /// </summary>
    public ParkEntityTextMarker textMarker;

    private int counter = 0;

    /// <summary>
    /// Visibility result from the previous SetPosition call, needed to catch the frame the anchor
    /// leaves the screen.
    /// </summary>
    private bool isOnScreen;

    /// <summary>
    /// This MUST only be called once during the life cycle of this object
    /// </summary>
    public void Initialize(ParkEntity parkEntity)
    {
        // Stored first because SetEntityPosition reads it.
        this.parkEntity = parkEntity;

        // For coasters the height comes from the station data; if the brick is missing or its
        // bubbleHeight is 0, markerHeight stays 0 and the icon sits at the entity position. For
        // example, a bubbleHeight of 1.5 gives 1.5 * PARK_TILE_SIZE.
        if (parkEntity.parkEntityData is BYOCoasterData)
        {
            CoasterBrick coasterBrick = parkEntity.construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null && coasterBrick.GetCoasterStationData().bubbleHeight > 0.0f)
            {
                markerHeight = coasterBrick.GetCoasterStationData().bubbleHeight * ParkConstants.PARK_TILE_SIZE;
            }
        }
        else if ((parkEntity.parkEntityData as BaseParkEntityData) != null)
        {
            // A bubbleHeight of zero falls back to one block, so the icon never sits at ground
            // level; for example a height of 2 gives 2 * PARK_TILE_SIZE above the entity.
            markerHeight = (((parkEntity.parkEntityData as BaseParkEntityData).bubbleHeight == 0) ? 1 : (parkEntity.parkEntityData as BaseParkEntityData).bubbleHeight) * ParkConstants.PARK_TILE_SIZE;
        }
        else
        {
            // Entities with any other data type get a height of one tile.
            markerHeight = ParkConstants.PARK_TILE_SIZE;
        }
        
        // Must be computed before SetEntityPosition, which adds it to the entity position.
        markerHeightUp = Vector3.up * markerHeight;

        SetEntityPosition();

        // Outside a friend's park the marker starts hidden; when visiting, the button keeps
        // whatever active state it already had.
        if (!SystemManager.IsVisitingFriendPark())
        {
            HideMarker();
        }
    }
    
    /// <summary>
    /// Anchors the marker to the middle of the entrance gate instead of an entity, so parkEntity
    /// stays unset on this path.
    /// </summary>
    public void InitializeAsEntranceIconMarker(World world)
    {
        isEntranceMarker = true;
        // The entrance bubble sits three tiles above its anchor.
        markerHeight = ParkConstants.PARK_TILE_SIZE * 3;
        markerHeightUp = Vector3.up * markerHeight;

        // With a width of 10, center is 5 and blocks 5 and 4 of row 0 are averaged, which lands on
        // the boundary between the two middle columns; with a width of 11 the same two blocks are
        // used, half a tile left of the true middle.
        int center = world.WorldWidthSize / 2;

        WorldBlock centerRightBlock = world[center, 0];
        WorldBlock centerLeftBlock = world[center - 1, 0];

        Vector3 middlePositionOfGate = (centerRightBlock.Get3DPosition() + centerLeftBlock.Get3DPosition()) / 2.0f;
        // Moves the anchor three tiles toward negative z from row 0.
        middlePositionOfGate.z -= ParkConstants.PARK_TILE_SIZE * 3.0f;

        // Set entity position
        entityPosition = middlePositionOfGate;
        // Set directly, because SetEntityPosition would read parkEntity, which is not set here.
        entityScreenPosition = entityPosition + markerHeightUp;

        HideMarker();
    }

    /// <summary>
    /// Recomputes the anchor from the entity. It needs parkEntity and markerHeightUp to be set
    /// already, so it can be called again after Initialize.
    /// </summary>
    public void SetEntityPosition()
    {
        entityPosition = parkEntity.GetPositionForIconMarker();
        entityScreenPosition = entityPosition + markerHeightUp;
    }

    /// <summary>
    /// Set World/Viewport position
    /// </summary>
    public void SetPosition(bool force = false)
    {
        Vector3 worldToView;
        // The check also outputs worldToView, the projected position the transforms are moved to.
        bool isOnScreenCurrent = CameraUtils.Is2DObjectOnCamera(entityScreenPosition, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_OFFSET, ICON_MARKER_CAMERA_OFFSET, out worldToView);

        // The third condition holds on the one frame the anchor goes from on-screen to off-screen.
        // It writes the off-screen position once so the icon does not stay at its last on-screen
        // spot. Later off-screen frames skip the write.
        if (isOnScreenCurrent || force || (isOnScreen && !isOnScreenCurrent))   // set the position off screen one last time
        {
            gameObject.transform.position = worldToView;

            // The text marker follows only while it is active.
            if (textMarker != null && textMarker.gameObject.activeSelf)
            {
                textMarker.transform.position = worldToView;
            }
        }

        // Kept for the next call's transition check.
        isOnScreen = isOnScreenCurrent;
    }

    /// <summary>
    /// Runs after every Update call, so the projection uses the camera state for this frame.
    /// </summary>
    public void LateUpdate()
    {
        // If any marker is active, update position
        if (iconMarkerButton.gameObject.activeSelf || labelBoxGameObject.activeSelf)
        {
            SetPosition();
        }
    }

    #region ICON STUFF

    /// <summary>
    /// Set Icon for marker to show
    /// </summary>
    public void SetMarker(Marker markerToShow)
    {
        // Most cases force SetPosition when the marker changes. LateUpdate moves the icon only
        // while it is active, so a newly revealed icon could otherwise appear at a stale position
        // for a frame.
        switch (markerToShow)
        {
            case Marker.Broken:
                if (currentMarker != Marker.Broken)
                {
                    SetPosition(true);
                }
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = brokenIcon;
                break;

            case Marker.Disconnected:
                if (currentMarker != Marker.Disconnected)
                {
                    SetPosition(true);
                }
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = disconnectedIcon;
                break;

            case Marker.Collect:
                // The break also skips assigning currentMarker, so the state stays CollectFull;
                // ShowMarker still runs after the switch.
                if (currentMarker == Marker.CollectFull && !isEntranceMarker)
                {
                    break;  // if its full, dont change the sprite for non-entrance buildings (for now).
                }
                if (currentMarker != Marker.Collect)
                {
                    SetPosition(true);
                }
                currentMarker = markerToShow;
                if (SystemManager.IsPlayingWaterPark())
                {
                    iconMarkerButton.image.sprite = wpCollectIcon;
                }
                else
                {
                    iconMarkerButton.image.sprite = collectIcon;
                }

                if (parkEntity != null && parkEntity.parkEntityData != null)
                {
                    if (parkEntity.parkEntityData.identificationName == Flat_MerryGoRound)
                    {
                        iconMarkerButton.tag = ParkEntityIconMarkerUI_Collect_MGR;
                    }
                }
                break;

            case Marker.CollectFull:
                // Going from Collect to CollectFull needs no repositioning, because the icon is
                // already showing in place.
                if (currentMarker != Marker.Collect && currentMarker != Marker.CollectFull)
                {
                    SetPosition(true);
                }
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = collectFullIcon;
                break;

            case Marker.NotOpen:
                if (currentMarker != Marker.NotOpen)
                {
                    SetPosition(true);
                }
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = notOpenIcon;
                break;

            case Marker.Gift:
                // Gift, NewFrame, Hearts and CollectAll reposition every time, even when the same
                // marker is set again.
                SetPosition(true);
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = giftIcon;
                break;

            case Marker.NewFrame:
                SetPosition(true);
                currentMarker = markerToShow;
                iconMarkerButton.image.sprite = newFrameIcon;
                break;

	    case Marker.Hearts:
		SetPosition(true);
		currentMarker = markerToShow;
		iconMarkerButton.image.sprite = heartsIcon;
		break;

            case Marker.CollectAll:
                SetPosition(true);
                currentMarker = markerToShow;
                if (SystemManager.IsPlayingWaterPark())
                {
                    iconMarkerButton.image.sprite = wpCollectAllIcon;
                }
                else
                {
                    iconMarkerButton.image.sprite = collectAllIcon;
                }
                break;

            case Marker.MiniGame:
                // Outside the main park these markers change nothing, though ShowMarker still runs
                // after the switch.
                if (SystemManager.IsPlayingMainPark())
                {
                    // On the entrance, a pending collect bubble takes priority over the mini-game
                    // bubble.
                    if (isEntranceMarker && (currentMarker == Marker.Collect || currentMarker == Marker.CollectFull))
                    {
                        break;  // dont override the current marker
                    }
                    if (currentMarker != Marker.MiniGame)
                    {
                        SetPosition(true);
                    }
                    currentMarker = markerToShow;
                    iconMarkerButton.image.sprite = miniGameIcon;
                }
                break;

            case Marker.FireworksShow:
                if (SystemManager.IsPlayingMainPark())
                {
                    if (isEntranceMarker && (currentMarker == Marker.Collect || currentMarker == Marker.CollectFull))
                    {
                        break;  // dont override the current marker
                    }
                    if (currentMarker != Marker.FireworksShow)
                    {
                        SetPosition(true);
                    }
                    currentMarker = markerToShow;
                    iconMarkerButton.image.sprite = fireworksShowIcon;
                }
                break;

            // Clears the state but leaves the sprite in place; ShowMarker then hides the button
            // because the marker is None.
            case Marker.None:
            default:
                currentMarker = Marker.None;
                break;
        }

        // Set show/hide
        if (!inHeatmapMode)
        {
            // In heatmap mode the new state is still recorded, but the icon stays hidden until
            // heatmap mode ends.
            ShowMarker();
        }
    }
        
    /// <summary>
    /// Hide the icon marker
    /// </summary>
    public void HideMarker()
    {
        if (iconMarkerButton != null)
        {
            iconMarkerButton.gameObject.SetActive(false);
        }

        // Label and text follow the heatmap flag, so hiding the icon does not remove a heatmap
        // label.
        labelBoxGameObject.SetActive(inHeatmapMode);

        if (textMarker != null)
        {
            textMarker.gameObject.SetActive(inHeatmapMode);
        }
    }
        
    /// <summary>
    /// Show the icon marker
    /// </summary>
    public void ShowMarker()
    {
        if (inHeatmapMode)
        {
            return;
        }

        if (iconMarkerButton != null)
        {
            // The button is active only if the filter allows it and a marker is set.
            iconMarkerButton.gameObject.SetActive(shouldShow && currentMarker != Marker.None);
        }

        labelBoxGameObject.SetActive(false);
    }
    #endregion

    /// <summary>
    /// User pressed user interface button
    /// </summary>
    public void UI_IconMarkerButtonPressed()
    {
        // Closes any open expansion marker before handling this tap.
        ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();

        if (isEntranceMarker)
        {
            // SetMarker(None) must come before SetSecondaryIconMarkers, or the reset would
            // overwrite whatever secondary marker the entrance sets.
            if (currentMarker == Marker.Collect || currentMarker == Marker.CollectFull)
            {
                ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
                parkEntrance.CollectCash();
                SetMarker(Marker.None);
                parkEntrance.SetSecondaryIconMarkers();
            }
            else if (currentMarker == Marker.FireworksShow)
            {
                ParkManager.currentParkManager.UnselectCurrentParkEntity();
                ViewManager.Instance.AddView(ViewEnum.FireworksInfoPopup);

                // After the fireworks popup opens, the bubble falls back to MiniGame if a free
                // game is available, or clears otherwise.
                if (MiniGamesManager.Instance.CanPlayFreeMiniGame())
                {
                    SetMarker(Marker.MiniGame);
                }
                else
                {
                    SetMarker(Marker.None);
                }
            }
            else if (currentMarker == Marker.MiniGame)
            {
                MiniGamesManager.Instance.OpenMiniGamePopupFromBubble();
                SetMarker(Marker.None);
            }
        }
        else
        {
            // Entity markers are handled by the brick that matches the marker.
            switch (currentMarker)
            {
                case Marker.Broken:
                    // Repairs if the entity has a breakable brick; the marker is cleared either
                    // way.
                    BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
                    if (breakableBrick != null)
                    {
                        breakableBrick.Repair();
                    }
                    SetMarker(Marker.None);
                    break;

                case Marker.Disconnected:
                case Marker.NotOpen:
                    // These markers select the entity through an event and leave the marker as it
                    // is.
                    EventSystem.Dispatch<ParkEditorEvent>(ParkEditorEvent.ParkEntitySelected, parkEntity);
                    break;

                case Marker.Collect:
                case Marker.CollectFull:
                    CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                    if (collectableBrick != null)
                    {
                        collectableBrick.CollectCash();

                        // Dispatches the tutorial step only while a sequence is running, sequence
                        // 1005 is complete and sequence 10052 is not.
                        if (TutorialManager.Instance.IsInSequence &&
                            TutorialManager.Instance.IsSequenceCompleted(1005) &&
                            !TutorialManager.Instance.IsSequenceCompleted(10052))
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ClaimCollectMission");
                        }
                    }
                    SetMarker(Marker.None);
                    break;

                case Marker.Gift:
                    // This handler does not reset the marker for Gift, NewFrame or Hearts.
                    VisitingGiftManager.Instance.CollectGift(parkEntity);
                    break;

                case Marker.NewFrame:
                    ScreenshotManager.Instance.OnNewFrameBubbleTapped();
                    break;

		case Marker.Hearts:
		    SecurityGuardBrick securityGuardBrick = parkEntity.construction.GetBrick<SecurityGuardBrick>();
		    if (securityGuardBrick != null)
		    {
			securityGuardBrick.GiveHearts();
		    }
		    break;

                case Marker.CollectAll:
                    InfluenceBrick influenceBrick = parkEntity.construction.GetBrick<InfluenceBrick>();
                    if (influenceBrick != null)
                    {
                        bool isWaterPark = SystemManager.IsPlayingWaterPark();

                        // The balance is read before collecting so the HUD can animate from the
                        // old value to the new one.
                        ulong existingBalance = 0;
                        if (isWaterPark)
                        {
                            existingBalance = Wallet.Instance.FameCurrency;
                        }
                        else
                        {
                            existingBalance = Wallet.Instance.SoftCurrency;
                        }

                        // Collect
                        ulong addAmount = 0;
                        List<ParkEntity> influencedEntities = influenceBrick.GetListOfInfluencedEntities();
                        foreach (ParkEntity entity in influencedEntities)
                        {
                            CollectableBrick influencedCollectableBrick = entity.construction.GetBrick<CollectableBrick>();
                            if (influencedCollectableBrick != null)
                            {
                                // Each entity's cash is floored before summing; for example, 2.7
                                // and 3.9 add up to 2 + 3 = 5.
                                addAmount += (ulong)System.Math.Floor(influencedCollectableBrick.Cash);
                                influencedCollectableBrick.CollectCash(false, true);
                            }
                        }

                        // Feedback, VFX, the HUD animation, the delay reset and analytics happen
                        // only if at least one whole unit was collected; the marker is cleared
                        // either way.
                        if (addAmount >= 1)
                        {
                            // HUD animation feedback
                            UIFeedbackView.AddCoinsCollectedUIElement(influenceBrick.entity.gameObject.transform.position, addAmount, true);

                            // VFX particles
                            if (isWaterPark)
                            {
                                parkEntity.PlayCollectVFX(CurrencyTypeEnum.Fame);
                            }
                            else
                            {
                                parkEntity.PlayCollectVFX(CurrencyTypeEnum.Coin);
                            }

                            // HUD animation
                            if (mainHUDView == null)
                            {
                                // If the HUD view cannot be obtained, the animation is skipped.
                                mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
                            }
                            if (mainHUDView != null)
                            {
                                if (isWaterPark)
                                {
                                    mainHUDView.StartRefreshLerpFameCurrency(existingBalance, Wallet.Instance.FameCurrency);
                                }
                                else
                                {
                                    mainHUDView.StartRefreshLerpSoftCurrency(existingBalance, Wallet.Instance.SoftCurrency);
                                }
                            }

                            // reset delay on this building
                            if (parkEntity.ParkEntityComponentInstance != null)
                            {
                                parkEntity.ParkEntityComponentInstance.ResetCollectorBubbleDelay();
                            }
                            
                            // Analytics
                            string vipStatusForAnalytics = AnalyticsWrapper.NotVIPStatus;
                            // The status is VIP if currently VIP, previous VIP if the purchase
                            // history contains either VIP subscription pack, and not VIP
                            // otherwise.
                            if(InAppPurchaseManager.Instance.isVIP)
                            {
                                vipStatusForAnalytics = AnalyticsWrapper.VIPStatus;
                            }
                            else if(Shop.Instance.PurchasedPack.Contains(AnalyticsWrapper.Subscription_VIP) || Shop.Instance.PurchasedPack.Contains(AnalyticsWrapper.Subscription_VIP_599) )
                            {
                              
                                vipStatusForAnalytics = AnalyticsWrapper.PreviousVIPStatus;
                            }
                            
                            // Sends the status together with the player's current level.
                            AnalyticsWrapper.SendEvent(AnalyticsConstants.CollectorBuildingEventName, 
                                                       new Dictionary<string, object>(){
                                                           {
                                                                "collectorVIPStatus", vipStatusForAnalytics
                                                            },
                                                           {
                                                               "collectorPlayerLevel", Account.Instance.PlayerLevel
                                                           }
                                                        });
                        }
                    }
                    SetMarker(Marker.None);
                    break;

                case Marker.None:
                default:
                    break;
            }            
        }
    }

    #region HEATMAP
    /// <summary>
    /// The flag is set before HideMarker, so HideMarker turns the label box on instead of off.
    /// </summary>
    public void SetHeatmapMode(string value)
    {
        inHeatmapMode = true;

        HideMarker();

        if (this.textMarker != null && this.textMarker.labelText != null)
        {
            // Places the label at once rather than waiting for LateUpdate.
            SetPosition(true);

            labelBoxGameObject.SetActive(true);
            textMarker.gameObject.SetActive(true);
            textMarker.labelText.text = value;
        }
    }

    /// <summary>
    /// Only clears the flag; the label and icon stay as they are until the next SetMarker,
    /// ShowMarker or HideMarker call.
    /// </summary>
    public void SetRegularMode()
    {
        inHeatmapMode = false;
    }
    #endregion

    /// <summary>
    /// Settings on whether or not to show certain icon markers
    /// </summary>
    public void OnShowIconFiltersUpdated()
    {
        // The filter is evaluated for the marker current at call time; a later SetMarker does not
        // refresh shouldShow.
        shouldShow = ParkEntitiesIconMarkerManager.Instance.ShouldShowIconMarkerType(currentMarker);

        ShowMarker();

        // Tapping is controlled through the Button component's enabled state, separately from the
        // icon's visibility.
        iconMarkerButton.enabled = ParkEntitiesIconMarkerManager.Instance.ShouldAllowTapping();
    }
}
