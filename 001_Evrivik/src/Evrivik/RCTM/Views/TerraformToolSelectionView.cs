/*
 * Drives the terraform editor's tool bar, where a row of category toggles picks path painting,
 * fence placing, grass painting or the camera. Each choice is broadcast through EventSystem, and
 * the path and fence style ids are kept in static fields so they survive reopening the view.
 * TransitionIn swaps HUD views, applies the level lock and water-park skins, shows the scenario
 * path limit and starts a staggered pop-in of the toggles; TransitionOut reverses the registration
 * and HUD changes. While registered, HandleEvent slides the HUD off screen when path painting
 * starts and back when it ends, then recounts placed paths against the scenario limit.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    #region Restricted
    public class TerraformToolSelectionView : BaseView, IEventObserver
    {
        /// <summary>
        /// Last chosen path style icon. It is static, so Awake on a newly created view can put it
        /// back on the toggle.
        /// </summary>
        public static Sprite selectedPathTypeSprite = null;
        /// <summary>
        /// True when path is already the active tool, so the next tap on its toggle opens or closes
        /// the style menu instead of only selecting the tool.
        /// </summary>
        private bool pathToggleAlreadyOn;

        /// <summary>
        /// Fence counterparts of the path icon and already-on flag above.
        /// </summary>
        public static Sprite selectedFenceTypeSprite = null;
        private bool fenceToggleAlreadyOn;

        [SerializeField] private GenericCategoryToggle paintPathToggle;
        [SerializeField] private FenceMenu pathMenu;
        [SerializeField] private GameObject placingPathLimitation;
        [SerializeField] private Text placingPathLimitationText;

        [Space]
        [SerializeField] private GenericCategoryToggle paintGrassToggle;

        [Space]
        [SerializeField] private GenericCategoryToggle fenceToggle;
        [SerializeField] private Image lockImage;
        [SerializeField] private Material greyscaleMaterial;
        [SerializeField] private FenceMenu fenceMenu;

        [Space]
        [SerializeField] private GenericCategoryToggle cameraToggle;

        [Space]
        [SerializeField] private GenericCategoryToggle[] toggles;

        [Space]
        [SerializeField] private Button closeButton;

        [Space]
        [SerializeField] private Transform hudElementsTransform;
        /// <summary>
        /// Duration and target world Y of the tween that moves hudElementsTransform off screen
        /// while a path is painted.
        /// </summary>
        [SerializeField] private float viewHideAnimationTime = 0.5f;
        [SerializeField] private float hiddenViewYPosition;

        [Header("Water Park")]
        [SerializeField] private Sprite wpPathSprite;
        [SerializeField] private Image fenceGround;
        [SerializeField] private Sprite wpFenceGroundSprite;
        [SerializeField] private Sprite wpFenceSprite;
        [SerializeField] private Sprite wpEraserSprite;
        [SerializeField] private Sprite wpCloseMenuSprite;

        private static readonly string NewLine = "\n";
        private static readonly Color PlacingLimitationRed = new Color(1f, 0.27f, 0.27f);

        /// <summary>
        /// Local Y that every toggle is snapped to before its pop animation replays.
        /// </summary>
        private static int TogglesFinalYPosition = 88;

        /// <summary>
        /// Active tool. Picking the same tool again skips the toggle's selected-state setup.
        /// </summary>
        private TerraformTools currentSelectedTool = TerraformTools.None;

        /// <summary>
        /// Static style ids sent with the PaintPathToggleOn and FenceToggleOn events; they persist
        /// across view instances.
        /// </summary>
        public static int selectedPathTypeID = (int)PathID.NORMAL;
        public static int selectedFenceTypeID = (int)FenceStyles.Classic;
        /// <summary>
        /// When false, UI_CancelButton refuses to close and shows a popup instead.
        /// </summary>
        public static bool CanBeClosed = true;

        /// <summary>
        /// Set only once MakeTogglesVisible finishes. Until then, selecting a tool does not switch
        /// its pop animation to a vertical slide.
        /// </summary>
        private bool areTogglesInitialized = false;
        private bool isViewInHiddenState = false;
        private float hudElementsYPos;
        private Tween curTween;

        /// <summary>
        /// One cached one-second wait is reused by ForceTerraformMenuControlPosition. The handle
        /// lets a later hide or show stop a pending run.
        /// </summary>
        private WaitForSeconds forceMenuPositionWait = new WaitForSeconds(1f);
        private IEnumerator forceMenuPositionCoroutine = null;

        /// <summary>
        /// Path limit state is filled only in limited-path scenarios. pathLimitation stays -1
        /// otherwise, and UpdatePathLimitationText does nothing while worldObject is null.
        /// </summary>
        private World worldObject = null;
        private int pathLimitation = -1;
        private int startingPathCount = 0;
        private int currentPathCount = 0;

        public TerraformToolSelectionView()
        {
        }

        /// <summary>
        /// Restores the icons of styles chosen while an earlier instance was open. It starts with
        /// path counted as already on, matching TransitionIn selecting the path tool.
        /// </summary>
        protected void Awake()
        {
            if (selectedPathTypeSprite != null)
            {
                paintPathToggle.SetIconSprite(selectedPathTypeSprite);
            }

            if (selectedFenceTypeSprite != null)
            {
                fenceToggle.SetIconSprite(selectedFenceTypeSprite);
            }

            fenceToggleAlreadyOn = false;
            pathToggleAlreadyOn = true;

            isViewInHiddenState = false;
        }

        #region View Transitions
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            // Cleared so that selections made during the pop-in keep their current animation mode
            // until MakeTogglesVisible sets this back to true.
            areTogglesInitialized = false;

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

            ViewManager viewManager = ViewManager.Instance;

            // While the editor is open, the marker view shows only disconnected markers and the
            // wallet and options HUD views are removed. TransitionOut resets the marker filter
            // with null.
            viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MODULE_PARK_ICON_MARKERS, new ParkEntitiesIconMarkersView.IconMarkerTypeFilter[] { ParkEntitiesIconMarkersView.IconMarkerTypeFilter.ShowDisconnected });
            viewManager.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD_WALLET, null);
            viewManager.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD_OPTIONS, null);

            // Greys out the fence toggle for low-level players before the default tool is chosen.
            RefreshFenceToggleLock();

            // Path is the tool selected on every open. This dispatches PaintPathToggleOn with the
            // stored path style id.
            PaintPathToggleOn();

            // The counter appears only in a scenario with a positive path amount; zero or less
            // hides it.
            if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.currentScenario.LimitedPathAmount > 0)
            {
                placingPathLimitation.SetActive(true);

                if (ParkManager.currentParkManager != null)
                {
                    worldObject = ParkManager.currentParkManager.GetWorld();
                    pathLimitation = ScenarioManager.Instance.currentScenario.LimitedPathAmount;
                    // Baseline for the counter. For example, 30 pathfinding blocks gives a start
                    // of 24, and PaintingPathEnded later adds builds to it and subtracts
                    // demolitions.
                    startingPathCount = worldObject.GetPathFindingBlocksCount() - 6;
                    currentPathCount = startingPathCount;
                    UpdatePathLimitationText();
                }
            }
            else { 
                placingPathLimitation.SetActive(false);
            }

            // Event registration and the hide/show tween both depend on the HUD transform, so
            // without it the view never reacts to painting events. Its current Y is stored as the
            // position to return to.
            if (hudElementsTransform != null)
            {
                EventSystem.Register(this,
                    typeof(TerraformEditorEvent));

                hudElementsYPos = hudElementsTransform.position.y;
            }

            // Starts the staggered toggle pop-in on CoroutineRunner.
            CoroutineRunner.RunCoroutine(MakeTogglesVisible());

            // Water park sessions replace the path, fence, fence ground, eraser and close icons.
            // Because this runs after Awake, it overrides any restored style icon.
            if (SystemManager.IsPlayingWaterPark())
            {
                paintPathToggle.SetIconSprite(wpPathSprite);
                fenceToggle.SetIconSprite(wpFenceSprite);
                fenceGround.sprite = wpFenceGroundSprite;
                paintGrassToggle.SetIconSprite(wpEraserSprite);
                closeButton.image.sprite = wpCloseMenuSprite;
            }

            base.TransitionIn(onInComplete);
        }

        /// <summary>
        /// Waits 0.2 s, then, in array order, snaps each toggle to TogglesFinalYPosition, replays
        /// its pop animation and waits 0.05 s. With 4 toggles, the last one starts 0.35 s after the
        /// view opens.
        /// </summary>
        private IEnumerator MakeTogglesVisible()
        {
            yield return new WaitForSeconds(0.2f);

            // One wait instance is reused for every iteration.
            WaitForSeconds waitForSeconds = new WaitForSeconds(0.05f);

            for (int i = 0, c = toggles.Length; i < c; i++)
            {
                GenericCategoryToggle toggle = toggles[i];

                // Set Y position back to final position
                Vector3 pos = toggle.transform.localPosition;
                pos.y = TogglesFinalYPosition;
                toggle.transform.localPosition = pos;

                // Play pop-in animation
                toggle.PopAnim.Replay();

                // Wait for delay
                yield return waitForSeconds;
            }

            areTogglesInitialized = true;
        }

        /// <summary>
        /// Undoes TransitionIn. It stops any pending menu-position coroutine, and when the HUD
        /// transform exists it unregisters from events and kills a running tween. It then cleans
        /// memory, plays the close sound and clears the marker filter.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            if(forceMenuPositionCoroutine != null)
            {
                CoroutineRunner.StopCoroutine(forceMenuPositionCoroutine);
            }

            if (hudElementsTransform != null)
            {
                EventSystem.Unregister(this,
                    typeof(TerraformEditorEvent));

                if (curTween != null && curTween.IsPlaying())
                {
                    curTween.Kill();
                }
            }

            MemoryCleaner.CleanMemory();

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

            ViewManager viewManager = ViewManager.Instance;

            viewManager.UpdateView(Evrivik.RCTM.GeneratedEnums.ViewEnum.MODULE_PARK_ICON_MARKERS, null);

            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// While an overlay is open the editor stays open; otherwise back behaves like the cancel
        /// button.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();

            if (ViewManager.Instance.IsOverlayOpen())
            {
                return;
            }

            UI_CancelButton();
        }
        #endregion

        #region UI
        /// <summary>
        /// Below level 7, every image under the fence toggle gets the greyscale material and the
        /// lock icon shows. At level 7 or above, the material is set to null and the lock is
        /// hidden.
        /// </summary>
        private void RefreshFenceToggleLock()
        {
            Material targetMat = Account.Instance.PlayerLevel < 7 ? greyscaleMaterial : null;

            var imgs = fenceToggle.Rect.GetComponentsInChildren<Image>();

            for (int i = 0, c = imgs.Length; i < c; i++)
            {
                imgs[i].material = targetMat;
            }

            lockImage.gameObject.SetActive(Account.Instance.PlayerLevel < 7);
        }

        /// <summary>
        /// Closing dispatches CancelButtonPressed and WorldChanged, then removes this view. If the
        /// tutorial is past the construction-category step but not the claim-path step, it also
        /// sends the ClaimPathMission tutorial event.
        /// </summary>
        public void UI_CancelButton()
        {
            if (CanBeClosed)
            {
                EventSystem.Dispatch(TerraformEditorEvent.CancelButtonPressed);
                EventSystem.Dispatch(TerraformEditorEvent.WorldChanged);

                ViewManager.Instance.RemoveView(viewID, null);

                if (TutorialManager.Instance.IsSequenceCompleted(TutorialSequence.PARK_CONSTRUCTION_1_CONSTRUCTION_CATEGORY_SELECTED) &&
                    !TutorialManager.Instance.IsSequenceCompleted(TutorialSequence.PARK_CONSTRUCTION_2_CLAIM_PATH_MISSION))
                {
                    EventSystem.Dispatch(TutorialEvent.Tutorial,
                        "ClaimPathMission");
                }
            }
            else
            {
                // Any popup already showing is removed first, so the refusal message is added
                // fresh.
                ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, null);
                ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, Localization.Instance.GetLocalizedString("menu__terraform__cannot_close_during_tuto"));
            }
        }

        /// <summary>
        /// When path is already the tool, a tap opens or closes the path style menu. The first tap
        /// only marks path as on and closes that menu. The tab sound is skipped while any effect is
        /// still playing.
        /// </summary>
        public void UI_PaintPathToggleOn()
        {
            if (paintPathToggle.IsOn)
            {
                if (pathToggleAlreadyOn)
                {
                    pathMenu.ToggleFenceMenuVisibility();
                }
                else
                {
                    pathToggleAlreadyOn = true;
                    pathMenu.CloseFenceMenu();
                }

                if (!SoundManager.Instance.IsSoundFXPlaying())
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
                }

                PaintPathToggleOn();
            }
        }

        /// <summary>
        /// Shared by the toggle handler, TransitionIn and UI_PathTypeSelected. It closes the fence
        /// menu, applies the selected state only when switching from another tool, moves the arrow
        /// offset to the path menu and dispatches the stored path style id.
        /// </summary>
        public void PaintPathToggleOn()
        {
            fenceToggleAlreadyOn = false;

            fenceMenu.CloseFenceMenu();

            if (currentSelectedTool != TerraformTools.Path)
            {
                // After the pop-in, the toggle's animation is switched once to a vertical slide;
                // slide stays true afterwards, so the change is not repeated.
                if (!paintPathToggle.PopAnim.slide && areTogglesInitialized)
                {
                    paintPathToggle.PopAnim.slide = true;
                    paintPathToggle.PopAnim.horizontal = false;
                }

                paintPathToggle.SetSelectedState();
            }

            // Both arrows are cleared first so that only the path menu ends up offset.
            ResetArrowsOffset();

            pathMenu.SetArrowOffset(true);

            currentSelectedTool = TerraformTools.Path;

            EventSystem.Dispatch(TerraformEditorEvent.PaintPathToggleOn, selectedPathTypeID);
        }

        /// <summary>
        /// Grass has no style menu, so both menus close and neither path nor fence counts as
        /// already on; the next tap on those toggles only selects them. Unlike path and fence, the
        /// event is dispatched before the selected state is applied.
        /// </summary>
        public void UI_PaintGrassToggleOn()
        {
            if (paintGrassToggle.IsOn)
            {
                pathToggleAlreadyOn = false;
                fenceToggleAlreadyOn = false;

                fenceMenu.CloseFenceMenu();
                pathMenu.CloseFenceMenu();

                if (!SoundManager.Instance.IsSoundFXPlaying())
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
                }

                EventSystem.Dispatch(TerraformEditorEvent.PaintGrassToggleOn);

                if (currentSelectedTool != TerraformTools.Grass)
                {
                    if (!paintGrassToggle.PopAnim.slide && areTogglesInitialized)
                    {
                        paintGrassToggle.PopAnim.slide = true;
                        paintGrassToggle.PopAnim.horizontal = false;
                    }

                    paintGrassToggle.SetSelectedState();
                }

                ResetArrowsOffset();

                currentSelectedTool = TerraformTools.Grass;
            }
        }

        /// <summary>
        /// Same flow as grass, for the camera tool.
        /// </summary>
        public void UI_CameraToggleOn()
        {
            if (cameraToggle.IsOn)
            {
                pathToggleAlreadyOn = false;
                fenceToggleAlreadyOn = false;

                fenceMenu.CloseFenceMenu();
                pathMenu.CloseFenceMenu();

                if (!SoundManager.Instance.IsSoundFXPlaying())
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
                }

                EventSystem.Dispatch(TerraformEditorEvent.CameraToggleOn);

                if (currentSelectedTool != TerraformTools.Camera)
                {
                    if (!cameraToggle.PopAnim.slide && areTogglesInitialized)
                    {
                        cameraToggle.PopAnim.slide = true;
                        cameraToggle.PopAnim.horizontal = false;
                    }

                    cameraToggle.SetSelectedState();
                }

                ResetArrowsOffset();

                currentSelectedTool = TerraformTools.Camera;
            }
        }

        /// <summary>
        /// Fence version of UI_PaintPathToggleOn: the first tap selects the tool, and later taps
        /// open or close the fence style menu.
        /// </summary>
        public void UI_FenceToggleOn()
        {
            if (fenceToggle.IsOn)
            {
                if (fenceToggleAlreadyOn)
                {
                    fenceMenu.ToggleFenceMenuVisibility();
                }
                else
                {
                    fenceToggleAlreadyOn = true;
                    fenceMenu.CloseFenceMenu();
                }

                if (!SoundManager.Instance.IsSoundFXPlaying())
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
                }

                ToggleFencesOn();
            }
        }

        /// <summary>
        /// In the main park, a player below level 7 gets a lock popup (only if none is showing),
        /// and a locked style opens the style change confirmation with its fence id; in both cases
        /// nothing is selected. Elsewhere, or once unlocked, the style id and icon are stored
        /// statically and the fence tool is reselected.
        /// </summary>
        public void UI_FenceTypeSelected(TerraformFenceButton fenceButton)
        {
            if (SystemManager.IsPlayingMainPark())
            {
                if (Account.Instance.PlayerLevel < 7)
                {
                    if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY))
                    {
                        ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, Localization.Instance.GetLocalizedString("menu__terraform__locked_fence_by_plvl"));
                    }

                    return;
                }
                else if (fenceButton.IsFenceLocked())
                {
                    ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.HUD_STYLE_TYPE_CHANGE_CONFIRMATION, fenceButton.GetFenceID());
                    return;
                }
            }

            fenceMenu.CloseFenceMenu();

            // Marks fences as already on, so the next tap on the toggle opens the style menu.
            fenceToggle.IsOn = true;
            fenceToggleAlreadyOn = true;

            selectedFenceTypeSprite = fenceButton.GetSpriteUsed();
            fenceToggle.SetIconSprite(selectedFenceTypeSprite);
            selectedFenceTypeID = fenceButton.FenceButtonID;

            ToggleFencesOn();
        }

        #region MENUS SCRIPTS
        /// <summary>
        /// Only one style menu is open at a time. Opening one closes the other, and calling this on
        /// a menu that is already open closes it.
        /// </summary>
        public void UI_OpenMenu(FenceMenu menu)
        {
            if (menu == fenceMenu)
            {
                pathMenu.CloseFenceMenu();
            }
            else if (menu == pathMenu)
            {
                fenceMenu.CloseFenceMenu();
            }

            if (menu.FenceMenuOpened)
            {
                menu.CloseFenceMenu();
            }
            else
            {
                menu.OpenFenceMenu();
            }
        }

        /// <summary>
        /// Path style picks have no level or lock check, unlike fence picks.
        /// </summary>
        public void UI_PathTypeSelected(TerraformFenceButton fenceButton)
        {
            pathMenu.CloseFenceMenu();

            paintPathToggle.IsOn = true;
            pathToggleAlreadyOn = true;

            selectedPathTypeSprite = fenceButton.GetSpriteUsed();
            paintPathToggle.SetIconSprite(selectedPathTypeSprite);
            selectedPathTypeID = (int)fenceButton.FenceButtonID;

            PaintPathToggleOn();
        }
        #endregion
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Selecting fences clears the path already-on flag and closes the path menu. Below level 7
        /// the tool is still selected, but FenceToggleOn carries Fence.DONT_DRAW_ID instead of the
        /// chosen style, and a lock popup appears if none is up.
        /// </summary>
        private void ToggleFencesOn()
        {
            pathToggleAlreadyOn = false;
            pathMenu.CloseFenceMenu();

            if (currentSelectedTool != TerraformTools.Fence)
            {
                if (!fenceToggle.PopAnim.slide && areTogglesInitialized)
                {
                    fenceToggle.PopAnim.slide = true;
                    fenceToggle.PopAnim.horizontal = false;
                }

                fenceToggle.SetSelectedState();
            }

            ResetArrowsOffset();

            fenceMenu.SetArrowOffset(true);

            currentSelectedTool = TerraformTools.Fence;

            if(Account.Instance.PlayerLevel < 7)
            {
                if (!ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY))
                {
                    ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.FRAME_POPUP_MESSAGE_OVERLAY, Localization.Instance.GetLocalizedString("menu__terraform__locked_fence_by_plvl"));
                }

                EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, Fence.DONT_DRAW_ID);
            }
            else
            {
                EventSystem.Dispatch(TerraformEditorEvent.FenceToggleOn, selectedFenceTypeID);
            }
        }

        private void ResetArrowsOffset()
        {
            fenceMenu.SetArrowOffset(false);
            pathMenu.SetArrowOffset(false);
        }
        #endregion

        /// <summary>
        /// Only TerraformEditorEvent values are handled. Other events, and enum values besides the
        /// two cases, are ignored.
        /// </summary>
        public void HandleEvent(
            IComparable gameEvent,
            object data)
        {
            if (gameEvent is TerraformEditorEvent)
            {
                switch ((TerraformEditorEvent)gameEvent)
                {
                    case TerraformEditorEvent.PaintingPathStart:
                        {
                            // The flag means only the first of repeated start events hides the
                            // HUD.
                            if (!isViewInHiddenState)
                            {
                                isViewInHiddenState = true;

                                // A pending position fix from the previous end event would
                                // otherwise snap the HUD back while it is meant to be hidden.
                                if (forceMenuPositionCoroutine != null)
                                {
                                    CoroutineRunner.StopCoroutine(forceMenuPositionCoroutine);
                                    forceMenuPositionCoroutine = null;
                                }

                                if (curTween != null && curTween.IsPlaying())
                                {
                                    curTween.Kill();
                                }

                                fenceMenu.CloseFenceMenu();
                                pathMenu.CloseFenceMenu();

                                // Slides the HUD to hiddenViewYPosition with a cubic ease-in after
                                // both style menus are closed.
                                curTween = hudElementsTransform
                                    .DOMoveY(hiddenViewYPosition, viewHideAnimationTime)
                                    .SetEase(Ease.InCubic);
                            }

                            break;
                        }
                    case TerraformEditorEvent.PaintingPathEnded:
                        {
                            if (isViewInHiddenState)
                            {
                                isViewInHiddenState = false;

                                // Tweens back to the stored Y, then starts a fresh coroutine that
                                // forces that Y one second later if the HUD is not there.
                                curTween = hudElementsTransform
                                    .DOMoveY(hudElementsYPos, viewHideAnimationTime)
                                    .SetEase(Ease.OutCubic);

                                if (forceMenuPositionCoroutine != null)
                                {
                                    CoroutineRunner.StopCoroutine(forceMenuPositionCoroutine);
                                }

                                forceMenuPositionCoroutine = ForceTerraformMenuControlPosition();
                                CoroutineRunner.RunCoroutine(forceMenuPositionCoroutine);
                            }

                            if (data != null)
                            {
                                // When sent, data must be an object[] whose first two items are
                                // boxed ints for built and demolished paths. For example, a start
                                // of 24 with 5 built and 2 demolished gives 27.
                                int buildDiff = (int)((object[])data)[0];
                                int demolishDiff = (int)((object[])data)[1];

                                currentPathCount = startingPathCount + buildDiff - demolishDiff;

                                UpdatePathLimitationText();
                            }

                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Waits one second, then sets the HUD to the stored Y if it differs. Only x and y are
        /// passed, so z becomes 0. The handle is cleared afterwards.
        /// </summary>
        private IEnumerator ForceTerraformMenuControlPosition()
        {
            yield return forceMenuPositionWait;

            if (hudElementsTransform.position.y != hudElementsYPos)
            {
                hudElementsTransform.position = new Vector3(hudElementsTransform.position.x, hudElementsYPos);
            }

            forceMenuPositionCoroutine = null;
        }

        /// <summary>
        /// Shows the count above the limit on two lines: white while the count is below the limit,
        /// red at or above it. For example, 27 of 30 is white and 30 of 30 is red.
        /// </summary>
        private void UpdatePathLimitationText()
        {
            if(worldObject != null)
            {
                placingPathLimitationText.text = currentPathCount + NewLine + pathLimitation;
                placingPathLimitationText.color = currentPathCount < pathLimitation ? Color.white : PlacingLimitationRed;
            }
        }

        #region TerraformTools Enum
        /// <summary>
        /// None only until the first selection; TransitionIn always selects Path.
        /// </summary>
        private enum TerraformTools
        {
            None,
            Path,
            Fence,
            Grass,
            Camera
        }
        #endregion
    }
    #endregion
}
