/*
 * Shows and hides a tooltip bubble. A press schedules a toggle for the next frame; opening
 * registers touch-ended handlers so the next touch closes the bubble again. SetString fills the
 * title and body from localization keys.
 */
using Copper;
using Copper.Utils;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatTooltip : MonoBehaviour {
    [SerializeField]
    GameObject bubble;

    [SerializeField]
    Text tooltipName;

    [SerializeField]
    Text tooltipDescription;

    private TranslatableText tooltipNameText;
    private TranslatableText tooltipDescriptionText;

    /// <summary>
    /// Non-null while a toggle is pending, so further presses before it runs are ignored and two
    /// touch events in one frame toggle only once.
    /// </summary>
    IEnumerator refreshCoroutine;
    private void Awake() {
        bubble.SetActive(false);
    }

    void RegisterInputEvents() {
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    void UnregisterInputEvents() {
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    void OnSingleTouchEndedHandler(Vector2 currentPosition) {
        UI_StatTooltipPressed();
    }

    public void UI_StatTooltipPressed() {
        if (refreshCoroutine == null) {
            refreshCoroutine = DelayRefresh();
            CoroutineRunner.RunCoroutine(refreshCoroutine);
        }
    }

    IEnumerator DelayRefresh() {
        yield return null;
        Refresh();
        refreshCoroutine = null;
    }

    void Refresh() {
        // Unity's overloaded equality reports a destroyed component as null, which can happen
        // during the one-frame wait.
        if (this == null) {
            return;
        }
        // Handlers are registered only while the bubble is open and removed on close, so touches
        // do nothing while it is hidden.
        if (!bubble.activeSelf) {
            bubble.SetActive(true);
            RegisterInputEvents();
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
        } else {
            UnregisterInputEvents();
            bubble.SetActive(false);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
        }
    }

    public void SetString(string title, string description) {
        // Looked up once and cached; without a TranslatableText, the text is set directly from
        // Localization instead.
        if (tooltipNameText == null) {
            tooltipNameText = tooltipName.GetComponent<TranslatableText>();
        }
        if (tooltipNameText != null) {
            tooltipNameText.LocalizedStringId = title;
        } else {
            tooltipName.text = Localization.Instance.GetLocalizedString(title);
        }
        if (tooltipDescriptionText == null) {
            tooltipDescriptionText = tooltipDescription.GetComponent<TranslatableText>();
        }
        if (tooltipDescriptionText != null) {
            tooltipDescriptionText.LocalizedStringId = description;
        } else {
            tooltipDescription.text = Localization.Instance.GetLocalizedString(description);
        }
    }
}
