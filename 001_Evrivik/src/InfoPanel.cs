using UnityEngine;
using UnityEngine.UI;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;

/// <summary>
/// This is the shared base for attraction info panels. Subclasses fill in the text, the stat bars
/// and the upgrade button. This class handles the header colour, the detailed stats panel and the
/// button actions.
/// </summary>
public abstract class InfoPanel : MonoBehaviour
{
    protected ParkEntity currentParkEntity = null;
    protected OwnedCard currentCard = null;

    [SerializeField] protected Text levelText = null;
    [SerializeField] protected Text headerText = null;
    [SerializeField] protected Button upgradeButton = null;

    [SerializeField] protected Image headerBackground = null;
    [SerializeField] protected Sprite lightBlueHeaderImage = null;
    [SerializeField] protected Sprite royalBlueHeaderImage = null;
    [SerializeField] protected Sprite orangeHeaderImage = null;
    [SerializeField] protected Sprite purpleHeaderImage = null;
    [SerializeField] protected Sprite legendaryHeaderImage = null;
    [SerializeField] protected Color lightBlueHeaderTextColor;

    [SerializeField] protected Material desaturateMaterial = null;

    [Space]
    [SerializeField] protected Transform detailedStatsPanelAnchor = null;
    [SerializeField] protected GameObject detailedStatsPanelPrefab = null;
    protected InfoPanelStatsPanel statsPanel = null;

    /// <summary>
    /// Sets the park entity shown by this panel and its owned card
    /// </summary>
    /// <param name="parkEntity">The specific entity tied to this class</param>
    public virtual void SetParkEntity(ParkEntity parkEntity)
    {
        // Passing the same entity again returns early, so currentCard is not read again.
        if (currentParkEntity == parkEntity)
            return;

        currentParkEntity = parkEntity;
        currentCard = parkEntity.parkEntityData.ownedCard;
    }

    /// <summary>
    /// Sets the text of the <see cref="levelText"/> member<br/>
    /// This is an abstract method; what this does may vary from class to class
    /// </summary>
    protected abstract void SetLevelText();


    /// <summary>
    /// Sets all the different elements of the info panel<br/>
    /// This is an abstract method; what this does may vary from class to class
    /// </summary>
    public abstract void RefreshInfoPanel();


    /// <summary>
    /// Checks and sets the color of the card's name header<br/>
    /// Depends on the rarity of the card
    /// </summary>
    /// <param name="cardRarity">The rarity of the card as an enum</param>
    protected virtual void SetHeaderBackgroundColor(CardRarityEnum cardRarity)
    {
        // Every rarity but None gets white text with an outline. None and any unlisted value fall
        // back to the light blue sprite, lightBlueHeaderTextColor and no outline, so a new rarity
        // shows as light blue until it gets its own case. headerText must carry an Outline
        // component.
        switch (cardRarity)
        {
            case CardRarityEnum.Common:
                headerBackground.sprite = royalBlueHeaderImage;
                headerText.color = Color.white;
                headerText.GetComponent<Outline>().enabled = true;
                break;

            case CardRarityEnum.Rare:
                headerBackground.sprite = orangeHeaderImage;
                headerText.color = Color.white;
                headerText.GetComponent<Outline>().enabled = true;
                break;

            case CardRarityEnum.Epic:
                headerBackground.sprite = purpleHeaderImage;
                headerText.color = Color.white;
                headerText.GetComponent<Outline>().enabled = true;
                break;

            case CardRarityEnum.Legendary:
                headerBackground.sprite = legendaryHeaderImage;
                headerText.color = Color.white;
                headerText.GetComponent<Outline>().enabled = true;
                break;

            case CardRarityEnum.None:
            default:
                headerBackground.sprite = lightBlueHeaderImage;
                headerText.color = lightBlueHeaderTextColor;
                headerText.GetComponent<Outline>().enabled = false;
                break;
        }

        return;
    }

    protected abstract void SetHeaderText();

    protected abstract void SetUpgradeButtonVisiblity();

    /// <summary>
    /// Floors a percentage value; any non-zero value below 1 becomes 1 and values above 100 become 100
    /// </summary>
    protected int PercentageFormatting(float pFloat)
    {
        // Only a floored result of 0 from a non-zero input is raised to 1, so a small share never
        // reads as zero. For example 0.3 gives 1, 57.9 gives 57 and 140 gives 100. Inputs within
        // Approximately of zero still give 0.
        int convertedValue = Mathf.FloorToInt(pFloat);
        if (convertedValue == 0 && !Mathf.Approximately(pFloat, 0))
        {
            convertedValue = 1;
        }
        else if (convertedValue > 100)
        {
            convertedValue = 100;
        }
        return convertedValue;
    }

