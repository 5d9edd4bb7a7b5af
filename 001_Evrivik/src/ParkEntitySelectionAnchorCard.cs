/*
 * On a pointer press, shows the simple error view with the localized fence-unlocked message. It
 * does nothing while that error view is already active, so repeated presses do not add it twice.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Evrivik.RCTM.L10N;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GeneratedEnums;

public class ParkEntitySelectionAnchorCard : MonoBehaviour, IPointerDownHandler {

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!ViewManager.Instance.IsActiveView((int)ViewEnum.SimpleErrorView))
        {
            ViewManager.Instance.AddView((int)ViewEnum.SimpleErrorView, Localization.Instance.GetLocalizedString(view__build_menu__error_message__fence_unlocked));
        }
    }

    /// <summary>
    /// Localization key passed to GetLocalizedString, not display text.
    /// </summary>
    private static readonly string view__build_menu__error_message__fence_unlocked = "view__build_menu__error_message__fence_unlocked";
}
