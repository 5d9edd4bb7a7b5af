/*
 * Shows whether a coaster track is closed. Awake caches two localized strings and two text colors.
 * Each UpdateStatus call then swaps the image sprite, text color and text between the closed and
 * open variants, and passes the new state to the tutorial system. Awake must run before
 * UpdateStatus, because the strings and colors are set only there.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.L10N;

using Evrivik.RCTM.Events;

public class CoasterTrackCompletionStatusUI : MonoBehaviour
{
    [SerializeField]
    private Sprite coasterTrackCompleteSprite = null;
    [SerializeField]
    private Sprite coasterTrackIncompleteSprite = null;
    [SerializeField]
    private Text coasterTrackCompletionText = null;
    [SerializeField]
    private Image coasterTrackCompletionImage = null;

    private bool trackIsClosed;

    private Color completeStatusTextColor;
    private Color incompleteStatusTextColor;

    private string completeStatusString;
    private string incompleteStatusString;

    private void Awake()
    {
        trackIsClosed = false;
        completeStatusTextColor = Color.white;
        incompleteStatusTextColor = Color.red;

        // The strings are looked up once here, so a language change after Awake is not reflected
        // until the component is created again.
        Localization localization = Localization.Instance;
        // The closed state uses the track_closed key with white text, and the open state uses the
        // track_opened key with red text.
        completeStatusString = localization.GetLocalizedString("view__coaster_builder__track_closed");
        incompleteStatusString = localization.GetLocalizedString("view__coaster_builder__track_opened");
    }

    /// <summary>
    /// Function that update the information of the coaster track complete status
    /// </summary>
    /// <param name="trackIsClosed">Status of the track</param>
    public void UpdateStatus(bool trackIsClosed)
    {
        this.trackIsClosed = trackIsClosed;

        if (this.trackIsClosed == true)
        {
            coasterTrackCompletionImage.sprite = coasterTrackCompleteSprite;
            coasterTrackCompletionText.color = completeStatusTextColor;
            coasterTrackCompletionText.text = completeStatusString;

            // Both branches dispatch the same tutorial event name with the status as its argument,
            // so listeners receive every update, including repeats of the same state.
            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, nameof(TutorialEvent.CoasterTrackIsClosed), true);
        }
        else
        {
            coasterTrackCompletionImage.sprite = coasterTrackIncompleteSprite;
            coasterTrackCompletionText.color = incompleteStatusTextColor;
            coasterTrackCompletionText.text = incompleteStatusString;

            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, nameof(TutorialEvent.CoasterTrackIsClosed), false);
        }
    }
}
