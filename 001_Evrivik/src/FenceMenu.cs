/*
 * Drives the terraforming fence menu. An arrow opens or closes a bubble of fence buttons, playing
 * a sound and flipping the arrow. A red badge counts filtered fence buttons that are available but
 * not yet unlocked on the account. Opening the menu records each available fence as unlocked and
 * sends analytics for the new ones, so the badge shrinks at the next refresh. In the water park
 * the menu never opens and the arrow is hidden.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

public class FenceMenu : MonoBehaviour
{
    [SerializeField]
    private Text fenceRedBadge = null;
    [SerializeField]
    private Button fenceMenuArrowButton = null;
    [SerializeField]
    private GameObject bubble = null;

    private const int ArrowOffset = 40;
    /// <summary>
    /// Concatenated IDs of the fences last announced by the dialog. Being static, it persists
    /// across menu instances, so the dialog shows again only when that set changes.
    /// </summary>
    private static string lastShowingNewFencePopup = null;

    /// <summary>
    /// The arrow's local y from Awake; SetArrowOffset positions the arrow relative to it.
    /// </summary>
    private float defaultArrowYPosition;
    private bool isPlayingWaterPark;
    private bool fenceMenuOpened;
    public bool FenceMenuOpened { get { return fenceMenuOpened; } }

    public void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        // The mode is read once in Awake, so the menu keeps that behavior for its whole lifetime.
        isPlayingWaterPark = SystemManager.IsPlayingWaterPark();
        bubble.SetActive(false);
        fenceMenuOpened = false;
        // fenceMenuOpened is set to false first, because the badge is counted only while the menu
        // is closed.
        RefreshFenceRedBadge();
        defaultArrowYPosition = fenceMenuArrowButton.gameObject.transform.localPosition.y;

        // Para não haver inconsistência de botões, quando está no water park, mesmo sem o fence aberto, o botão de fechar a cerca deve ser desligado
        if (isPlayingWaterPark)
        {
            fenceMenuArrowButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the fence menu buttons
    /// </summary>            
    private void PlayOpenFenceAnimation()
    {
        // Returning early keeps fenceMenuOpened false in the water park, so toggling has no effect
        // there.
        if (isPlayingWaterPark)
        {
            return;
        }

        bubble.SetActive(true);
        // The flag is set before the refresh, so the badge stays hidden while the bubble is open.
        // It also comes before UpdateFenceLock, which acts only when the menu is open.
        fenceMenuOpened = true;
        RefreshFenceRedBadge();
        UpdateFenceLock();
        UpdateFenceArrow();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
    }

    /// <summary>
    /// Hides the fence menu buttons
    /// </summary>
    private void PlayCloseFenceAnimation()
    {
        bubble.SetActive(false);
        fenceMenuOpened = false;
        RefreshFenceRedBadge();
        UpdateFenceArrow();
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
    }

    public void ToggleFenceMenuVisibility()
    {
        if (fenceMenuOpened)
        {
            PlayCloseFenceAnimation();
        }
        else
        {
            PlayOpenFenceAnimation();
        }
    }

    #region button events

    /// <summary>
    /// Same toggle as ToggleFenceMenuVisibility, bound to the arrow button.
    /// </summary>
    public void UI_FenceArrowButtonPressed()
    {
        if (fenceMenuOpened)
        {
            PlayCloseFenceAnimation();
        }
        else
        {
            PlayOpenFenceAnimation();
        }
    }

    #endregion

    /// <summary>
    /// Unlike the toggle, Open and Close do nothing when the menu is already in the requested
    /// state, so the sound does not replay.
    /// </summary>
    public void OpenFenceMenu()
    {
        if (!fenceMenuOpened)
        {
            PlayOpenFenceAnimation();
        }
    }

    public void CloseFenceMenu()
    {
        if (fenceMenuOpened)
        {
            PlayCloseFenceAnimation();
        }
    }

    public void RefreshFenceRedBadge()
    {
        if (fenceRedBadge == null) //Cannot be null didactic tutorial can be shown while player is in the water park
            return;

        // The badge's parent object is what gets shown or hidden. It is hidden at the start of
        // every refresh, so each early return leaves it off.
        fenceRedBadge.transform.parent.gameObject.SetActive(false); //hide by default

        if (!SystemManager.IsPlayingMainPark())
        {
            return;
        }

        if (!fenceMenuOpened)
        {
            int fenceCount = 0;
            string fenceHashIDAux = string.Empty;
            // Passing true also finds inactive children, but the loop still skips buttons whose
            // own object is inactive.
            TerraformFenceButton[] theFences = GetComponentsInChildren<TerraformFenceButton>(true);
            int numberOfActiveFences = theFences.Length;
            for (int i = 0; i < numberOfActiveFences; i++)
            {
                TerraformFenceButton eachFence = theFences[i];
                if (eachFence.gameObject.activeSelf && !eachFence.IsFenceLocked())
                {
                    // Only fences with a filter or seasonal tag count toward the badge.
                    if ((eachFence.filter != Evrivik.RCTM.GeneratedEnums.FilterEnum.None || eachFence.seasonal != Evrivik.RCTM.GeneratedEnums.FilterEnum.None))
                    {
                        if (!Evrivik.RCTM.Player.Account.Instance.IsFenceUnlocked(eachFence.FenceButtonID))
                        {
                            fenceCount++;
                            fenceHashIDAux += eachFence.FenceButtonID.ToString();
                        }
                    }
                }
            }

            if (fenceCount > 0)
            {
                fenceRedBadge.text = fenceCount.ToString();
                fenceRedBadge.transform.parent.gameObject.SetActive(true);

                // The dialog opens only when the counted ID string differs from the last one
                // shown. For example, IDs 2 and 5 give "25", and the dialog stays closed until
                // that string changes.
                if (lastShowingNewFencePopup == null || lastShowingNewFencePopup == string.Empty || lastShowingNewFencePopup != fenceHashIDAux)
                {
                    lastShowingNewFencePopup = fenceHashIDAux;

                    Localization localization = Localization.Instance;
                    GameDialog gameDialog = new GameDialog(localization.GetLocalizedString("menu__terraform__new_fence_popup_message"));
                    gameDialog.title = localization.GetLocalizedString("menu__terraform__new_fence_popup_title");
                    gameDialog.acceptButtonString = localization.GetLocalizedString("generic__ok");
                    ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.CommonDialog, gameDialog);
                }
            }
        }

        // At player level 7 or higher, this tutorial event fires on every refresh that gets this
        // far, whether or not the badge is shown.
        if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= 7)
        {
            Evrivik.RCTM.Events.EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, nameof(TutorialEvent.OpenTerraforming));
        }
    }

    private void UpdateFenceLock()
    {
        if (!SystemManager.IsPlayingMainPark())
        {
            return;
        }

        if (fenceMenuOpened)
        {
            // Without the includeInactive flag, unlike the badge count, only fences in active
            // hierarchies are found.
            TerraformFenceButton[] theFences = transform.GetComponentsInChildren<TerraformFenceButton>();
            int numberOfActiveFences = theFences.Length;
            for (int i = 0; i < numberOfActiveFences; i++)
            {
                TerraformFenceButton eachFence = theFences[i];
                if (eachFence.gameObject.activeSelf && !eachFence.IsFenceLocked())
                {
                    if (!Account.Instance.IsFenceUnlocked(eachFence.FenceButtonID))
                    {
                        // Analytics fire only for fences not yet recorded, so reopening the menu
                        // does not resend them. fenceType is the filter, or the seasonal tag when
                        // the filter is None.
                        AnalyticsWrapper.SendEvent(AnalyticsConstants.FenceAddedEventName, new System.Collections.Generic.Dictionary<string, object>()
                        {
                            { "fenceType", ((eachFence.filter == Evrivik.RCTM.GeneratedEnums.FilterEnum.None) ? (int)eachFence.seasonal : (int)eachFence.filter) },
                            { "fenceUnlockPlayerLevel", Account.Instance.PlayerLevel }
                        });
                    }
                    // Every available fence is recorded, filtered or not, which is what removes it
                    // from the badge count after the menu closes.
                    Account.Instance.AddUnlockedFence(eachFence.FenceButtonID);
                }
            }
        }
    }

    private void UpdateFenceArrow()
    {
        // Flip the arrow
        if (fenceMenuOpened)
        {
            // A y scale of -1 mirrors the arrow vertically so it points the other way while the
            // menu is open.
            fenceMenuArrowButton.transform.localScale = new Vector3(1f, -1f, 1f);
        }
        else
        {
            fenceMenuArrowButton.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    public void SetArrowOffset(bool isSelected)
    {
        if (isSelected)
        {
            // Selecting raises the arrow by 40 units; x and z are reset to 0 in both cases.
            fenceMenuArrowButton.gameObject.transform.localPosition = new Vector3(0, defaultArrowYPosition + ArrowOffset, 0);
        }
        else
        {
            fenceMenuArrowButton.gameObject.transform.localPosition = new Vector3(0, defaultArrowYPosition, 0);
        }
    }
}
