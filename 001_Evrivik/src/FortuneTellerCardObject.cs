/*
 * Drives one card of the matching game: its face-up and face-down flip, a highlight sweep, and tap
 * detection. Every card hears every UI input and reacts only to taps on itself while tappable
 * during a running minigame. Such a tap flips the card face up and dispatches
 * OnFortuneTellerCardTapped with the card, which FortuneTeller uses for pairing. The owner sets
 * art, visibility and tappability through the public setters.
 */
using DG.Tweening;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using UnityEngine;
using UnityEngine.UI;

public class FortuneTellerCardObject : MonoBehaviour
{
    [SerializeField]
    private Image backImage = null;
    [SerializeField]
    private Image frontImage = null;
    [SerializeField]
    private Image iconImage = null;
    [SerializeField]
    private Image highlight = null;
    [SerializeField]
    private Sprite defaultSprite = null;

    /// <summary>
    /// The highlight sweeps in local x from -160 to 160.
    /// </summary>
    private const float HighightStartPosX = -160f;
    private const float HighlightEndPosX = 160f;
    private const float HighlightDuration = 0.75f;

    private bool isTappable = false;
    private float halfFlipDuration = 0f;
    private Tween backTween = null;
    private Tween highlightTween = null;
    /// <summary>
    /// Art index used for matching, equal on both cards of a pair.
    /// </summary>
    private int index = 0;

    public int Index{ get { return index; } }

    public void SetIconSprite(Sprite sprite, int index)
    {
        iconImage.sprite = sprite != null ? sprite : defaultSprite;
        this.index = index;
    }

    public void SetHighlightEnabled()
    {
        // The tween is stored so OnDisable can kill it. The highlight only returns to its start
        // position in SetCardEnabled.
        highlightTween = highlight.transform.DOLocalMoveX(HighlightEndPosX, HighlightDuration)
            .SetEase(Ease.Linear);
    }

    public void SetFrontEnabled(bool isEnabled)
    {
        // A face-up card is untappable and a face-down card is tappable.
        isTappable = !isEnabled;
        FlipCard(isEnabled);
    }

    public void SetCardEnabled(bool isEnabled)
    {
        // Always resets to the face-down state with the highlight at its start; the flag only
        // decides whether the back is shown.
        frontImage.gameObject.SetActive(false);
        highlight.transform.localPosition = HighightStartPosX * Vector3.right;
        backImage.transform.localRotation = Quaternion.identity;
        backImage.enabled = isEnabled;
    }

    public void SetIsTappable(bool isTappable)
    {
        this.isTappable = isTappable;
    }

    // Monobehaviour methods

    private void Start()
    {
        InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;
        // For example, a cardFlipDuration of 0.5 gives 0.25 s for each half of the flip.
        halfFlipDuration = MiniGamesDatabase.GetFortuneTellerGameplayData.cardFlipDuration / 2f;
    }

    private void OnDestroy()
    {
        InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
    }

    private void OnDisable()
    {
        if (backTween != null)
        {
            backTween.Kill(false);
            backTween = null;
        }

        if (highlightTween != null)
        {
            highlightTween.Kill(false);
            highlightTween = null;
        }
    }

    // Listeners Functions

    private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
    {
        // Every card receives every UI input, so each one filters for taps on itself.
        if (target != gameObject)
        {
            return;
        }

        if (!isTappable ||
            !MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            return;
        }

        SetFrontEnabled(true);
        EventSystem.Dispatch(MiniGamesEvents.OnFortuneTellerCardTapped, this);
    }

    private void FlipCard(bool isGoingFront)
    {
        // Each flip is done in two halves. The back first turns to 90 degrees on Y, edge-on, and
        // then the images swap while the second half turns on. backTween is reassigned in the
        // callback, so OnDisable kills whichever half is running.
        if (isGoingFront)
        {
            frontImage.transform.localRotation = Quaternion.Euler(0, 180, 0);
            backTween = backImage.transform.DOLocalRotate(new Vector3(0, 90, 0), halfFlipDuration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    backTween = backImage.transform.DOLocalRotate(new Vector3(0, 180, 0), halfFlipDuration)
                        .SetEase(Ease.Linear);

                    frontImage.gameObject.SetActive(true);
                    backImage.enabled = false;
                });
        }
        else
        {
            backTween = backImage.transform.DOLocalRotate(new Vector3(0, 90, 0), halfFlipDuration)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    backTween = backImage.transform.DOLocalRotate(new Vector3(0, 0, 0), halfFlipDuration)
                        .SetEase(Ease.Linear);

                    frontImage.gameObject.SetActive(false);
                    backImage.enabled = true;
                });
        }
    }
}