    protected abstract void SetStatBarsVisibility();

    protected abstract void ResetStatBarsVisibility();

    //-- Info Panel button pressed functions

    public virtual void MoveEntityButtonPressed()
    {
        ParkEntityConstructionEventParamter parameter = new ParkEntityConstructionEventParamter();
        parameter.parkEntityUnderConstruction = currentParkEntity;
        // Moving an attraction already in the park, not previewing a coaster blueprint.
        parameter.isPreviewingCoasterBlueprint = false;

        EventSystem.Dispatch(ParkEditorEvent.BeginConstructionOnParkEntity, parameter);
    }

    public virtual void ColorSelectionButtonPressed()
    {
        ViewManager viewManager = ViewManager.Instance;

        EventSystem.Dispatch(GameStateEvent.ColorVariationState, null);

        ColorSelectionHUDView.ColorSelectionViewCommandObject colorSelectionViewCommandObject = new global::Evrivik.RCTM.Views.ColorSelectionHUDView.ColorSelectionViewCommandObject
        {
            type = ColorSelectionViewCommand.InitializeView,
            parkEntity = this.currentParkEntity
        };
        // The colour view gets the entity as it opens, and only then are the score and info views
        // removed; the main HUD stays, switched to info only by the colour view.
        viewManager.AddView(ViewEnum.ColorSelectionHUDView, colorSelectionViewCommandObject);

        viewManager.RemoveView(ViewEnum.ScoreView);
        viewManager.RemoveView(ViewEnum.ParkEntityInfoView);
    }

    public virtual void MiniGameButtonPressed()
    {
        // While a tutorial sequence runs, the mini-game popup is not opened.
        if (!TutorialManager.Instance.IsInSequence)
        {
            // With no entity, an empty name is passed to the popup.
            string currentEntityIdentificationName = currentParkEntity != null ? currentParkEntity.parkEntityData.identificationName : string.Empty;
            MiniGamesManager.Instance.OpenMiniGamePopup(currentEntityIdentificationName);
        }
    }

    public virtual void UI_UpgradeButtonPressed()
    {
        ParkEntityInfoView.ParkEntityDataInitializeInfo upgradeConversationInitializeInfo = new ParkEntityInfoView.ParkEntityDataInitializeInfo
        {
            cardData = currentParkEntity.parkEntityData,
            allowBuildCoasterPart = false,
            allowUpgrade = true,
            showGreenCheckmark = false
        };

        ViewManager viewManager = ViewManager.Instance;
        viewManager.AddView(ViewEnum.UpgradeConversationView, upgradeConversationInitializeInfo);

        EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed, null);
        // A false payload is sent with the build button event.
        EventSystem.Dispatch(UIEvent.BuildButtonPressed, false);

        viewManager.UpdateView(ViewEnum.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
        viewManager.RemoveView(ViewEnum.ScoreView);
        viewManager.RemoveView(ViewEnum.ParkEntityInfoView);
        viewManager.RemoveView(ViewEnum.ColorSelectionHUDView);
    }

    public virtual void UI_InfoButtonPressed()
    {
        if (statsPanel != null)
        {
            if (!statsPanel.gameObject.activeSelf)
            {
                // Values are refreshed before the panel is shown, so it never appears with values
                // left from its last showing.
                RefreshDetailedStatsValues();

                statsPanel.gameObject.SetActive(true);
            }
            else
            {
                statsPanel.gameObject.SetActive(false);
            }
        }
        else
        {
            // The first press builds the stats panel under the anchor. After that, presses only
            // show or hide the same instance.
            var temp = Instantiate(detailedStatsPanelPrefab, detailedStatsPanelAnchor, false).GetComponent<InfoPanelStatsPanel>();
            temp.currentParkEntity = currentParkEntity;
            // The bars are set up once, right after the entity is assigned and before the first
            // value refresh.
            temp.InitializeBars();

            statsPanel = temp;
            RefreshDetailedStatsValues();
        }
    }

    //-- Info Panel end

    /// <summary>
    /// Stops the highlight animation of <see cref="currentParkEntity"/> and sets it to null
    /// </summary>
    public virtual void Dispose()
    {
        // The highlight is stopped only while an entity is set. The field is then cleared, so a
        // second call does nothing.
        if (currentParkEntity != null)
        {
            currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            currentParkEntity = null;
        }
    }

    public abstract void RefreshDetailedStatsValues();

    public abstract void CloseInfoPanel();
}
