/*
 * Shows, hides and enables the coaster editor's buttons to match the current editing state: a
 * station selected, the first, a normal or the last node selected (with a separate case for the
 * last node of a closed track), or a special piece selected. OnEnable looks up the
 * ShowTextOnButtonClick switchers on the buttons. Where a switcher exists, a disabling call sets
 * its Message first, so the greyed button can show why it is off. Otherwise the code falls back to
 * the button's interactable flag or colour. The hard-limit flag stored by
 * UpdateSpecialInsertVisualState stops the node views from changing the add-special button while
 * the track is over that limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoasterEditButtonsPanel : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned references. Every method here dereferences them without null checks, so
    /// each one must be assigned in the scene.
    /// </summary>
    [SerializeField]
    private Button runTestButton, exitModeButton, removeLastNodeButton, removeCurrentNodeButton, addSpecialButton, removeSpecialButton, undoButton, deleteTrackButton,
        smallEffectSizeButton, wideEffectSizeButton, unselectNodeButton, mirrorSpecialPieceButton, trainModifierButton, stationModiferButton, flattenButton;
    [SerializeField]
    private Image redExit, greenExit;

    /// <summary>
    /// Looked up in OnEnable and null if a button lacks the component. The add-special and mirror
    /// switchers are null-checked before use, with fallbacks.
    /// </summary>
    private ShowTextOnButtonClick removeLastNodeButtonSwitcher, removeCurrentNodeButtonSwitcher, addSpecialButtonSwitcher, undoButtonSwitcher, mirrorButtonSwitcher;

    private readonly Color BUTTON_GREY_OUT = Color.grey;

    
    /// <summary>
    /// Keys assigned to a switcher's Message just before it is switched off, so the disabled button
    /// reports the matching reason.
    /// </summary>
    private string lastNodeInsertMessage = "view__coaster_builder__error__cant_insert_last";
    private string firstNodeInsertMessage = "view__coaster_builder__error__cant_insert_first";
    private string hardCapInsertMessage = "view__coaster_builder__error__insert_hard_cap";
   
    private string cantRemoveDistantNodeMessage = "view__coaster_builder__error__prevent_stretch";
    private string cantRemoveLastNode = "view__coaster_builder__error__cant_remove_node";
    private string cantRemoveFirstNode = "view__coaster_builder__error__cant_remove_first_node";

    private string freshUndoMessage = "view__coaster_builder__error__nothing_undo";
    private string noMoreUndoMessage = "view__coaster_builder__error__undo";
    
    /// <summary>
    /// The value last passed to UpdateSpecialInsertVisualState, false until the first call. The
    /// node views leave the add-special switcher alone while it is true, so the hard-cap message
    /// stays in place.
    /// </summary>
    private bool trackLengthIsOverHardLimit;

    /// <summary>
    /// These require both the button and the whole panel to be active, so all three report false
    /// while HideButtonsPanel has the panel hidden.
    /// </summary>
    public bool CanUnselectNode { get { return unselectNodeButton.gameObject.activeSelf && gameObject.activeSelf; } }
    public bool CanRunTestMode { get { return runTestButton.gameObject.activeSelf && gameObject.activeSelf; } }
    public bool CanExitMode { get { return exitModeButton.gameObject.activeSelf && gameObject.activeSelf; } }

    /// <summary>
    /// Runs each time the panel becomes active, including through ShowButtonsPanel. Switcher calls
    /// made before the first activation see null references.
    /// </summary>
    public void OnEnable()
    {

        removeLastNodeButtonSwitcher = removeLastNodeButton.GetComponent<ShowTextOnButtonClick>();
        removeCurrentNodeButtonSwitcher = removeCurrentNodeButton.GetComponent<ShowTextOnButtonClick>();
        addSpecialButtonSwitcher = addSpecialButton.GetComponent<ShowTextOnButtonClick>();
        undoButtonSwitcher = undoButton.GetComponent<ShowTextOnButtonClick>();
        mirrorButtonSwitcher = mirrorSpecialPieceButton.GetComponent<ShowTextOnButtonClick>();
    }

    /// <summary>
    /// Only toggles track-level buttons. Run-test, exit and undo are left as they were, since
    /// UpdateValidationButtonsVisibility handles the first two.
    /// </summary>
    public void ChangeToStationSelectedMode()
    {
        removeLastNodeButton.gameObject.SetActive(true);
        stationModiferButton.gameObject.SetActive(true);
        trainModifierButton.gameObject.SetActive(true);
        deleteTrackButton.gameObject.SetActive(true);
        smallEffectSizeButton.gameObject.SetActive(false);
        wideEffectSizeButton.gameObject.SetActive(false);
        unselectNodeButton.gameObject.SetActive(false);
        mirrorSpecialPieceButton.gameObject.SetActive(false);
        removeCurrentNodeButton.gameObject.SetActive(false);
        addSpecialButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(false);
        flattenButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Selecting the first node disables add-special with the first-node message. While over the
    /// hard limit, the switcher is untouched and keeps the hard-cap message.
    /// </summary>
    public void ChangeToSelectedFirstNodeView(CoasterSuperNode.InfluenceType influenceType)
    {
        smallEffectSizeButton.interactable = true;
        if (addSpecialButtonSwitcher != null)
        {
            if (!trackLengthIsOverHardLimit)
            {
                addSpecialButtonSwitcher.Message = firstNodeInsertMessage;
                addSpecialButtonSwitcher.SwitchButtonEffect(false);
            }
        }
        else
            addSpecialButton.interactable = false;

        unselectNodeButton.gameObject.SetActive(true);
        removeCurrentNodeButton.gameObject.SetActive(true);
        addSpecialButton.gameObject.SetActive(true);
        // Picks the small or wide effect-size button from the node's influence type, or neither
        // for Aquatube.
        ShowEffectSizeButton(influenceType);

        runTestButton.gameObject.SetActive(false);
        exitModeButton.gameObject.SetActive(false);
        removeLastNodeButton.gameObject.SetActive(false);
        stationModiferButton.gameObject.SetActive(false);
        trainModifierButton.gameObject.SetActive(false);
        deleteTrackButton.gameObject.SetActive(false);
        mirrorSpecialPieceButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(false);
        // The flatten button appears only when the current coaster type is Aquatube.
        flattenButton.gameObject.SetActive(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube == CoasterEditor.currentCoasterType);

    }


    /// <summary>
    /// Re-enables add-special without setting a message, because the message is shown only while
    /// the button is switched off. Node removal is handled separately by
    /// SwitchRemoveNodeButtonsEffect.
    /// </summary>
    public void ChangeToSelectedNormalNodeView(CoasterSuperNode.InfluenceType influenceType, bool enableRemoval)
    {
        smallEffectSizeButton.interactable = true;
        if (addSpecialButtonSwitcher != null)
        {
            if (!trackLengthIsOverHardLimit)
            {
                addSpecialButtonSwitcher.SwitchButtonEffect(true);
            }
        }
        else
            addSpecialButton.interactable = true;

        unselectNodeButton.gameObject.SetActive(true);
        removeCurrentNodeButton.gameObject.SetActive(true);
        addSpecialButton.gameObject.SetActive(true);
        ShowEffectSizeButton(influenceType);
        runTestButton.gameObject.SetActive(false);
        exitModeButton.gameObject.SetActive(false);
        removeLastNodeButton.gameObject.SetActive(false);
        stationModiferButton.gameObject.SetActive(false);
        trainModifierButton.gameObject.SetActive(false);
        deleteTrackButton.gameObject.SetActive(false);
        mirrorSpecialPieceButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(false);
        flattenButton.gameObject.SetActive(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube == CoasterEditor.currentCoasterType);

    }

    /// <summary>
    /// For an open track, the last node gets the same add-special treatment as a normal node. Only
    /// the closed-track variant below blocks insertion.
    /// </summary>
    public void ChangeToSelectedLastNodeView(CoasterSuperNode.InfluenceType influenceType)
    {
        smallEffectSizeButton.interactable = true;
        if (addSpecialButtonSwitcher != null)
        {
            if (!trackLengthIsOverHardLimit)
            {
                addSpecialButtonSwitcher.SwitchButtonEffect(true);
            }
        }
        else
            addSpecialButton.interactable = true;
        unselectNodeButton.gameObject.SetActive(true);
        removeCurrentNodeButton.gameObject.SetActive(true);
        addSpecialButton.gameObject.SetActive(true);
        ShowEffectSizeButton(influenceType);
        runTestButton.gameObject.SetActive(false);
        exitModeButton.gameObject.SetActive(false);
        removeLastNodeButton.gameObject.SetActive(false);
        deleteTrackButton.gameObject.SetActive(false);
        stationModiferButton.gameObject.SetActive(false);
        trainModifierButton.gameObject.SetActive(false);
        mirrorSpecialPieceButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(false);
        flattenButton.gameObject.SetActive(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube == CoasterEditor.currentCoasterType);

    }

    /// <summary>
    /// On a closed track, add-special is disabled with the last-node message, unless the hard-limit
    /// flag already holds the button in its hard-cap state.
    /// </summary>
    public void ChangeToSelectedLastNodeClosedTrackView(CoasterSuperNode.InfluenceType influenceType)
    {
        smallEffectSizeButton.interactable = true;
        if (addSpecialButtonSwitcher != null)
        {
            if (!trackLengthIsOverHardLimit)
            {
                addSpecialButtonSwitcher.Message = lastNodeInsertMessage;
                addSpecialButtonSwitcher.SwitchButtonEffect(false);
            }
        }
        else
            addSpecialButton.interactable = false;

        unselectNodeButton.gameObject.SetActive(true);
        removeCurrentNodeButton.gameObject.SetActive(true);
        addSpecialButton.gameObject.SetActive(true);
        ShowEffectSizeButton(influenceType);

        runTestButton.gameObject.SetActive(false);
        exitModeButton.gameObject.SetActive(false);
        removeLastNodeButton.gameObject.SetActive(false);
        stationModiferButton.gameObject.SetActive(false);
        trainModifierButton.gameObject.SetActive(false);
        deleteTrackButton.gameObject.SetActive(false);
        mirrorSpecialPieceButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(false);
        flattenButton.gameObject.SetActive(Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube == CoasterEditor.currentCoasterType);

    }


    /// <summary>
    /// Remove-special replaces remove-current, and both effect-size buttons are hidden. Mirroring
    /// is enabled only when isMirroreable is true.
    /// </summary>
    public void ChangeToSelectedSpecialNodeView(bool isMirroreable)
    {
        smallEffectSizeButton.interactable = false;
        unselectNodeButton.gameObject.SetActive(true);
        removeCurrentNodeButton.gameObject.SetActive(false);
        removeSpecialButton.gameObject.SetActive(true);
        DisableEffectSizeButtons();
        mirrorSpecialPieceButton.gameObject.SetActive(true);
        if (mirrorButtonSwitcher != null)
        {
            mirrorButtonSwitcher.SwitchButtonEffect(isMirroreable);
        }
        else
            addSpecialButton.interactable = false;
        runTestButton.gameObject.SetActive(false);
        exitModeButton.gameObject.SetActive(false);
        removeLastNodeButton.gameObject.SetActive(false);
        stationModiferButton.gameObject.SetActive(false);
        trainModifierButton.gameObject.SetActive(false);
        deleteTrackButton.gameObject.SetActive(false);
        addSpecialButton.gameObject.SetActive(false);
        flattenButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Worked cases: a closed track under the limit and modified shows run-test and the red exit
    /// marker, and hides the exit button. The same track unmodified shows the exit button with the
    /// green marker. An open or too-long track always shows the exit button with the red marker.
    /// Red and green are always opposites.
    /// </summary>
    public void UpdateValidationButtonsVisibility(bool trackIsClosed, bool trackLengthIsUnderLimit, bool hasBeenModified)
    {
        bool canRunTest = trackIsClosed && trackLengthIsUnderLimit;
        runTestButton.gameObject.SetActive(canRunTest && hasBeenModified);
        exitModeButton.gameObject.SetActive(!canRunTest || !hasBeenModified);
        redExit.gameObject.SetActive(!canRunTest || hasBeenModified);
        greenExit.gameObject.SetActive(canRunTest && !hasBeenModified);
    }

    public void ShowEffectSizeButton(CoasterSuperNode.InfluenceType influenceType)
    {
        // An influence of None maps to the small button, and any other value maps to the wide one.
        // Aquatube hides both buttons either way.
        var applyToSmall = influenceType == CoasterSuperNode.InfluenceType.None;
        var isAquatube = Evrivik.RCTM.GeneratedEnums.CoasterTypeEnum.Aquatube == CoasterEditor.currentCoasterType;
        smallEffectSizeButton.gameObject.SetActive(applyToSmall && !isAquatube);
        wideEffectSizeButton.gameObject.SetActive(!applyToSmall && !isAquatube);
    }

    /// <summary>
    /// Hides the buttons only. The interactable flag set by the node views is left as it is.
    /// </summary>
    public void DisableEffectSizeButtons()
    {
        smallEffectSizeButton.gameObject.SetActive(false);
        wideEffectSizeButton.gameObject.SetActive(false);
    }

    public void ShowButtonsPanel()
    {
        gameObject.SetActive(true);
    }

    public void HideButtonsPanel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// With a switcher, only a change from under to over the limit sets the hard-cap message and
    /// disables the button. Going back under the limit changes nothing here, so the next node-view
    /// call re-enables it. Without a switcher, the button is just tinted grey or white.
    /// </summary>
    public void UpdateSpecialInsertVisualState(bool trackLengthIsOverHardLimit)
    {
        if (addSpecialButtonSwitcher != null)
        {
            // Compares against the stored value before it is overwritten below. Storing first
            // would make this transition check never match.
            if (trackLengthIsOverHardLimit && !this.trackLengthIsOverHardLimit)
            {
                if (addSpecialButtonSwitcher != null)
                {
                    addSpecialButtonSwitcher.Message = hardCapInsertMessage;
                    addSpecialButtonSwitcher.SwitchButtonEffect(false);
                }
            }
        } else if (trackLengthIsOverHardLimit)
        {
            addSpecialButton.image.color = BUTTON_GREY_OUT;
        } else
        {
            addSpecialButton.image.color = Color.white;
        }

        // Stored last, so the comparison above sees the previous state.
        this.trackLengthIsOverHardLimit = trackLengthIsOverHardLimit;
        
    }
    /// <summary>
    /// Chooses between the nothing-to-undo and the no-more-undo message before switching. The
    /// message is used only when enabled is false.
    /// </summary>
    public void SwitchUndoButtonEffect(bool enabled, bool startingEdition)
    {
        if(startingEdition)
        {
            undoButtonSwitcher.Message = freshUndoMessage;            
        }
        else
        {
            undoButtonSwitcher.Message = noMoreUndoMessage;
        }
        undoButtonSwitcher.SwitchButtonEffect(enabled);
    }

    /// <summary>
    /// Sets the remove-current and remove-last buttons independently from the two contexts the
    /// caller computes.
    /// </summary>
    public void SwitchRemoveNodeButtonsEffect(NodeSelectionContext selectionContext, RemoveLastContext removeContext)
    {
        switch (selectionContext)
        {
            // With no node selected, the remove-current button keeps whatever state it had.
            case NodeSelectionContext.noNode:
                break;
            case NodeSelectionContext.firstNode:
                removeCurrentNodeButtonSwitcher.Message = cantRemoveFirstNode;
                removeCurrentNodeButtonSwitcher.SwitchButtonEffect(false);
                break;
            case NodeSelectionContext.lastNode:
                removeCurrentNodeButtonSwitcher.Message = cantRemoveLastNode;
                removeCurrentNodeButtonSwitcher.SwitchButtonEffect(false);
                break;
            // Enabling leaves the old message in place, since it is not shown while the button is
            // on.
            case NodeSelectionContext.removableNode:
                removeCurrentNodeButtonSwitcher.SwitchButtonEffect(true);
                break;
            case NodeSelectionContext.nonRemovableNode:
                removeCurrentNodeButtonSwitcher.Message = cantRemoveDistantNodeMessage;
                removeCurrentNodeButtonSwitcher.SwitchButtonEffect(false);
                break;
            default:
                break;
        }

        // Only the two listed values change the remove-last button. Any other value leaves it as
        // it was.
        switch (removeContext)
        {
            case RemoveLastContext.removable:
                removeLastNodeButtonSwitcher.SwitchButtonEffect(true);
                break;
            case RemoveLastContext.nonRemovable:
                removeLastNodeButtonSwitcher.SwitchButtonEffect(false);
                break;
            
        }
    }


}
