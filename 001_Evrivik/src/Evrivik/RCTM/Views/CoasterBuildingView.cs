/*
 * Drives the on-screen interface of the roller coaster track editor for one park entity, reacting
 * to commands pushed to it rather than polling. Other code calls the static helpers at the end of
 * the class. Each helper wraps a command in CoasterBuildingViewCommandStruct and passes it through
 * ViewManager, but only while this view is active. UpdateView then switches on the command to
 * update the info panels, header, length readout and buttons. INITIALIZE must arrive first,
 * because it stores the entity that most handlers read. Button handlers mostly dispatch
 * CoasterBuildingEvent messages, and the view also swaps between the edit HUD and the test-run
 * results screen.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Dreamteck.Splines;

using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.GameSystem;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// Several pieces of state are shared across handlers. The entity is set by INITIALIZE.
	/// currentCommand decides which info panel UPDATE_INFO writes to. The length flags are written
	/// by UpdateCoasterLengthStatus and read by the exit, completion and special insert checks.
	/// </summary>
	public class CoasterBuildingView : BaseView
	{
		////////////////////////////////////////////////////////////////////////
		// Static Data
		////////////////////////////////////////////////////////////////////////

		private static readonly string DELETE_COASTER_TRACKS_MESSAGE_ID = "view__delete_track__popup__message";
		/// <summary>
		/// Together with the message key above, this is the localization key for the title of the
		/// confirmation dialog opened by UI_DeleteCoasterTracks.
		/// </summary>
		private static readonly string DELETE_COASTER_TRACKS_TITLE_ID = "view__delete_track__popup__title";

		////////////////////////////////////////////////////////////////////////
		// Fields
		////////////////////////////////////////////////////////////////////////

		public static CoasterBuildingView coasterBuildingView = null;

		////////////////////////////////////////////////////////////////////////

		public enum COASTER_BUILDING_VIEW_COMMAND
		{
			/// <summary>
			/// INITIALIZE has to be the first command of an editing session: it stores the entity
			/// and clears the one-shot suggested-action flags.
			/// </summary>
			INITIALIZE,
			/// <summary>
			/// The three SHOW commands choose an info panel and are stored in currentCommand, which
			/// later decides how UPDATE_INFO uses its values.
			/// </summary>
			SHOW_HEIGHT_INFO,
			SHOW_ANGLE_INFO,
			SHOW_POSITION_INFO,
			CLOSE_INFO_UI,
			UPDATE_INFO,
			UPDATE_COASTER_LENGTH_INFO,
			OPEN_BUTTONS_PANEL,
			CLOSE_SUGGESTED_ACTION_TEXT,
			OPEN_SUGGESTED_ACTION_TEXT,
			FIRST_NODE_SELECTED,
			NODE_SELECTED,
			LAST_NODE_SELECTED,
			SPECIAL_NODE_SELECTED,
			NODE_UNSELECTED,
			SWITCH_INFLUENCE_TYPE,
            UPDATE_RUN_TEST_STATS,
            SWITCH_NODE_REMOVAL_BUTTONS_EFFECT,
            RETURN_FROM_SAVE_POPUP,
            REGISTER_UNDO_ACTION
		};

		/// <summary>
		/// One payload type serves every command, so each handler reads only the fields its command
		/// needs; every other field keeps its default value.
		/// </summary>
		public struct CoasterBuildingViewCommandStruct
		{
			public COASTER_BUILDING_VIEW_COMMAND command;
			public ParkEntity parkEntity;
			/// <summary>
			/// The meaning depends on the command. value1 is the height or angle for those panels,
			/// while for position value1 is x and value2 is y.
			/// </summary>
			public int value1;
			public int value2;
			/// <summary>
			/// Any nonzero value means the edited quantity has hit its limit, which turns the
			/// height or angle readout red.
			/// </summary>
			public int maxReached;
			public CoasterSuperNode.InfluenceType influenceType;
			public string specialtyPieceId;
			public Train.TrackLayoutParameters coasterStats;
			/// <summary>
			/// The meaning of enable1 varies by command. It is the modified state for INITIALIZE
			/// and NODE_UNSELECTED, the closed-track state for LAST_NODE_SELECTED, and the
			/// mirrorable state for SPECIAL_NODE_SELECTED. It is passed on unchanged for
			/// NODE_SELECTED.
			/// </summary>
			public bool enable1;
			/// <summary>
			/// enable2 drives the save confirmation marker in UPDATE_RUN_TEST_STATS and
			/// RETURN_FROM_SAVE_POPUP. UpdateCoasterStatsInRunTestView never sets it, so that path
			/// passes false.
			/// </summary>
			public bool enable2;
			public NodeSelectionContext selectionContext;
			public RemoveLastContext removeContext;
		};


		/// <summary>
		/// Returned by GetViewTintingColor for other views to tint with.
		/// </summary>
		private static readonly Color BLUE = new Color( 0.15f, 0.33f, 0.59f );
		/// <summary>
		/// A single cached instance is reused by every ResetRemoveNodeFlag run. It sets the
		/// half-second lockout after a node removal.
		/// </summary>
		WaitForSeconds waitForSecondInstance = new WaitForSeconds( 0.5f );
		/// <summary>
		/// Sets how long ShowMessage keeps its text visible before HideMessage clears it.
		/// </summary>
		WaitForSeconds messageDuration = new WaitForSeconds( 3 );
        string debugStatsWindowName = "CoasterDebugStatsWindow";

		// Variables
		private COASTER_BUILDING_VIEW_COMMAND currentCommand;
		/// <summary>
		/// The colour currently applied to the height and angle readouts. UpdateTextColor only
		/// flips it between white and red, and Initialize resets it to white.
		/// </summary>
		private Color currentTextColor;
		/// <summary>
		/// Set when the rounded spline length exceeds the fixed 2000 limit. While it is set,
		/// UI_specialInsert refuses to open and the special insert button is shown in its blocked
		/// state.
		/// </summary>
		private bool trackLengthIsOverHardLimit;
		/// <summary>
		/// True when the rounded length is at or below the coaster's MaxLength. A false value makes
		/// UI_ExitMode ask for confirmation and is passed to the validation button logic.
		/// </summary>
		private bool trackLengthIsUnderLimit;
		/// <summary>
		/// Snapshot of the coaster's excitement, intensity and nausea. It is taken at INITIALIZE
		/// and again on returning from a test run, and is passed next to the current values when
		/// the results screen is built.
		/// </summary>
		private int previousIntensityValue;
		private int previousExcitementValue;
		private int previousNauseaValue;

		/// <summary>
		/// Set while a node removal is locked out, so that repeated taps within half a second are
		/// ignored.
		/// </summary>
		private bool isRemovingNode = false;

		[SerializeField] private RectTransform coasterEditHUD;
		[SerializeField] private CoasterEditEINResultsView coasterEditEINResultsView;
		[SerializeField] private Text coasterLengthText;
		[SerializeField] private Text coasterLengthSeparatorText;
		[SerializeField] private Text maxCoasterLengthText;
		[SerializeField] private Text coasterLengthUnitsText;
		[SerializeField] private RectTransform infoUIPanel;
		[SerializeField] private CoasterEditButtonsPanel coasterEditorButtonsPanel;

		[SerializeField] private Text infoText;
		[SerializeField] private RectTransform heightUIPanel;
		[SerializeField] private RectTransform angleUIPanel;
		[SerializeField] private RectTransform positionUIPanel;

		[SerializeField] private RectTransform positionVisualHelpers;
		[SerializeField] private RectTransform heightVisualHelpers;
		[SerializeField] private RectTransform twistRotateVisualHelpers;

		[SerializeField] private Text heightLabelText;
		[SerializeField] private Text heightInfoText;
		[SerializeField] private Text unitsInfoText;

		[SerializeField] private Text angleInfoText;
		[SerializeField] private Text degreesLabelText;

		[SerializeField] private Text xLabelText;
		[SerializeField] private Text positionXCoordText;
		[SerializeField] private Text yLabelText;
		[SerializeField] private Text positionYCoordText;

		[SerializeField] private Text coasterHeight;

		[SerializeField] private Image headerBackground;
		[SerializeField] private Text headerText;

		[SerializeField] private CoasterTrackCompletionStatusUI coasterTrackCompletionStatusUI;

		/// <summary>
		/// One-shot flags for the two suggested-action hints. Only INITIALIZE clears them, so each
		/// hint can appear at most once per editing session.
		/// </summary>
		private bool hasShownIncompleteTrackSuggestedActionText = false;
		private bool hasShownCompleteTrackSuggestedActionText = false;

		[SerializeField] protected Color lightBlueHeaderTextColor;

		[SerializeField] protected Sprite lightBlueHeaderImage;
		[SerializeField] protected Sprite royalBlueHeaderImage;
		[SerializeField] protected Sprite orangeHeaderImage;
		[SerializeField] protected Sprite purpleHeaderImage;
		[SerializeField] protected Sprite legendaryHeaderImage;

		[SerializeField] protected Image blockMeshImage;
		[SerializeField] protected Image trackMeshImage;
		[SerializeField] protected Toggle trackToggleButton;

		[SerializeField] protected Toggle debugStatsToggle;

		[SerializeField] private Text suggestedActionText;

		/// <summary>
		/// Marker shown after a blueprint save. It is also set from enable2 by the run-test and
		/// save-popup commands.
		/// </summary>
		[SerializeField] private Image saveConfirmationMarker;
		[SerializeField] private GameObject SaveBlueprintButton;

        [SerializeField]
        private ChallengeWidget challengeWidget;

        /// <summary>
        /// Debug panel shown by UI_ShowDebugStatsWindow and filled by UI_ForceStatsRecalculation.
        /// </summary>
        private CoasterStatsDebugUI debugStatsWindow;

		/// <summary>
		/// The coaster being edited, assigned by INITIALIZE. Most handlers use it and its
		/// CoasterBrick without a null check, so they assume INITIALIZE has already run.
		/// </summary>
		[System.NonSerialized]
		public ParkEntity entity;

		/// <summary>
		/// The localized coaster name, cached by Initialize so that NODE_UNSELECTED can restore the
		/// header without looking it up again.
		/// </summary>
		string entityName;

		/// <summary>
		/// Localization key passed to ShowMessage after a direct blueprint save.
		/// </summary>
		string saveConfirmationMessage = "view__save_blueprint_popup__saved";

		////////////////////////////////////////////////////////////////////////
		// Methods
		////////////////////////////////////////////////////////////////////////

		public override void UpdateView( object data )
		{
			// Any payload that is not this command struct, including null, is ignored. Nothing
			// runs in that case, not even the track toggle refresh at the end.
			if ( ( data != null ) && ( data is CoasterBuildingViewCommandStruct ) )
			{
				CoasterBuildingViewCommandStruct info = ( CoasterBuildingViewCommandStruct )data;

				switch ( info.command )
				{
					// The order of these steps matters. The entity must be stored before
					// Initialize reads it. UpdateCoasterLengthStatus must run before
					// UpdateCoasterTrackCompletionUIElements, because the latter reads the two
					// length flags the former computes.
					case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
						hasShownIncompleteTrackSuggestedActionText = false;
						hasShownCompleteTrackSuggestedActionText = false;
						entity = info.parkEntity;
						Initialize();
						// Storing INITIALIZE here means UPDATE_INFO does nothing until a SHOW
						// command selects a panel.
						currentCommand = info.command;
						UpdateCoasterLengthStatus();
						InitializeMaxCoasterLengthText();
						InitializePreviousEINValue();

						ShowVisualHelpers( currentCommand );
						UpdateCoasterTrackCompletionUIElements( info.enable1 );

						if (SystemManager.IsPlayingMainPark()) {
							ChallengeManager.Instance.EditCoaster();
						}

						coasterEditHUD.gameObject.SetActive( true );
						coasterEditorButtonsPanel.SwitchUndoButtonEffect( false, true );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
						// The colour update is forced so that the newly shown panel takes the
						// current colour even when UpdateTextColor reports no change. For example,
						// the colour may have turned red while a different panel was being shown.
						UpdateHeightText( info.value1, info.maxReached, true );
						currentCommand = info.command;

						ChangeActivePanel( currentCommand );
						ShowVisualHelpers( currentCommand );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
						UpdateAngleText( info.value1, info.maxReached, true );
						currentCommand = info.command;

						ChangeActivePanel( currentCommand );
						ShowVisualHelpers( currentCommand );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
						UpdatePositionText( info.value1, info.value2 );
						currentCommand = info.command;

						ChangeActivePanel( currentCommand );
						ShowVisualHelpers( currentCommand );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
						ChangeActivePanel( info.command );
						coasterEditorButtonsPanel.ShowButtonsPanel();
						ShowVisualHelpers( info.command );
						break;

					// Values are routed by the last SHOW command, not by anything in the payload.
					// Height and position edits can change the track length, so they also refresh
					// the length readout; angle edits do not.
					case COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO:
						if ( currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO )
						{
							UpdateHeightText( info.value1, info.maxReached );
							UpdateCoasterLengthStatus();
						}

						else if ( currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO )
						{
							UpdateAngleText( info.value1, info.maxReached );
						}

						else if ( currentCommand == COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO )
						{
							UpdatePositionText( info.value1, info.value2 );
							UpdateCoasterLengthStatus();
						}

						break;

					case COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO:
						UpdateCoasterLengthStatus();
						break;

					// Gives focus back to this view before restoring the buttons, which reverses
					// the ViewLostFocus done when a sub-view opens.
					case COASTER_BUILDING_VIEW_COMMAND.OPEN_BUTTONS_PANEL:
						ViewGainedFocus();
						coasterEditorButtonsPanel.ShowButtonsPanel();
						break;

					case COASTER_BUILDING_VIEW_COMMAND.CLOSE_SUGGESTED_ACTION_TEXT:
						// Only hides the hint text. The one-shot flags stay set, so
						// OPEN_SUGGESTED_ACTION_TEXT will not show the same hint again.
						infoText.gameObject.SetActive( false );

						break;

					case COASTER_BUILDING_VIEW_COMMAND.OPEN_SUGGESTED_ACTION_TEXT:
						TryToOpenSuggestedActionText();
						break;

					case COASTER_BUILDING_VIEW_COMMAND.FIRST_NODE_SELECTED:
						// The first, middle and last node cases share the same header text and
						// differ only in which button layout the panel switches to.
						headerText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__title__node_selected" );
						coasterEditorButtonsPanel.ChangeToSelectedFirstNodeView( info.influenceType );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.NODE_SELECTED:
						headerText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__title__node_selected" );
						coasterEditorButtonsPanel.ChangeToSelectedNormalNodeView( info.influenceType, info.enable1 );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.LAST_NODE_SELECTED:
						headerText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__title__node_selected" );

						// Here enable1 carries the closed-track state, which selects the layout
						// for a closed loop.
						if ( info.enable1 )
						{
							coasterEditorButtonsPanel.ChangeToSelectedLastNodeClosedTrackView( info.influenceType );
						}

						else
						{
							coasterEditorButtonsPanel.ChangeToSelectedLastNodeView( info.influenceType );
						}

						break;

					case COASTER_BUILDING_VIEW_COMMAND.SPECIAL_NODE_SELECTED:
						// The header shows the piece's localized name, or an empty string if the
						// id has no data.
						headerText.text = GetSpecialtyPieceNameFromId( info.specialtyPieceId );

						coasterEditorButtonsPanel.ChangeToSelectedSpecialNodeView( info.enable1 );

						break;

					case COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED:
						// Restores the header to the cached coaster name and refreshes the
						// validation buttons. The refresh uses the live closed-track state but the
						// length flags from the last length update.
						headerText.text = entityName;

						coasterEditorButtonsPanel.ChangeToStationSelectedMode();

						UpdateCoasterTrackCompletionUIElements( info.enable1 );

						break;

					case COASTER_BUILDING_VIEW_COMMAND.SWITCH_INFLUENCE_TYPE:
						coasterEditorButtonsPanel.ShowEffectSizeButton( info.influenceType );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.UPDATE_RUN_TEST_STATS:
						// The marker is set first, and then the edit HUD is replaced by the
						// results screen.
						saveConfirmationMarker.enabled = info.enable2;
						UpdateAndShowRunTestModeView( info.coasterStats );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.RETURN_FROM_SAVE_POPUP:
						saveConfirmationMarker.enabled = info.enable2;
						break;

					case COASTER_BUILDING_VIEW_COMMAND.SWITCH_NODE_REMOVAL_BUTTONS_EFFECT:
						SwitchNodeRemovalButtonsEffect( info.selectionContext, info.removeContext );
						break;

					case COASTER_BUILDING_VIEW_COMMAND.REGISTER_UNDO_ACTION:
						coasterEditorButtonsPanel.SwitchUndoButtonEffect( true, false );
						break;

					default:
						break;
				}

				// Runs after every struct payload, including unknown commands, so the track toggle
				// follows the current number of coasters.
				ShowOrHideTrackToggleButton();
			}
		}

		/// <summary>
		/// Called only from INITIALIZE and needs entity to be set. It resets the header, the
		/// readout colour and the panels to the station-selected state.
		/// </summary>
		private void Initialize()
		{
			entityName = Localization.Instance.GetLocalizedString( entity.parkEntityData.locNameId );

			headerText.text = entityName;
			SetHeaderBackgroundColor( entity.parkEntityData.cardRarity );

			currentTextColor = Color.white;

			ChangeActivePanel( COASTER_BUILDING_VIEW_COMMAND.INITIALIZE );

			// The debug stats toggle is hidden again at every initialization.
			debugStatsToggle.gameObject.SetActive( false );
		}

        private void Awake() {
            // Outside the main park the challenge widget is hidden. The handlers that notify
            // ChallengeManager are also limited to the main park.
            if (!SystemManager.IsPlayingMainPark()) {
                challengeWidget.gameObject.SetActive(false);
            }
        }

		/// <summary>
		/// Each rarity picks a header sprite. Common, Rare, Epic and Legendary all use white
		/// outlined text. None and any unlisted value fall back to the light blue sprite with the
		/// configurable text colour and no outline.
		/// </summary>
		protected virtual void SetHeaderBackgroundColor( CardRarityEnum cardRarity )
		{
			switch ( cardRarity )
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
		}

		/// <summary>
		/// Each SHOW case turns on exactly one of the three sub-panels plus their container and
		/// hides the buttons. CLOSE_INFO_UI and INITIALIZE hide all four panels but restore the
		/// buttons differently: CLOSE_INFO_UI shows the buttons panel, while INITIALIZE switches it
		/// to station-selected mode. Other commands change nothing.
		/// </summary>
		private void ChangeActivePanel( COASTER_BUILDING_VIEW_COMMAND viewCommand )
		{
			switch ( viewCommand )
			{
				case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
					heightUIPanel.gameObject.SetActive( true );
					angleUIPanel.gameObject.SetActive( false );
					positionUIPanel.gameObject.SetActive( false );

					infoUIPanel.gameObject.SetActive( true );

					coasterEditorButtonsPanel.HideButtonsPanel();
					break;

				case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
					heightUIPanel.gameObject.SetActive( false );
					angleUIPanel.gameObject.SetActive( true );
					positionUIPanel.gameObject.SetActive( false );

					infoUIPanel.gameObject.SetActive( true );

					coasterEditorButtonsPanel.HideButtonsPanel();
					break;

				case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
					heightUIPanel.gameObject.SetActive( false );
					angleUIPanel.gameObject.SetActive( false );
					positionUIPanel.gameObject.SetActive( true );

					infoUIPanel.gameObject.SetActive( true );

					coasterEditorButtonsPanel.HideButtonsPanel();
					break;

				case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
					heightUIPanel.gameObject.SetActive( false );
					angleUIPanel.gameObject.SetActive( false );
					positionUIPanel.gameObject.SetActive( false );

					infoUIPanel.gameObject.SetActive( false );

					coasterEditorButtonsPanel.ShowButtonsPanel();

					break;

				case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
					heightUIPanel.gameObject.SetActive( false );
					angleUIPanel.gameObject.SetActive( false );
					positionUIPanel.gameObject.SetActive( false );

					infoUIPanel.gameObject.SetActive( false );

					coasterEditorButtonsPanel.ChangeToStationSelectedMode();

					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Each SHOW case only switches its own helper on and never turns the others off. All three
		/// helpers are cleared together only by INITIALIZE or CLOSE_INFO_UI.
		/// </summary>
		private void ShowVisualHelpers( COASTER_BUILDING_VIEW_COMMAND viewCommand )
		{
			switch ( viewCommand )
			{
				case COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO:
					heightVisualHelpers.gameObject.SetActive( true );
					break;

				case COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO:
					twistRotateVisualHelpers.gameObject.SetActive( true );
					break;

				case COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO:
					positionVisualHelpers.gameObject.SetActive( true );
					break;

				case COASTER_BUILDING_VIEW_COMMAND.INITIALIZE:
				case COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI:
					positionVisualHelpers.gameObject.SetActive( false );
					heightVisualHelpers.gameObject.SetActive( false );
					twistRotateVisualHelpers.gameObject.SetActive( false );
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Returns true only when the colour actually changes. Starting from white, a first call
		/// with maxReached true turns it red and returns true. A second true call returns false,
		/// and a later false call turns it back to white and returns true. Any colour other than
		/// white or red is left unchanged.
		/// </summary>
		private bool UpdateTextColor( bool maxReached )
		{
			if ( ( maxReached ) && ( currentTextColor == Color.white ) )
			{
				currentTextColor = Color.red;
				return true;
			}

			if ( ( !maxReached ) && ( currentTextColor == Color.red ) )
			{
				currentTextColor = Color.white;
				return true;
			}

			return false;
		}

		private void UpdateHeightText( int value, int maxReached, bool forceUpdateColor = false )
		{
			// Labels are recoloured only on a colour change or a forced update, while the number
			// itself is rewritten on every call.
			if ( UpdateTextColor( maxReached != 0 ) || forceUpdateColor )
			{
				heightInfoText.color = currentTextColor;
				heightLabelText.color = currentTextColor;
				unitsInfoText.color = currentTextColor;
			}

			heightInfoText.text = value.ToString();
		}

		private void UpdateAngleText( int value, int maxReached, bool forceUpdateColor = false )
		{
			if ( UpdateTextColor( maxReached != 0 ) || forceUpdateColor )
			{
				angleInfoText.color = currentTextColor;
				degreesLabelText.color = currentTextColor;
			}

			angleInfoText.text = value.ToString();
		}

		/// <summary>
		/// The position readout has no limit colouring and always shows both coordinates as plain
		/// integers.
		/// </summary>
		private void UpdatePositionText( int xValue, int yValue )
		{
			positionXCoordText.text = xValue.ToString();
			positionYCoordText.text = yValue.ToString();
		}

		private void InitializeMaxCoasterLengthText()
		{
			// Uses the same number formatter as the current length so that both sides of the
			// length readout match.
			maxCoasterLengthText.text = Localization.Instance.StringFormatGameCurrency( entity.construction.GetBrick<CoasterBrick>().MaxLength, false );
		}

		/// <summary>
		/// Read from the brick at the moment of the call, so it records the values that the next
		/// test run's results are shown against.
		/// </summary>
		private void InitializePreviousEINValue()
		{
			CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();

			previousExcitementValue = brick.Excitement;
			previousIntensityValue = brick.Intensity;
			previousNauseaValue = brick.Nausea;
		}

		/// <summary>
		/// Rounds the spline length up and compares it with two limits. For example, 1200.3 becomes
		/// 1201. Against a MaxLength of 1200 this flashes the readout, highlights the track in red
		/// and clears trackLengthIsUnderLimit. The 2000 hard limit is not reached, so special
		/// inserts stay available.
		/// </summary>
		private void UpdateCoasterLengthStatus()
		{
			int spLength = Mathf.CeilToInt( entity.SplineComp.CalculateLength() );

			coasterLengthText.text = Localization.Instance.StringFormatGameCurrency( spLength, false );

			// The hard limit is a fixed 2000, independent of the coaster's own MaxLength.
			trackLengthIsOverHardLimit = ( spLength > 2000 );
			coasterEditorButtonsPanel.UpdateSpecialInsertVisualState( trackLengthIsOverHardLimit );

			// The comparison is strict, so a length exactly equal to MaxLength counts as within
			// the limit.
			if ( spLength > entity.construction.GetBrick<CoasterBrick>().MaxLength )
			{
				trackLengthIsUnderLimit = false;

				coasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
				maxCoasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
				coasterLengthSeparatorText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
				coasterLengthUnitsText.gameObject.GetComponent<FlashingAnimationUIText>().StartHighlightAnimation();
				entity.construction.GetBrick<BasicBrick>().StartRedCoasterTrackHighlightAnimation();

				// The tutorial event is dispatched on every update, with true or false for the
				// current state, not only when the state changes.
				EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "CoasterTooLongCoaster", true );
			}

			else
			{
				trackLengthIsUnderLimit = true;

				coasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
				maxCoasterLengthText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
				coasterLengthSeparatorText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
				coasterLengthUnitsText.gameObject.GetComponent<FlashingAnimationUIText>().StopHighlightAnimation();
				entity.construction.GetBrick<BasicBrick>().StopRedCoasterTrackHighlightAnimation();

				EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "CoasterTooLongCoaster", false );
			}
		}

		private void UpdateCoasterTrackCompletionStatusUI( bool trackIsClosed )
		{
			coasterTrackCompletionStatusUI.UpdateStatus( trackIsClosed );
		}

		private void UpdateCoasterTrackCompletionUIElements( bool hasBeenModified )
		{
			// The closed state is read live from the spline, while the length flags are whatever
			// UpdateCoasterLengthStatus last computed.
			bool trackIsClosed = entity.SplineComp.isClosed;

			UpdateCoasterTrackCompletionStatusUI( trackIsClosed );

			coasterEditorButtonsPanel.UpdateValidationButtonsVisibility( trackIsClosed, trackLengthIsUnderLimit, hasBeenModified );
			coasterEditorButtonsPanel.UpdateSpecialInsertVisualState( trackLengthIsOverHardLimit );
		}

		private void ShowIncompleteTrackSuggestedActionText()
		{
			// One-shot: after the first display it does nothing until INITIALIZE clears the flag.
			if ( !hasShownIncompleteTrackSuggestedActionText )
			{
				infoText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__text__incomplete_track" );
				infoText.gameObject.SetActive( true );
				hasShownIncompleteTrackSuggestedActionText = true;
			}
		}

		private void ShowCompleteTrackSuggestedActionText()
		{
			if ( !hasShownIncompleteTrackSuggestedActionText )
			{
				infoText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__text__complete_track" );
				infoText.gameObject.SetActive( true );
				hasShownCompleteTrackSuggestedActionText = true;
			}
		}

		/// <summary>
		/// Chooses the hint from the spline's closed state. Each of the two hints is shown at most
		/// once per session, and its flag is set before the text appears.
		/// </summary>
		private void TryToOpenSuggestedActionText()
		{
			SplineComputer spCom = entity.SplineComp;

			if ( spCom.isClosed && !hasShownCompleteTrackSuggestedActionText )
			{
				hasShownCompleteTrackSuggestedActionText = true;
				infoText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__text__complete_track" );
				infoText.gameObject.SetActive( true );
			}

			else if ( !spCom.isClosed && !hasShownIncompleteTrackSuggestedActionText )
			{
				hasShownIncompleteTrackSuggestedActionText = true;
				infoText.text = Localization.Instance.GetLocalizedString( "view__coaster_builder__text__incomplete_track" );
				infoText.gameObject.SetActive( true );
			}
		}

		private void UpdateAndShowRunTestModeView( Train.TrackLayoutParameters coasterStats )
		{
			// The inversion count is taken from the brick when this runs, while length, speed,
			// drops and similar stats come from the passed test-run parameters.
			CoasterBrick coasterBrick = entity.construction.GetBrick<CoasterBrick>();
			int inversions = coasterBrick.GetNumberOfInversions();
			CoasterEditEINResultsView.CoasterEditEINResultsInfo coasterEINInfo = new CoasterEditEINResultsView.CoasterEditEINResultsInfo(
					coasterBrick.baseCoasterData,
					coasterBrick.ExcitementSpecialInsertBonus,
					coasterBrick.IntensitySpecialInsertBonus,
					coasterBrick.NauseaSpecialInsertBonus,
					Mathf.CeilToInt( coasterStats.length ),
					coasterStats.duration,
					coasterStats.averageSpeed,
					coasterStats.averageBanking,
					coasterStats.drops,
					coasterStats.airTime,
					inversions,
					coasterStats.averageHeight,
					coasterBrick.MaxCapacity,
					coasterBrick.Excitement,
					coasterBrick.Intensity,
					coasterBrick.Nausea,
					previousExcitementValue,
					previousIntensityValue,
					previousNauseaValue );

			// Swaps the edit HUD for the results screen. UI_EINResultsEditButton reverses this.
			coasterEditHUD.gameObject.SetActive( false );

			coasterEditEINResultsView.gameObject.SetActive( true );

			// The save blueprint button is hidden while playing a scenario.
			SaveBlueprintButton.SetActive( !SystemManager.IsPlayingScenario() );

			coasterEditEINResultsView.ShowResults( coasterEINInfo );

			SoundManager.Instance.PlaySoundFX( SoundManager.Instance.SoundBank.CoasterResult );
		}

		/// <summary>
		/// Exits at once only when the track is closed and within MaxLength. Otherwise it shows a
		/// warning dialog whose accept button performs the same exit.
		/// </summary>
		public void UI_ExitMode()
		{
			bool trackIsClosed = entity.SplineComp.isClosed;

			if( !trackIsClosed || !trackLengthIsUnderLimit )
	        {
				GameDialog treeRemovalDialog;

				// When the track is both open and too long, the open-track message takes
				// precedence.
				if( !trackIsClosed )
				{
					treeRemovalDialog = new GameDialog( Localization.Instance.GetLocalizedString( "view__coaster_builder__dialog__incomplete_track__body" ) );

					treeRemovalDialog.title = Localization.Instance.GetLocalizedString( "view__coaster_builder__dialog__header__incomplete_track__title" );
				}

				else
				{
					treeRemovalDialog = new GameDialog( Localization.Instance.GetLocalizedString( "view__coaster_builder__dialog__long_track__body" ) );

					treeRemovalDialog.title = Localization.Instance.GetLocalizedString( "view__coaster_builder__dialog__header__long_track__title" );
				}

				// Both dialog variants use the same accept button text.
				treeRemovalDialog.acceptButtonString = Localization.Instance.GetLocalizedString( "view__coaster_builder__dialog__incomplete_track__button_confirmation" );

				treeRemovalDialog.acceptButtonCallback = ExitBuilderModeButtonPressed;
				treeRemovalDialog.acceptButtonCallbackData = null;

				ViewManager.Instance.AddView( ViewEnum.Dialog, treeRemovalDialog );
	        }

	        else
	        {
				ExitBuilderModeButtonPressed( null );
	        }
		}

		public void UI_UndoLastAction()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.UndoLastAction );
			// After the undo event is handled, the undo button stays active only while UndoManager
			// still holds actions.
			coasterEditorButtonsPanel.SwitchUndoButtonEffect( UndoManager.GetNumberOfActions() > 0, false );
		}

		/// <summary>
		/// Switches to test-run mode. The results arrive later through
		/// UpdateCoasterStatsInRunTestView.
		/// </summary>
		public void UI_RunTest()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode );
			EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "CoasterTestCoaster", 1 );
		}

		/// <summary>
		/// The icon is flipped locally after dispatching, so it only stays in sync if every toggle
		/// goes through this method; the same holds for the track mesh toggle below.
		/// </summary>
		public void UI_ToggleBlockMeshes()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.ToggleBlockMeshes );
			blockMeshImage.enabled = !blockMeshImage.enabled;
		}

		public void UI_ToggleTrackMeshes()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.ToggleTrackMeshes );
			trackMeshImage.enabled = !trackMeshImage.enabled;
		}

		public void UI_EINResultsValidateButton()
		{
			ValidateButtonPressed();
		}

		/// <summary>
		/// Returning from the results screen takes a fresh excitement, intensity and nausea
		/// snapshot, so the next test is compared against the values just shown.
		/// </summary>
		public void UI_EINResultsEditButton()
		{
			if (SystemManager.IsPlayingMainPark()) {
				ChallengeManager.Instance.EditCoaster();
			}
			coasterEditEINResultsView.CloseResultsScreen();
			coasterEditEINResultsView.gameObject.SetActive( false );

			InitializePreviousEINValue();

			coasterEditHUD.gameObject.SetActive( true );

			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode );
		}


		/// <summary>
		/// The data argument is ignored; it exists so the method fits the dialog's accept callback.
		/// The exit event is dispatched before the view is removed.
		/// </summary>
		private void ExitBuilderModeButtonPressed( object data )
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.ExitCoasterBuilder );

			CloseView();

			EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "CoasterExitCoaster", 1 );
		}

		/// <summary>
		/// Closes the results screen and leaves the editor from test-run mode. In the main park it
		/// also sends tutorial events.
		/// </summary>
		public void ValidateButtonPressed( bool isClaiming = false )
		{
			coasterEditEINResultsView.CloseResultsScreen();
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode );

			CloseView();
			if (SystemManager.IsPlayingMainPark()) {
				EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "CoasterValidateCoaster", 1 );
				// Passing isClaiming true suppresses the claimable-challenge tutorial even when
				// the current challenge is resolved.
				if (!isClaiming && ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved) {
					EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "ValidateClaimableChallenge" );
				}
			}
		}

		/// <summary>
		/// Ignores presses while locked. For example, taps at 0.0 s and 0.3 s remove only one node,
		/// while a tap at 0.6 s is accepted again.
		/// </summary>
		public void UI_removeNode()
		{
			if ( isRemovingNode )
				return;

			isRemovingNode = true;

			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.RemoveNode );

			// The length readout is refreshed right after the removal event is dispatched.
			UpdateCoasterLengthStatus();

			CoroutineRunner.RunCoroutine( ResetRemoveNodeFlag() );
		}

		/// <summary>
		/// Releases the lock after the cached half-second wait.
		/// </summary>
		IEnumerator ResetRemoveNodeFlag()
		{
			yield return waitForSecondInstance;

			isRemovingNode = false;
		}

		public void UI_specialInsert()
		{
			// Past the 2000 hard limit, a warning is shown and the insert menu never opens.
			if ( trackLengthIsOverHardLimit )
			{
				CoasterEditor.ShowCoasterEditorMaxLengthWarningMessage();
				return;
			}

			// Focus is given up and the node widgets are turned off while the selection view is
			// open. OPEN_BUTTONS_PANEL restores focus later.
			ViewLostFocus();

			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.OpenSpecialInsertSelectionView );

			coasterEditorButtonsPanel.HideButtonsPanel();
			infoText.gameObject.SetActive( false );

			CoasterNodeEditorView.TurnOffNodeWidgets();
		}

		public void UI_specialMirror()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.MirrorSpecialPiece );

			// The length is measured one frame after the mirror event rather than in the same
			// call.
			CoroutineRunner.RunCoroutine( DelayLengthStatusUpdate() );
		}

		IEnumerator DelayLengthStatusUpdate()
		{
			yield return null;

			UpdateCoasterLengthStatus();
		}

		public void UI_RemoveSpecialInsert()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.RemoveSpecialInsert );
			// Returns the buttons to station-selected mode and re-measures the track without the
			// removed piece.
			coasterEditorButtonsPanel.ChangeToStationSelectedMode();
			UpdateCoasterLengthStatus();
		}

		public void UI_ToggleEffectSize()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.ToggleInfluenceType );
		}

		public void UI_UnselectNode()
		{
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.UnselectNode );
		}

		public void UI_TrainModifier()
		{
			// Unlike the special insert path, this deactivates the whole buttons panel object
			// instead of calling HideButtonsPanel; the station modifier below does the same.
			ViewLostFocus();
			infoText.gameObject.SetActive( false );
			coasterEditorButtonsPanel.gameObject.SetActive( false );
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView );
		}

		public void UI_StationModifier()
		{
			ViewLostFocus();
			infoText.gameObject.SetActive( false );
			coasterEditorButtonsPanel.gameObject.SetActive( false );
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.OpenStationModifierSelectionView );
		}

		public void UI_SaveButtonPressed()
		{
			// When the coaster already has a stored blueprint, the save popup opens with this view
			// as its owner. Otherwise the blueprint is saved at once, the custom recipe for its
			// coaster type is recomputed, and a timed confirmation is shown.
			if ( SaveManager.CheckCustomCoasterBlueprintExistence( entity ) )
			{
				coasterEditEINResultsView.UI_CloseEINResultsMoreInfoButton();
				ViewLostFocus();

				SaveBlueprintPopupView.BlueprintSavingInfo saveBlueprintParameters = new SaveBlueprintPopupView.BlueprintSavingInfo();
				saveBlueprintParameters.coasterEntity = entity;
				saveBlueprintParameters.inCoasterEditor = true;
				saveBlueprintParameters.coasterView = this;

				ViewManager.Instance.AddView( ViewEnum.SaveBlueprintPopup, saveBlueprintParameters );
			}
			else
			{
				SaveManager.SaveCoasterBlueprint( entity );
				BlueprintCoasterData.ComputeCustomRecipe( entity.parkEntityData.GetCoasterType() );
				ShowMessage( saveConfirmationMessage );
				saveConfirmationMarker.enabled = true;
			}
		}

		/// <summary>
		/// Nothing is deleted until the player accepts the dialog. Accepting calls
		/// DoDeleteCoasterTracks, which dispatches the delete event with the entity.
		/// </summary>
		public void UI_DeleteCoasterTracks()
		{
			var localizationComponent = Localization.Instance;

			GameDialog confirmationDialog = new GameDialog( localizationComponent.GetLocalizedString( DELETE_COASTER_TRACKS_MESSAGE_ID ) );
			confirmationDialog.title = localizationComponent.GetLocalizedString( DELETE_COASTER_TRACKS_TITLE_ID );
			confirmationDialog.acceptButtonString = localizationComponent.GetLocalizedString( ParkConstants.LocalizationKeyYes );
			confirmationDialog.acceptButtonCallback = DoDeleteCoasterTracks;
			confirmationDialog.closeButtonEnabled = true;
			ViewManager.Instance.AddView( ViewEnum.Dialog, confirmationDialog );
		}

		/// <summary>
		/// The data argument is unused; it matches the dialog callback signature.
		/// </summary>
		private void DoDeleteCoasterTracks( object data = null )
		{ 
			EventSystem.Dispatch<CoasterBuildingEvent>( CoasterBuildingEvent.DeleteTrack, entity ); 
		}

		/// <summary>
		/// Shows the localized text and starts a coroutine that clears it after messageDuration.
		/// </summary>
		private void ShowMessage( string token )
		{
			suggestedActionText.text = Localization.Instance.GetLocalizedString( token );
			suggestedActionText.enabled = true;

			CoroutineRunner.RunCoroutine( HideMessage() );
		}

		IEnumerator HideMessage()
		{
			yield return messageDuration;

			suggestedActionText.text = string.Empty;
			suggestedActionText.enabled = false;
		}

        public void UI_ShowDebugStatsWindow()
        {
            // Mirrors the toggle's current state onto the debug window.
            debugStatsWindow.gameObject.SetActive(debugStatsToggle.isOn);
        }

        public void UI_FlattenTrack()
        {
            EventSystem.Dispatch<CoasterBuildingEvent>(CoasterBuildingEvent.FlattenTrack);
        }


        /// <summary>
        /// Runs one sweep with the first train of the brick, so at least one train must exist. It
        /// feeds the resulting stats back into the brick before showing its layout bonuses.
        /// </summary>
        public void UI_ForceStatsRecalculation()
		{
			CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();

			Train.TrackLayoutParameters coasterStats = brick.TrainObjects[0].SweepCoasterOnce(entity);

			brick.ComputeLayoutDependantStats(coasterStats);

			debugStatsWindow.UpdateStats( coasterStats, brick.ExcitementLayoutBonus, brick.IntensityLayoutBonus, brick.NauseaLayoutBonus );
		}

		private void CloseView()
		{
			// Removes this view through ViewManager using its own id, which in turn runs
			// TransitionOut.
			ViewManager.Instance.RemoveView( viewID );
		}

		private void ShowOrHideTrackToggleButton()
		{
			// The track toggle appears only when the park has more than one build-your-own
			// coaster. It is hidden for a null list, an empty list or a single coaster.
			List<ParkEntity> coasterList = ParkManager.currentPark.GetAllBYOCoasters();

			if ( coasterList != null && coasterList.Count > 1 )
			{
				trackToggleButton.gameObject.SetActive( true );
			}
			else
			{
				trackToggleButton.gameObject.SetActive( false );
			}
		}



		////////////////////////////////////////////////////////////////////////

		public override void TransitionIn( ViewTransitionComplete onInComplete )
		{
			// Publishes this instance through the static field for the lifetime of the view;
			// TransitionOut clears it.
			coasterBuildingView = this;

			MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>( ViewEnum.MainHUD );
			// The main HUD gives up focus while the editor is open and regains it in
			// TransitionOut.
			mainHUDView.ViewLostFocus();
			SoundManager.Instance.PlaySoundFX( SoundManager.Instance.SoundBank.PopupOpen );
			// Asks trains to pause; TransitionOut dispatches the matching resume.
			EventSystem.Dispatch<CampaignBoostEvents>( CampaignBoostEvents.OnTrainShouldPause, null );

		    base.TransitionIn( onInComplete );

			MemoryCleaner.CleanMemory();

			// The SetCoaster tutorial is dispatched only when sequence 8002 is completed and
			// neither 80022 nor 8003 is.
			if ( TutorialManager.Instance.IsSequenceCompleted( 8002 ) && !TutorialManager.Instance.IsSequenceCompleted( 80022 ) &&	!TutorialManager.Instance.IsSequenceCompleted( 8003 ) )
			{
				EventSystem.Dispatch<TutorialEvent>( TutorialEvent.Tutorial, "SetCoaster" );
			}
		}

		public override void TransitionOut( ViewTransitionComplete onOutComplete )
		{			
			// Stops the red over-length highlight so it does not outlive the editor. This is
			// skipped if no entity was ever assigned.
			if ( entity != null )
			{
				entity.construction.GetBrick<BasicBrick>().StopRedCoasterTrackHighlightAnimation();
			}

			coasterBuildingView = null;

			MemoryCleaner.CleanMemory();

			MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>( ViewEnum.MainHUD );
			mainHUDView.ViewGainedFocus();
			SoundManager.Instance.PlaySoundFX( SoundManager.Instance.SoundBank.PopupClose );
			EventSystem.Dispatch<CampaignBoostEvents>( CampaignBoostEvents.OnTrainShouldResume, null );

			base.TransitionOut( onOutComplete );
		}

		public override void OnBackButtonPressedCallBack()
		{
			// The base handling runs first, then the view-specific behaviour.
			base.OnBackButtonPressedCallBack();

			BackButtonPressed();
		}

		private void BackButtonPressed()
		{
			// While the results screen is open, back returns to editing. Otherwise it tries, in
			// order, to unselect the node, start a test run or exit, using whichever the buttons
			// panel currently allows first.
			if( coasterEditEINResultsView.gameObject.activeSelf )
			{
				UI_EINResultsEditButton();
			}

			else
			{
				if ( coasterEditorButtonsPanel.CanUnselectNode )
				{
					UI_UnselectNode();
				}

				else if ( coasterEditorButtonsPanel.CanRunTestMode )
				{
					UI_RunTest();
				}

				else if ( coasterEditorButtonsPanel.CanExitMode )
				{
					UI_ExitMode();
				}
			}
		}

		/// <summary>
		/// Returns the localized name of the piece, or an empty string when the database has no
		/// entry for the id.
		/// </summary>
		private string GetSpecialtyPieceNameFromId( string specialtyPieceId )
		{
			CoasterSpecialInsertData csid = CardDatabase.GetSpecialtyPieceData( specialtyPieceId );

			if ( csid != null )
			{
				return Localization.Instance.GetLocalizedString( csid.locNameId );
			}

			return string.Empty;
		}

		/// <summary>
		/// Public passthrough, also reached through the SWITCH_NODE_REMOVAL_BUTTONS_EFFECT command.
		/// </summary>
		public void SwitchNodeRemovalButtonsEffect( NodeSelectionContext selectionContext, RemoveLastContext removeContext )
		{
			coasterEditorButtonsPanel.SwitchRemoveNodeButtonsEffect( selectionContext, removeContext );
		}

		////////////////////////////////////////////////////////////////////////

		public static Color GetViewTintingColor()
		{
			// Returns the static blue defined at the top of the class.
			return BLUE;
		}

		public static void OpenButtonsPanel()
		{
			// Like every static helper below, this does nothing unless the view is active, so
			// callers can use it at any time without checking.
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.OPEN_BUTTONS_PANEL;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void SwitchNodeRemovalButtonsEffectEvent( NodeSelectionContext selectionContext, RemoveLastContext removeContext )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.SWITCH_NODE_REMOVAL_BUTTONS_EFFECT;
				info.selectionContext = selectionContext;
				info.removeContext = removeContext;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void CloseInfoView()
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.CLOSE_INFO_UI;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void CloseSuggestedActionText()
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.CLOSE_SUGGESTED_ACTION_TEXT;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void OpenSuggestedActionText()
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.OPEN_SUGGESTED_ACTION_TEXT;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		/// <summary>
		/// Sends UPDATE_INFO with maxReached left at zero. The handler treats value1 and value2
		/// according to the last SHOW command, not according to this method's name.
		/// </summary>
		public static void UpdateInfoUIPositionText( int xPosition, int yPosition )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
				info.value1 = xPosition;
				info.value2 = yPosition;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateViewFirstNodeSelected( CoasterSuperNode.InfluenceType influenceType )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.FIRST_NODE_SELECTED;
				info.influenceType = influenceType;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateViewNodeSelected( CoasterSuperNode.InfluenceType influenceType, bool enable )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.NODE_SELECTED;
				info.influenceType = influenceType;
				info.enable1 = enable;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateViewLastNodeSelected( CoasterSuperNode.InfluenceType influenceType, bool trackClosed )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.LAST_NODE_SELECTED;
				info.influenceType = influenceType;
				// The closed-track state travels in enable1 and selects the closed-loop button
				// layout.
				info.enable1 = trackClosed;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateViewSpecialNodeSelected( CoasterSuperNode.InfluenceType influenceType, string specialtyPieceId, bool isMirroreable )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.SPECIAL_NODE_SELECTED;
				info.influenceType = influenceType;
				info.specialtyPieceId = specialtyPieceId;
				// The mirrorable state travels in enable1; the influence type is set but the
				// SPECIAL_NODE_SELECTED handler does not read it.
				info.enable1 = isMirroreable;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateViewUnselectedNode( CoasterSuperNode.InfluenceType influenceType, bool hasBeenModified )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED;
				info.influenceType = influenceType;
				// hasBeenModified travels in enable1 and feeds the validation button visibility.
				info.enable1 = hasBeenModified;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void OpenSpecialInsertsMenu()
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				// Sends NODE_UNSELECTED with the default influence type and enable1 false. The
				// header is reset to the coaster name, and the validation buttons are refreshed as
				// if the track were unmodified.
				info.command = COASTER_BUILDING_VIEW_COMMAND.NODE_UNSELECTED;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateInfluenceTypeButtons( CoasterSuperNode.InfluenceType influenceType )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.SWITCH_INFLUENCE_TYPE;
				info.influenceType = influenceType;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}

		public static void UpdateCoasterStatsInRunTestView( Train.TrackLayoutParameters coasterStats )
		{
			if ( ViewManager.Instance.IsActiveView( ViewEnum.Coasterbuildingview ) )
			{
				CoasterBuildingViewCommandStruct info = new CoasterBuildingViewCommandStruct();
				info.command = COASTER_BUILDING_VIEW_COMMAND.UPDATE_RUN_TEST_STATS;
				// enable2 is left false here, so the save confirmation marker is hidden when the
				// results screen opens.
				info.coasterStats = coasterStats;

				ViewManager.Instance.UpdateView( ViewEnum.Coasterbuildingview, info );
			}
		}
	}
}
