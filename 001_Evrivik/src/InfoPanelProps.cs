/*
 * Runs the info panel for a selected park entity of the prop kind. Setting an entity triggers a
 * full refresh. The refresh fills the level, header, upgrade button, header colour and path
 * images, then shows a "not connected" message for non-prop entities that are not connected to the
 * entrance. Button visibility is then worked out from whether that message is active. The path
 * toggle flips the entity's path base, rebuilds the ground mesh and schedules a delayed save
 * through a shared coroutine field.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Social;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelProps : InfoPanel
{
    private static readonly string FacebookPhotoBoothRedirectionTitle = "view__card__locked_photo_booth";
    private static readonly string FacebookPhotoBoothRedirectionMessage = "popup__facebook_redirection__message";
    private static readonly string ParkEntityNotConnected = "view__park_entity_info__not_connected";

    /// <summary>
    /// Tutorial event payload sent each time the photo booth button is made visible.
    /// </summary>
    private static readonly string OpenPhotoBooth = "OpenPhotoBooth";

    /// <summary>
    /// Controls message displayed on the Panel. It should only show message when it's fully loaded and connected
    /// </summary>
    [SerializeField] private Text messageText;
    [SerializeField] private GameObject photoBoothButton;
    [SerializeField] private GameObject pathToggleButton;
    [SerializeField] private GameObject pathOn;
    [SerializeField] private GameObject pathOff;
    [SerializeField] private GameObject infoButton;
    [SerializeField] private GameObject colorButton;

    /// <summary>
    /// Holds the pending save coroutine while its delay is running, so a later toggle can stop it
    /// and start again.
    /// </summary>
    private IEnumerator saveChangeCoroutine;
    /// <summary>
    /// One wait object is reused for every delayed save, rather than a new one being created on
    /// each toggle.
    /// </summary>
    private WaitForSeconds saveWait = new WaitForSeconds(0.2f);

    public override void SetParkEntity(ParkEntity parkEntity)
    {
        base.SetParkEntity(parkEntity);

        RefreshInfoPanel();
    }

    public override void RefreshInfoPanel()
    {
        SetLevelText();
        SetHeaderText();
        SetUpgradeButtonVisiblity();
        SetHeaderBackgroundColor(currentParkEntity.parkEntityData.cardRarity);
        SetPathToggleButtonImage();

        string message = string.Empty;

        // Props are exempt from the message. For example, a disconnected prop shows no message,
        // while any other disconnected entity shows the localized warning.
        if (!currentParkEntity.ConnectedToEntrance && !ParkEntityIdentityHelper.IsParkEntityProp(currentParkEntity))
        {
            message = Localization.Instance.GetLocalizedString(ParkEntityNotConnected);
        }

        // Must run before SetButtonsVisibility, which reads whether the message object is active
        // to decide which buttons to show.
        SetMessageToShow(message);
        SetButtonsVisibility();
    }

    protected override void SetLevelText()
    {
        //level
        levelText.text = currentParkEntity.Level.ToString();

        //hide level in locked cards
        string unlockDescription = currentParkEntity.parkEntityData.achievementUnlock;

        // The level is shown only when achievementUnlock is null or empty and the data is not
        // PhotoBoothData. A card with a non-empty unlock description hides the level's parent
        // object.
        levelText.transform.parent.gameObject.SetActive((unlockDescription == null || unlockDescription == string.Empty) && !(currentParkEntity.parkEntityData is PhotoBoothData));
    }

    protected override void SetHeaderText()
    {
        //card name
        headerText.text = currentParkEntity.ParkEntityName;
    }

    protected override void SetUpgradeButtonVisiblity()
    {
        // With no card, the upgrade button stays hidden; otherwise the card decides.
        if (currentCard == null)
        {
            upgradeButton.gameObject.SetActive(false);
        }
        else
        {
            upgradeButton.gameObject.SetActive(currentCard.IsUpgradable());
        }
    }

    protected void SetPathToggleButtonImage()
    {
        // Exactly one of pathOn and pathOff is active, matching hasPathTextureBase.
        if (currentParkEntity.hasPathTextureBase)
        {
            pathOn.SetActive(true);
            pathOff.SetActive(false);
        }
        else
        {
            pathOn.SetActive(false);
            pathOff.SetActive(true);
        }
    }

    public override void RefreshDetailedStatsValues()
    {
        //refresh detailed stats if any
        if (statsPanel != null)
        {
            statsPanel.RefreshDetailedStatsValues();
        }
    }

    /// <summary>
    /// These overrides do nothing, so this panel has no stat bar handling.
    /// </summary>
    protected override void SetStatBarsVisibility()
    {
    }

    protected override void ResetStatBarsVisibility()
    {
    }

    #region Button Callbacks	

    public override void CloseInfoPanel()
    {
        //hide detailed stats
        if (statsPanel != null)
        {
            statsPanel.gameObject.SetActive(false);
        }

        //close
        gameObject.SetActive(false);
    }

    //button callback
    public void UI_OnPhotoBoothPressed()
    {
        //add warning popup - if you are playing in a platform in which facebook is not available (like the editor), show no popup
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            ViewManager.Instance.AddView(ViewEnum.ScreenshotHUDView);
        }
        else if (!SocialPlatformsManager.Instance.IsFacebookConnected() && SystemManager.IsPlayingMainPark())
        {
            // In the main park without a Facebook connection, a confirm dialog is shown, and
            // accepting it opens the social view. Every other case opens the screenshot HUD
            // directly.
            GameDialog dialogInfo = new GameDialog(Localization.Instance.GetLocalizedString(FacebookPhotoBoothRedirectionMessage));
            dialogInfo.title = Localization.Instance.GetLocalizedString(FacebookPhotoBoothRedirectionTitle);
            dialogInfo.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
            dialogInfo.acceptButtonCallback = GoToSocialView;

            ViewManager.Instance.AddView(ViewEnum.GameDialog, dialogInfo);
        }
        else
        {
            ViewManager.Instance.AddView(ViewEnum.ScreenshotHUDView);
        }
    }

    /// <summary>
    /// Accept callback for the Facebook dialog: it closes the dialog, then opens the social view.
    /// </summary>
    private void GoToSocialView(System.Object data)
    {
        ViewManager.Instance.RemoveView(ViewEnum.GameDialog);
        ViewManager.Instance.AddView(ViewEnum.SocialView);
    }

    private void SetMessageToShow(string message)
    {
        if (messageText != null)
        {
            messageText.text = message;
            // An empty message hides the text object; any non-empty message shows it.
            messageText.gameObject.SetActive(message.Length > 0);
        }
    }

    private void SetButtonsVisibility()
    {
        //Set photo booth button visibility if it's a photobooth and is connected.
        if (currentParkEntity.parkEntityData is PhotoBoothData && !messageText.gameObject.activeSelf)
        {
            // The tutorial event is dispatched on every refresh where a photo booth has no message
            // showing, not only the first one.
            photoBoothButton.SetActive(true);
            EventSystem.Dispatch(TutorialEvent.Tutorial, OpenPhotoBooth);
          
        }
        else
        {
            photoBoothButton.SetActive(false);
        }
        // The path toggle appears only for non-compound props with no message, while the colour
        // button depends only on the compound subcategory.
        pathToggleButton.SetActive(currentParkEntity.parkEntityData is PropData 
        && currentParkEntity.parkEntityData.subCategory != SubCategoryEnum.Compound 
        && !messageText.gameObject.activeSelf);

        colorButton.SetActive(currentParkEntity.parkEntityData.subCategory == SubCategoryEnum.Compound);

        infoButton.SetActive(currentParkEntity.parkEntityData is PropData && !messageText.gameObject.activeSelf);
    }

    public void UI_OnPathToggleButtonPressed()
    {
        if (statsPanel != null)
        {
            statsPanel.gameObject.SetActive(false);
        }

        World world = ParkManager.currentParkManager.GetWorld();
        
        // Flips the current state: with no path base it turns the path on, and otherwise it turns
        // it off.
        if (!currentParkEntity.hasPathTextureBase)
        {
            pathOn.SetActive(true);
            pathOff.SetActive(false);
            currentParkEntity.AddPropUnderPath(world, true);
        }
        else
        {
            pathOn.SetActive(false);
            pathOff.SetActive(true);
            currentParkEntity.AddPropUnderPath(world, false);
        }    
        
        // The ground mesh is rebuilt at once, so the change shows before the delayed save.
        world.UpdateCombinedGroundMesh();

        // Stopping the pending save debounces presses. Two presses 0.1 s apart give one save 0.2 s
        // after the second press.
        if (saveChangeCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(saveChangeCoroutine);
        }

        saveChangeCoroutine = DoSaveChanges(world);
        CoroutineRunner.RunCoroutine(saveChangeCoroutine);
    }

    private IEnumerator DoSaveChanges (World world)
    {
        yield return saveWait;
        // After the delay the park is saved, and then the path props are placed. Clearing the
        // field marks that no save is pending.
        ParkManager.currentPark.SavePark();  
        world.PlacePathProps();
        saveChangeCoroutine = null;     
    }

    #endregion
}
