/*
 * Captures the screen into a texture, passes it on for sharing or saving, and tracks which picture
 * frames the player has unlocked so the park's photo booth can show a new-frame marker. The
 * instance is created lazily and does nothing until InitializeDatabase loads the frame data, hooks
 * the image-saved callback and registers for game state events. Entering a park also registers it
 * for frame unlock events, so unlock events are only handled after a ParkEntered event. Each
 * unlock goes through Account.AddUnlockedFrame, and a true result sets the account's
 * NewFrameAvailable flag, which drives the booth marker until HideNewFrameMarker clears it.
 * Dispose reverses the subscriptions and drops the instance, so the next Instance access builds a
 * fresh, uninitialized one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using SA.Common.Pattern;
using UnityEngine;

/// <summary>
/// The Singleton Manager responsible for taking and sharing screenshots
/// </summary>
public class ScreenshotManager : IEventObserver
{
    #region Constants

    // Strings for localization
    private static readonly string ScreenshotSavedMessage = "view__screen_shot__saved";
    /// <summary>
    /// Localization keys; they are passed to Localization.GetLocalizedString when the message is
    /// shown, not stored as display text.
    /// </summary>
    private static readonly string ScreenshotNotSavedMessage = "view__screen_shot__error_cant_save";
    private static readonly string FacebookPhotoBoothRedirectionTitle = "view__card__locked_photo_booth";
    private static readonly string FacebookPhotoBoothRedirectionMessage = "view__connect_new_frame";

    // Park Entity
    private static readonly string ParkEntityPhotoBoothId = "Utilities_PhotoBooth";

    // IDs of Picture Frames received by Events
    private static readonly string PictureFramePeepstagram = "Frame_Peepstagram";
    /// <summary>
    /// Fixed frame ids unlocked directly by the matching PictureFrameUnlockEvents cases, with no
    /// lookup in frameData.
    /// </summary>
    private static readonly string PictureFrameBubble = "Frame_PeepBubble";
    private static readonly string PictureFrameChampion = "Frame_Champion";
    private static readonly string PictureFrameDoubleXP = "Frame_DoubleXP";

    public const int BubbleFrameSatisfaction = 90;
    /// <summary>
    /// Screenshot count at which the Peepstagram unlock event is dispatched, checked against
    /// totalScreenshot with &gt;=.
    /// </summary>
    private const int PeepstagramScreenshot = 2;

    #endregion

    #region Fields

    // Singleton instance
    private static ScreenshotManager instance = null;
    // List of Picture Frame Data
    private List<PictureFrameData> frameData = null;

    // Static Callbacks
    public static Action<Texture2D> OnScreenshotTaken;

    // Park Entity object referense
    private ParkEntity photoBooth = null;
    /// <summary>
    /// Static and not reset by Dispose, so the count carries over when the instance is dropped and
    /// recreated.
    /// </summary>
    private static int totalScreenshot = 0;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenshotManager"/> class.
    /// </summary>
    public ScreenshotManager()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the shared instance
    /// </summary>
    /// <value>The instance.</value>
    public static ScreenshotManager Instance
    {
        get
        {
            // The constructor does no setup, so a newly created instance has null frameData until
            // InitializeDatabase runs.
            if (instance == null)
            {
                instance = new ScreenshotManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// Gets the frame data.
    /// </summary>
    /// <value>The frame data.</value>
    public List<PictureFrameData> FrameData
    {
        get
        {
            // Null before InitializeDatabase, after Dispose, and also when InitializeDatabase
            // returned early in a friend's park.
            return frameData;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is new frame available.
    /// </summary>
    /// <value><c>true</c> if this instance is new frame available; otherwise, <c>false</c>.</value>
    public bool IsNewFrameAvailable
    {
        get
        {
            // The flag lives on the account rather than on this manager, so it survives Dispose
            // and a recreated instance.
            return Account.Instance.NewFrameAvailable;
        }
    }

    /// <summary>
    /// Hides the new frame marker.
    /// </summary>
    public void HideNewFrameMarker()
    {
        // The booth is looked up once and cached; when several entities share the id, the first
        // one in the list is used.
        if (this.photoBooth == null)
        {
            List<ParkEntity> photoBoothEntities = ParkManager.currentPark.GetParkEntitiesById(ParkEntityPhotoBoothId);
            if(photoBoothEntities != null && photoBoothEntities.Count > 0)
            {
                this.photoBooth = photoBoothEntities[0];
            }
        }

        if(this.photoBooth != null)
        {
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(photoBooth, ParkEntityIconMarker.Marker.None);
        }

        // Cleared even when no booth was found, so the flag does not outlive the player dismissing
        // it.
        Account.Instance.NewFrameAvailable = false;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Initializes the database.
    /// </summary>
    public void InitializeDatabase()
    {
        // In a friend's park nothing is loaded or registered, which keeps HandleEvent from running
        // against null frameData.
        if (SystemManager.IsVisitingFriendPark()) { return; }
        this.frameData = GameDataManager.GetListFromDatabase<PictureFrameData>("PictureFrame", true, GameStatus.MainPark);
        // Setup event handlers
        UM_Camera.Instance.OnImageSaved += this.OnScreenshotSaved;
        // Only game state events are registered here; unlock events are registered on ParkEntered
        // in HandleEvent.
        EventSystem.Register(this, new Type[] { typeof(GameStateEvent) });
    }

    /// <summary>
    /// Dispose this instance.
    /// </summary>
    public void Dispose()
    {
        UM_Camera.Instance.OnImageSaved -= this.OnScreenshotSaved;
        // Both types are unregistered, including the unlock events that HandleEvent registered on
        // ParkEntered.
        EventSystem.Unregister(this, new Type[] { typeof(PictureFrameUnlockEvents), typeof(GameStateEvent) });
        frameData = null;
        instance = null;
    }

    /// <summary>
    /// Handles the event.
    /// </summary>
    /// <param name="gameEvent">Game event.</param>
    /// <param name="data">Data.</param>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if(SystemManager.IsVisitingFriendPark()) { return; }

        // Park Entered
        if (gameEvent is GameStateEvent && (GameStateEvent)gameEvent == GameStateEvent.ParkEntered)
        {
            // Registering here, not at initialization, means unlock events are ignored until the
            // first ParkEntered.
            EventSystem.Register(this, new Type[] { typeof(PictureFrameUnlockEvents) });

            // Check if there's a photoBooth
            if (this.photoBooth == null)
            {
                // With no booth in the park, none of the frame checks below run, so owned seasonal
                // items or placed cards unlock nothing.
                List<ParkEntity> photoBoothEntities = ParkManager.currentPark.GetParkEntitiesById(ParkEntityPhotoBoothId);
                if(photoBoothEntities != null && photoBoothEntities.Count > 0)
                {
                    this.photoBooth = photoBoothEntities[0];
                }
            }

            if(this.photoBooth != null)
            {
                Account account = Account.Instance;
                for (int i = 0, count = this.frameData.Count; i < count; i++)
                {
                    PictureFrameData data2 = this.frameData[i];
                    // A frame without a filter unlocks when it has a season and the player owns
                    // that season's items; a frame with a filter unlocks when an item with that
                    // name is placed in the park. For example, a frame with seasonal None and
                    // filter "X" passes only through the second test.
                    if ((data2.seasonal != FilterEnum.None && string.IsNullOrEmpty(data2.filter) && CardInventory.Instance.IsOwningSeasonalItems(data2.seasonal)) ||
                        (!string.IsNullOrEmpty(data2.filter) && ParkManager.currentPark.HasPlacedItem(data2.filter)))
                    {
                        // Only a true result sets the flag; nothing in this method ever resets it
                        // to false.
                        if (account.AddUnlockedFrame(data2.identificationName))
                        {
                            account.NewFrameAvailable = true;
                        }
                    }
                }

                // Show photo marker if there's new frames
                if (account.NewFrameAvailable)
                {
                    // Also shows when the flag was already true before this event, since the
                    // account value is read, not a local result.
                    ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(photoBooth, ParkEntityIconMarker.Marker.NewFrame);
                }
            }
        }
        // Unlock Events
        else if (gameEvent is PictureFrameUnlockEvents)
        {
            // Check if there's a photoBooth
            if (this.photoBooth == null)
            {
                List<ParkEntity> photoBoothEntities = ParkManager.currentPark.GetParkEntitiesById(ParkEntityPhotoBoothId);
                if(photoBoothEntities != null && photoBoothEntities.Count > 0)
                {
                    this.photoBooth = photoBoothEntities[0];
                }

                // If the park still has no booth, the unlock is dropped entirely and
                // AddUnlockedFrame is never called.
                if(this.photoBooth == null) { return; }
            }

            Account account = Account.Instance;
            switch ((PictureFrameUnlockEvents)gameEvent)
            {
                case PictureFrameUnlockEvents.Seasonal:
                    // The payload must be a FilterEnum; any other type throws on this cast.
                    FilterEnum season = (FilterEnum)data;
                    for (int i = 0, count = this.frameData.Count; i < count; i++)
                    {
                        PictureFrameData data2 = this.frameData[i];
                        // Only frames with no filter match, and the break below stops at the first
                        // one, so one seasonal event unlocks at most one frame.
                        if (data2.seasonal == season && string.IsNullOrEmpty(data2.filter))
                        {
                            if (account.AddUnlockedFrame(data2.identificationName))
                            {
                                account.NewFrameAvailable = true;
                            }
                            break;
                        }
                    }
                    break;
                case PictureFrameUnlockEvents.SpecificCard:
                    // The payload must be a string holding the card name; it is compared to each
                    // frame's filter, and only the first match is unlocked.
                    string cardName = (string)data;
                    for (int i = 0, count = this.frameData.Count; i < count; i++)
                    {
                        PictureFrameData data2 = this.frameData[i];
                        if (!string.IsNullOrEmpty(data2.filter) && cardName == data2.filter)
                        {
                            if (account.AddUnlockedFrame(data2.identificationName))
                            {
                                account.NewFrameAvailable = true;
                            }
                            break;
                        }
                    }
                    break;
                case PictureFrameUnlockEvents.Peepstagram:
                    if (account.AddUnlockedFrame(PictureFramePeepstagram))
                    {
                        account.NewFrameAvailable = true;
                    }
                    break;
                case PictureFrameUnlockEvents.PeepBubble:
                    if (account.AddUnlockedFrame(PictureFrameBubble))
                    {
                        account.NewFrameAvailable = true;
                    }
                    break;
                case PictureFrameUnlockEvents.Champion:
                    if (account.AddUnlockedFrame(PictureFrameChampion))
                    {
                        account.NewFrameAvailable = true;
                    }
                    break;
                case PictureFrameUnlockEvents.DoubleXP:
                    if (account.AddUnlockedFrame(PictureFrameDoubleXP))
                    {
                        account.NewFrameAvailable = true;
                    }
                    break;
                default:
                    break;
            }

            // Show if there's a new frame available
            if (account.NewFrameAvailable && this.photoBooth != null)
            {
                ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(photoBooth, ParkEntityIconMarker.Marker.NewFrame);
            }
        }
    }

    /// <summary>
    /// Called when new frame bubble is tapped.
    /// </summary>
    public void OnNewFrameBubbleTapped()
    {
        // when in editor, open the last one
        if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Receives the id of the last entry in the unlocked list, or an empty string when none
            // are unlocked.
            ViewManager.Instance.AddView(ViewEnum.GameViewLivePreview, GetLastFrameUnlocked());
            return;
        }
        else if (!SocialPlatformsManager.Instance.IsFacebookConnected() && SystemManager.IsPlayingMainPark())
        {
            // Shown only while playing the main park without a Facebook connection; accepting
            // opens the social view, while other cases open the preview directly.
            GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString(FacebookPhotoBoothRedirectionMessage));
            gameDialog.title = Localization.Instance.GetLocalizedString(FacebookPhotoBoothRedirectionTitle);
            gameDialog.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
            gameDialog.acceptButtonCallback = GoToSocialView;
            ViewManager.Instance.AddView(ViewEnum.GameDialog, gameDialog);
        }
        else
        {
            ViewManager.Instance.AddView(ViewEnum.GameViewLivePreview, GetLastFrameUnlocked());
        }
    }

    /// <summary>
    /// Closes the dialog before opening the social view; the callback's data argument is ignored.
    /// </summary>
    private void GoToSocialView(object data)
    {
        ViewManager.Instance.RemoveView(ViewEnum.GameDialog, null, false);
        ViewManager.Instance.AddView(ViewEnum.SocialView, null);
    }

    /// <summary>
    /// Gets a Picture Frame by its unique identification name.
    /// </summary>
    /// <returns>The picture frame data by identifier.</returns>
    /// <param name="identificationName">Identification name.</param>
    public PictureFrameData GetPictureFrameDataById(string identificationName)
    {
        // Linear search by id returning null when nothing matches; it throws if frameData was
        // never loaded.
        for (int i = 0, count = this.frameData.Count; i < count; i++)
        {
            PictureFrameData data = this.frameData[i];
            if (data.identificationName == identificationName)
            {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Take a screenshot.
    /// </summary>
    public void GenerateScreenshot()
    {
        // The shutter sound plays at once, while the capture waits for the end of the frame in the
        // coroutine.
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CameraShutter, 1f);
        CoroutineRunner.RunCoroutine(GenerateScreenshotCoroutine());
    }

    /// <summary>
    /// Generate the screenshot coroutine.
    /// </summary>
    /// <returns>The screenshot.</returns>
    private IEnumerator GenerateScreenshotCoroutine()
    {
        // Reading pixels after WaitForEndOfFrame captures the fully rendered frame; reading
        // earlier could grab an incomplete image.
        yield return new WaitForEndOfFrame();

        int resHeight = Screen.height;
        int resWidth = Screen.width;
        // Full-screen size, RGB24 with no alpha and no mipmaps.
        var screenshot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
        screenshot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        // Apply uploads the read pixels to the GPU so listeners can display the texture.
        screenshot.Apply();
        // Incremented before the threshold check: the first shot makes it 1 and dispatches
        // nothing, the second makes it 2 and dispatches, and every later shot dispatches again.
        totalScreenshot++;

        // The manager keeps no reference to the texture; what happens to it afterwards is up to
        // the listeners.
        if (OnScreenshotTaken != null)
        {
            OnScreenshotTaken(screenshot);
        }

        if (totalScreenshot >= PeepstagramScreenshot)
        {
            // The event comes back through HandleEvent, where AddUnlockedFrame's result decides
            // whether the flag is set.
            EventSystem.Dispatch(PictureFrameUnlockEvents.Peepstagram, null);
        }
    }

    /// <summary>
    /// Share a screenshot at Facebook.
    /// </summary>
    /// <param name="image">Image.</param>
    public void ShareOnFacebook(Texture2D image)
    {
        // Shared with an empty caption.
        UM_ShareUtility.FacebookShare(string.Empty, image);
    }

    /// <summary>
    /// Save the specified screenshot in the gallery.
    /// </summary>
    /// <param name="image">Image.</param>
    public void SaveInGallery(Texture2D image)
    {
        // The outcome arrives later through OnImageSaved, which reaches OnScreenshotSaved only
        // after InitializeDatabase has hooked it.
        UM_Camera.Instance.SaveImageToGalalry(image);
    }

    #endregion

    #region Private Methods

    private void OnScreenshotSaved(UM_ImageSaveResult result)
    {
        // The banner is built with isWarning false whether the save succeeded or failed; only the
        // message text differs.
        GameWarningMessageView.GameWarningMessageObject gwmo = new GameWarningMessageView.GameWarningMessageObject()
        {
            isWarning = false,
            message = result.IsSucceeded ? Localization.Instance.GetLocalizedString(ScreenshotSavedMessage) : Localization.Instance.GetLocalizedString(ScreenshotNotSavedMessage)
        };

        ViewManager.Instance.AddView(ViewEnum.GameViewMessageWarningBanner, gwmo);
    }

    private string GetLastFrameUnlocked()
    {
        Account player = Account.Instance;
        int totalFrames = player.UnlockedFrames.Count;
        if(totalFrames > 0)
        {
            // The last entry in list order is treated as the most recent unlock.
            return player.UnlockedFrames[totalFrames - 1];
        }

        return string.Empty;
    }

    #endregion
}
