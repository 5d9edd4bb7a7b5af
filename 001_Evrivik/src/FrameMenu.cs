/*
 * Builds and runs a horizontal picker of picture frames. On Awake it caches the viewport and
 * content offsets, then creates one button per enabled frame from the ScreenshotManager data, with
 * unlocked frames placed before locked ones. The frames button toggles the menu's open and close
 * animations and hides the photo button while the menu is open. Opening the menu also records
 * every visible unlocked frame on the player account. When more than nine frames are active,
 * horizontal scrolling is turned on, LateUpdate shows or hides the edge arrows and shrinks the
 * viewport to make room for them, and the arrow buttons run a coroutine that slides the scroll
 * position to either end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Social;

public class FrameMenu : MonoBehaviour
{
    [SerializeField]
    private Animator frameMenuAnimator;
    [SerializeField]
    private RectTransform contentList;
    [SerializeField]
    private GameObject framePrefab;
    [SerializeField]
    private GameObject arrowLeft;
    [SerializeField]
    private GameObject arrowRight;
    [SerializeField]
    private ScrollRect scrollView;
    [SerializeField]
    private RectTransform viewport;

    public List<PictureFrameButton> frameButtons = new List<PictureFrameButton>();

    private bool frameMenuOpened = false;

    /// <summary>
    /// Above this many active frames the content no longer fits, so horizontal scrolling is turned
    /// on.
    /// </summary>
    private const int MaxFramesOnScreen = 9;
    private readonly string OpenFrameMenuAnimationName = "anim_FrameMenu_OpenFrameMenu";
    private readonly string CloseFrameMenuAnimationName = "anim_FrameMenu_CloseFrameMenu";

    /// <summary>
    /// Layout offsets captured in Initialize before anything moves them; the arrow logic measures
    /// its viewport shifts from these values, and InitializeFrameMenu restores the rects to them.
    /// </summary>
    private Vector2 categoryViewportOffsetMin;
    private Vector2 categoryViewportOffsetMax;
    private Vector2 categoryListOffsetMin;

    /// <summary>
    /// Handle of the running slide, kept so that a new arrow press can stop it first;
    /// SlideToPosition sets it back to null when it finishes.
    /// </summary>
    private IEnumerator slideToPositionCoroutine = null;
    /// <summary>
    /// Tracks whether the 100-unit left shift is currently applied to the content, so the shift is
    /// added and removed only on transitions.
    /// </summary>
    private bool arrowLeftActive;

    private bool areFramesInitialized = false;
    public bool AreFramesInitialized
    {
        get { return areFramesInitialized; }
    }

    public List<PictureFrameButton> FrameButtons
    {
        get { return frameButtons; }
    }

    static readonly string FrameFacebookIdentificationName = "Frame_Facebook";

    public void Awake()
    {
        Initialize();
    }

    private void Initialize () {
        // Order matters: the offsets are cached before InitializeFrameMenu, which resets the rects
        // to these cached values.
        frameMenuOpened = false;
        categoryViewportOffsetMin = viewport.offsetMin;
        categoryViewportOffsetMax = viewport.offsetMax;
        categoryListOffsetMin = contentList.offsetMin;
        InitializeFrameMenu();
    }

    private void OnDisable()
    {
        // Resetting the flag makes the first press after the object is re-enabled play the open
        // animation.
        frameMenuOpened = false;
    }

    private readonly string PictureFrameIconsResourcesFolder = "PhotoBoothFrames/MenuIcons/";
    public void InitializeFrameMenu()
    {
        List<PictureFrameData> originalList = ScreenshotManager.Instance.FrameData;
        List<PictureFrameButton> lockedFrames = new List<PictureFrameButton>();
        List<PictureFrameButton> unlockedFrames = new List<PictureFrameButton>();

        for (int i = 0, count = originalList.Count; i < count; i++)
        {
            PictureFrameData frameData = originalList[i];
            // Frames whose data is not flagged isIn get no button at all.
            if (!frameData.isIn)
                continue;
            // During a scenario, the Facebook frame is left out while no Facebook connection
            // exists.
            if ( Evrivik.RCTM.GameSystem.SystemManager.IsPlayingScenario() == true && frameData.identificationName == FrameFacebookIdentificationName && SocialPlatformsManager.Instance.IsFacebookConnected() == false )
            {
                continue;
            }
            GameObject frame = GameObject.Instantiate(framePrefab);
            frame.name = frameData.identificationName;
            frame.SetActive(true);
            PictureFrameButton pictureFrameButton = frame.GetComponent<PictureFrameButton>();
            // The icon is loaded from Resources by joining the folder prefix with the data's icon
            // name.
            Sprite frameIcon = Resources.Load<Sprite>(PictureFrameIconsResourcesFolder + frameData.icon);
            pictureFrameButton.Initialize(frameData.identificationName, frameData.locid, frameIcon, frameData.seasonal, frameData.filter);
            if (pictureFrameButton.IsFrameLocked())
                lockedFrames.Add(pictureFrameButton);
            else
                unlockedFrames.Add(pictureFrameButton);
        }

        // Unlocked frames go first so they appear leftmost in the list, and locked ones follow.
        frameButtons.AddRange(unlockedFrames);
        frameButtons.AddRange(lockedFrames);
        int numberActiveFrames = 0;
        for (int j = 0, count = frameButtons.Count; j < count; j++)
        {
            frameButtons[j].transform.SetParent(contentList);
            frameButtons[j].transform.localScale = Vector3.one;
            // Only buttons that are still active after their own Initialize count toward the
            // content width and the scroll threshold.
            if (frameButtons[j].gameObject.activeSelf)
                numberActiveFrames++;
        }

        // Content width starts at -1723 and grows by 210 units per active frame; for example, 12
        // active frames give offsetMax.x = -1723 + 2520 = 797.
        contentList.offsetMax = -1723*Vector2.right;
        contentList.offsetMax += 210*numberActiveFrames*Vector2.right;
        // Arrows and rects are reset to the cached layout before the code decides whether
        // scrolling is needed.
        arrowLeftActive = false;
        scrollView.horizontal = false;
        arrowLeft.SetActive(false);
        arrowRight.SetActive(false);
        viewport.offsetMin = categoryViewportOffsetMin;
        viewport.offsetMax = categoryViewportOffsetMax;
        contentList.offsetMin = categoryListOffsetMin;
        if(numberActiveFrames > MaxFramesOnScreen)
        {
            scrollView.horizontal = true;
        }
        areFramesInitialized = true;
    }
    public void UI_FramesButtonPressed(GameObject photoButton)
    {
        if (frameMenuOpened)
        {
            PlayCloseFrameAnimation();
            photoButton.SetActive(true);
        }
        else
        {
            PlayOpenFrameAnimation();
            photoButton.SetActive(false);
        }
    }

    private void PlayOpenFrameAnimation()
    {
        frameMenuAnimator.Play(OpenFrameMenuAnimationName);
        frameMenuOpened = true;
        // Called after the flag is set, because UpdateFrameLock does nothing while the menu is
        // closed.
        UpdateFrameLock();
        Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupOpen);
    }

    private void PlayCloseFrameAnimation()
    {
        frameMenuAnimator.Play(CloseFrameMenuAnimationName);
        frameMenuOpened = false;
        Evrivik.RCTM.Sound.SoundManager.Instance.PlaySoundFX(Evrivik.RCTM.Sound.SoundManager.Instance.SoundBank.PopupClose);
    }

    private void UpdateFrameLock()
    {
        if (frameMenuOpened)
        {
            for (int i = 0, count = frameButtons.Count; i < count; i++ )
            {
                PictureFrameButton frame = frameButtons[i];
                // Hidden buttons are skipped; each visible unlocked frame is passed by ID to the
                // player account every time the menu opens.
                if (frame.gameObject.activeSelf && !frame.IsFrameLocked())
                    Evrivik.RCTM.Player.Account.Instance.AddUnlockedFrame(frame.FrameButtonID);
            }
        }
    }

    private void LateUpdate()
    {
        // Arrows are managed only when InitializeFrameMenu has enabled scrolling.
        if (scrollView.horizontal)
        {
            // Past 10% from the left end the left arrow can appear: the viewport's left edge moves
            // in by 100 units, and the content is pulled left by 100 only on the change from
            // hidden to shown.
            if (scrollView.horizontalNormalizedPosition > 0.1f)
            {
                if (!arrowLeftActive || contentList.offsetMin.x < (categoryListOffsetMin.x - 100))
                {
                    if (!arrowLeftActive)
                    {
                        contentList.offsetMin -= 100*Vector2.right;
                    }
                    arrowLeftActive = true;
                    arrowLeft.SetActive(true);
                    viewport.offsetMin = categoryViewportOffsetMin + 100*Vector2.right;
                }
                else
                {
                    // The 100-unit content shift is undone only if it was applied, which keeps the
                    // offset from drifting.
                    if (arrowLeftActive)
                    {
                        contentList.offsetMin += 100*Vector2.right;
                    }
                    arrowLeftActive = false;
                    arrowLeft.SetActive(false);
                    viewport.offsetMin = categoryViewportOffsetMin;
                }
            }
            else
            {
                if (arrowLeftActive)
                {
                    contentList.offsetMin += 100*Vector2.right;
                }
                arrowLeftActive = false;
                arrowLeft.SetActive(false);
                viewport.offsetMin = categoryViewportOffsetMin;
            }

            // The right arrow stays visible until the scroll reaches 80%, and while it is visible
            // the viewport's right edge is pulled in by 100 units.
            if (scrollView.horizontalNormalizedPosition < 0.8f)
            {
                arrowRight.SetActive(true);
                viewport.offsetMax = categoryViewportOffsetMax - 100*Vector2.right;
            }
            else
            {
                arrowRight.SetActive(false);
                viewport.offsetMax = categoryViewportOffsetMax;
            }
        }
    }

    public void UI_ArrowLeft()
    {
        // Any slide in progress is stopped so that two coroutines never drive the position at the
        // same time.
        if (slideToPositionCoroutine != null)
        {
            StopCoroutine(slideToPositionCoroutine);
        }
        slideToPositionCoroutine = SlideToPosition(-0.01f);
        StartCoroutine(slideToPositionCoroutine);
    }

    public void UI_ArrowRight()
    {
        if (slideToPositionCoroutine != null)
        {
            StopCoroutine(slideToPositionCoroutine);
        }
        slideToPositionCoroutine = SlideToPosition(1.01f);
        StartCoroutine(slideToPositionCoroutine);
    }

    /// <summary>
    /// Moves the normalized position toward the destination at 5 units per second, one step per
    /// frame. At 60 fps that is about 0.083 per frame, so a full slide from 0 to 1 takes roughly
    /// 0.2 seconds. Once the position is within 0.01 of the destination, it snaps there and clears
    /// the handle.
    /// </summary>
    IEnumerator SlideToPosition(float destination){
        while (Mathf.Abs(scrollView.horizontalNormalizedPosition - destination) > 0.01f)
        {
            scrollView.horizontalNormalizedPosition = Mathf.MoveTowards(scrollView.horizontalNormalizedPosition, destination, 5*Time.deltaTime);
            yield return null;
        }
        scrollView.horizontalNormalizedPosition = destination;
        slideToPositionCoroutine = null;
    }
}
