/*
 * Runs the photo booth screen, from choosing a frame to taking a picture and sharing it.
 * TransitionIn switches the game to screenshot state, empties or removes the other HUD views,
 * subscribes to ScreenshotManager's screenshot callback and caches the player's social profile
 * picture and name. Choosing a frame loads its corner sprites from Resources and may show a level
 * or profile overlay, while a locked frame shows a tooltip instead. UI_TakeScreenshot hides the
 * controls and asks ScreenshotManager for a picture, and OnScreenshotTaken shows the result in the
 * share view. TransitionOut unsubscribes and either restores the gameplay views or switches
 * MainHUD to the scenario-ended view.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
    public class ScreenshotHUDView : BaseView
    {
        /// <summary>
        /// Prefix joined to each corner image name before Resources.Load, so a name "X" loads
        /// "PhotoBoothFrames/X".
        /// </summary>
        private static readonly string PictureFramesResourcesFolder = "PhotoBoothFrames/";

        /// <summary>
        /// Compared with the selected frame's identificationName to decide whether the level text
        /// or the Facebook overlay is shown.
        /// </summary>
        private static readonly string PictureFrameLevel = "Frame_Level";
        private static readonly string PictureFrameFacebook = "Frame_Facebook";

        // Frames
        [Header("Frames")]
        [SerializeField] private Image topLeftImage;
        [SerializeField] private Image topRightImage;
        [SerializeField] private Image bottomLeftImage;
        [SerializeField] private Image bottomRightImage;
        [SerializeField] private Text levelText;

        [SerializeField] private GameObject facebookFrameGameobject;
        [SerializeField] private Image facebookFrameProfile;
        [SerializeField] private Text facebookFrameText;

        [Header("Final View")]
        [SerializeField] private GameObject shareView;
        [SerializeField] private Image screenshotIphoneImage;
        [SerializeField] private Image screenshotIpadImage;
        [SerializeField] private GameObject iphoneGameobject;
        [SerializeField] private GameObject ipadGameobject;

        [Header("Screenshot View")]
        [SerializeField] private GameObject framesTab;
        [SerializeField] private GameObject closeButton;
        [SerializeField] private GameObject photoButton;
        [SerializeField] private Image backgroundSelection;

        [SerializeField] private FrameMenu frameMenu;

        /// <summary>
        /// Null when nothing is selected or after a locked frame was tried. It lets a repeated
        /// click on the active frame return early.
        /// </summary>
        private PictureFrameData currentFrame;
        /// <summary>
        /// Set only by OnScreenshotTaken. Share and save do nothing while it is null.
        /// </summary>
        private Texture2D currentScreenshot;

        /// <summary>
        /// Filled once in TransitionIn, so every later Facebook frame selection reuses the same
        /// sprite and name.
        /// </summary>
        private Sprite playerProfilePicture;
        private string playerProfileName = string.Empty;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            EventSystem.Dispatch(GameStateEvent.ScreenShotState);
            ScreenshotManager.Instance.HideNewFrameMarker();

            ViewManager viewManager = ViewManager.Instance;
            viewManager.UpdateView(ViewEnum.MainHUD, MainHUDView.UpdateViewCommand.ChangeToEmptyView);
            viewManager.RemoveView(ViewEnum.Camera, null);
            viewManager.RemoveView(ViewEnum.DiscriminationHint, null);
            viewManager.RemoveView(ViewEnum.TouchInputHUD, null);
            viewManager.RemoveView(ViewEnum.NotificationHUD, null);

            // Screenshot callback
            ScreenshotManager.OnScreenshotTaken += OnScreenshotTaken;

            // Socials
            playerProfilePicture = SocialPlatformsManager.Instance.GetPlayerProfilePicture();
            playerProfileName = SocialPlatformsManager.Instance.GetPlayerName();

            // The view always opens in frame-selection mode. The share panel appears only once a
            // screenshot arrives.
            shareView.SetActive(false);

            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            ScreenshotManager.OnScreenshotTaken -= OnScreenshotTaken;

            EventSystem.Dispatch(GameStateEvent.QuitScreenShotState);

            ViewManager viewManager = ViewManager.Instance;
            // When the running scenario finished while the booth was open, the gameplay views are
            // not restored and MainHUD shows the scenario-ended view instead.
            if (SystemManager.IsPlayingScenario() && ScenarioManager.Instance.IsCurrentScenarioCompleted())
            {
                viewManager.UpdateView(ViewEnum.MainHUD, MainHUDView.UpdateViewCommand.ChangeToScenarioEndedView);
            }
            else
            {
                viewManager.AddView(ViewEnum.Camera);
                viewManager.AddView(ViewEnum.DiscriminationHint);
                viewManager.AddView(ViewEnum.TouchInputHUD);
                EventSystem.Dispatch(GameStateEvent.NormalGameState);
            }

            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();

            UI_CloseView();
        }

        //############################
        //  UI Methods
        //############################

        public void UI_CloseView()
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);
            ViewManager.Instance.RemoveView(ViewEnum.PhotoBooth);
        }

        public void UI_SetPictureFrame(PictureFrameButton pictureFrame)
        {
            // Clicking the active frame again returns at once, so its sprites are not reloaded and
            // the selection slide does not replay.
            if (currentFrame != null && currentFrame.identificationName == pictureFrame.FrameButtonID)
            {
                return;
            }

            // The frame data is looked up before the lock check because the tooltip needs its
            // lockLocid.
            currentFrame = ScreenshotManager.Instance.GetPictureFrameDataById(pictureFrame.FrameButtonID);

            if (pictureFrame.IsFrameLocked())
            {
                if (!ViewManager.Instance.IsActiveView(ViewEnum.RestrictedFrameTooltip) && !string.IsNullOrEmpty(currentFrame.lockLocid))
                {
                    ViewManager.Instance.AddView(ViewEnum.RestrictedFrameTooltip, Localization.Instance.GetLocalizedString(currentFrame.lockLocid));
                }
                // Clearing the selection means a locked frame never stays active, and clicking it
                // again shows the tooltip again instead of hitting the early return.
                currentFrame = null;
                return;
            }

            ShowBackgroundFilter(pictureFrame.transform);

            if (currentFrame != null)
            {
                // Both overlays are hidden first, so only a frame whose name matches turns one
                // back on.
                if (levelText != null)
                {
                    levelText.gameObject.SetActive(false);
                }
                if (facebookFrameGameobject != null)
                {
                    facebookFrameGameobject.SetActive(false);
                }

                Sprite spriteToUse = null;

                // For each corner, an empty or null name hides the image. A name whose sprite
                // fails to load leaves the previous sprite and visibility as they were.
                if (IsStringValid(currentFrame.topLeftImage))
                {
                    spriteToUse = Resources.Load<Sprite>(PictureFramesResourcesFolder + currentFrame.topLeftImage);
                    if (spriteToUse != null)
                    {
                        topLeftImage.sprite = spriteToUse;
                        topLeftImage.gameObject.SetActive(true);

                        // The level number is shown only when the top-left sprite loaded and the
                        // frame is the level frame.
                        if (currentFrame.identificationName == PictureFrameLevel && levelText != null)
                        {
                            levelText.text = Account.Instance.PlayerLevel.ToString();
                            levelText.gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    topLeftImage.gameObject.SetActive(false);
                }

                if (IsStringValid(currentFrame.topRightImage))
                {
                    spriteToUse = Resources.Load<Sprite>(PictureFramesResourcesFolder + currentFrame.topRightImage);
                    if (spriteToUse != null)
                    {
                        topRightImage.sprite = spriteToUse;
                        topRightImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    topRightImage.gameObject.SetActive(false);
                }

                if (IsStringValid(currentFrame.bottomLeftImage))
                {
                    spriteToUse = Resources.Load<Sprite>(PictureFramesResourcesFolder + currentFrame.bottomLeftImage);
                    if (spriteToUse != null)
                    {
                        bottomLeftImage.sprite = spriteToUse;
                        bottomLeftImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    bottomLeftImage.gameObject.SetActive(false);
                }
                if (IsStringValid(currentFrame.bottomRightImage))
                {
                    spriteToUse = Resources.Load<Sprite>(PictureFramesResourcesFolder + currentFrame.bottomRightImage);
                    if (spriteToUse != null)
                    {
                        bottomRightImage.sprite = spriteToUse;
                        bottomRightImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    bottomRightImage.gameObject.SetActive(false);
                }

                // The profile picture is replaced only when one was cached. Otherwise the overlay
                // keeps its earlier sprite, and the name may be the empty default.
                if (currentFrame.identificationName == PictureFrameFacebook)
                {
                    if (playerProfilePicture != null && facebookFrameProfile != null)
                    {
                        facebookFrameProfile.sprite = playerProfilePicture;
                    }
                    if (facebookFrameText != null)
                    {
                        facebookFrameText.text = playerProfileName;
                    }
                    facebookFrameGameobject.SetActive(true);
                }
            }
        }

        public void UI_TakeScreenshot()
        {
            // The picture objective is dispatched as soon as the button is pressed, before any
            // screenshot exists.
            EventSystem.Dispatch(ObjectiveEnum.Picture);

            // The close button, frames tab and tooltip are hidden before the screenshot is
            // requested. OnScreenshotTaken shows the controls again only if it receives a texture.
            SetUIVisibility(false);
            ViewManager.Instance.RemoveView(ViewEnum.RestrictedFrameTooltip);

            ScreenshotManager.Instance.GenerateScreenshot();
        }

        public void UI_BackToScreenshotView()
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Negation);
            shareView.SetActive(false);

            // When a new frame has become available, the menu is rebuilt once. Every button is
            // destroyed, the list is cleared and the menu is reinitialized, then the flag is reset
            // so the next return skips the rebuild.
            if (Account.Instance.NewFrameAvailable)
            {
                for (int i = 0, count = frameMenu.frameButtons.Count; i < count; i++)
                {
                    PictureFrameButton frameButton = frameMenu.FrameButtons[i];
                    Destroy(frameButton.gameObject);
                }

                frameMenu.frameButtons.Clear();

                frameMenu.InitializeFrameMenu();

                Account.Instance.NewFrameAvailable = false;
            }
        }

        public void UI_ShareScreenshot()
        {
            if (currentScreenshot != null)
            {
                ScreenshotManager.Instance.ShareOnFacebook(currentScreenshot);

                // Sends the analytics event with action "Sharing" only when there is a screenshot
                // to share.
                AnalyticsWrapper.SendEvent(AnalyticsConstants.PhotoBoothEventName, new Dictionary<string, object>()
                {
                    { "photoboothAction", "Sharing" }
                });
            }
        }

        public void UI_SaveScreenshot()
        {
            if (currentScreenshot != null)
            {
                ScreenshotManager.Instance.SaveInGallery(currentScreenshot);

                AnalyticsWrapper.SendEvent(AnalyticsConstants.PhotoBoothEventName, new Dictionary<string, object>()
                {
                    { "photoboothAction", "Saving" }
                });
            }
        }

        //############################
        //  Private methods
        //############################

        private void OnScreenshotTaken(Texture2D texture)
        {
            if (texture != null)
            {
                // The sprite spans the whole texture with a centred pivot. One sprite serves both
                // device previews, and only the preview matching the device is made visible.
                var rect = new Rect(0, 0, texture.width, texture.height);
                var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));

                // Kept as the raw texture because share and save pass the texture, not the sprite.
                currentScreenshot = texture;
                screenshotIphoneImage.sprite = sprite;
                screenshotIpadImage.sprite = sprite;

                bool isIpad = DeviceSpecificUtils.IsiPadDevice();
                iphoneGameobject.SetActive(!isIpad);
                ipadGameobject.SetActive(isIpad);

                shareView.SetActive(true);
                SetUIVisibility(true);
            }
        }

        private bool IsStringValid(string stringToCheck)
        {
            // Same result as string.IsNullOrEmpty.
            return stringToCheck != null && stringToCheck.Length > 0;
        }

        private void SetUIVisibility(bool enable)
        {
            closeButton.SetActive(enable);
            framesTab.SetActive(enable);
        }

        private void ShowBackgroundFilter(Transform button)
        {
            CoroutineRunner.RunCoroutine(ShowBackgroundFilterCoroutine(button));
        }

        private IEnumerator ShowBackgroundFilterCoroutine(Transform button)
        {
            // The highlight slides along world y to y 0 at the button's x and z, starting lower by
            // the selection image's rect width.
            var endPosition = new Vector3(button.position.x, 0, button.position.z);
            var startPosition = endPosition - Vector3.up * backgroundSelection.rectTransform.GetWidth();

            // Example: with a deltaTime of 0.016, after 13 frames timeElapsed is 0.208 and t is
            // 1.04. Vector3.Lerp clamps t to 1, so the last frame lands exactly on endPosition.
            float totalTime = 0.2f, timeElapsed = 0f;
            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;

                backgroundSelection.transform.position = Vector3.Lerp(startPosition, endPosition, timeElapsed / totalTime);
                yield return null;
            }
        }

        public override void UpdateView(object data)
        {
            // Only a string frame id triggers anything. Other data is ignored.
            if (data is string)
            {
                string frameId = (string)data;

                CoroutineRunner.RunCoroutine(ShowLastEarnedFrame(frameId));
            }
        }

        private IEnumerator ShowLastEarnedFrame(string frameId)
        {
            // Polls once per frame until the menu reports its buttons exist, so a frame id sent
            // right after opening still finds its button.
            while (!frameMenu.AreFramesInitialized)
            {
                yield return null;
            }

            // Opens the frames tab through the menu, then waits half a second before selecting the
            // frame.
            frameMenu.UI_FramesButtonPressed(photoButton);

            yield return new WaitForSeconds(0.5f);

            for (int i = 0, count = frameMenu.FrameButtons.Count; i < count; i++)
            {
                if (frameMenu.FrameButtons[i].FrameButtonID == frameId)
                {
                    // Selection goes through UI_SetPictureFrame, so the lock tooltip and the
                    // same-frame check still apply. If no button matches the id, nothing is
                    // selected.
                    UI_SetPictureFrame(frameMenu.FrameButtons[i]);
                    break;
                }
            }
        }
    }
}
