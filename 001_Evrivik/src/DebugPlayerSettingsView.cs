/*
 * Debug panel view holding inspector-assigned references to labels and input fields for player
 * level, soft and hard currency and a seasonal value, plus toggles for debug options and a
 * date-time input field. The exit callback closes the panel by asking the shared ViewManager to
 * remove the view registered under DebugPlayerSettingsView.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

public class DebugPlayerSettingsView : BaseView
{
	private UserSettingsData userSettings;

	/// <summary>
	/// SerializeField lets Unity assign these private references from the scene or prefab; nothing
	/// in this class sets them, so any that are left unassigned stay null.
	/// </summary>
	[SerializeField]
	private Text currentLevelText;
	[SerializeField]
	private InputField newLevelInputField;

	[SerializeField]
	private Text currentSoftCurrencyText;
	[SerializeField]
	private InputField newSoftCurrencyInputField;

	[SerializeField]
	private Text currentHardCurrencyText;
	[SerializeField]
	private InputField newHardCurrencyInputField;

	[SerializeField]
	private Text currentSeasonalText;
	[SerializeField]
	private InputField newSeasonalInputField;



	[SerializeField]
	private Toggle debugPerformanceToggle;
	[SerializeField]
	private Toggle debugNamesToggle;
	[SerializeField]
	private Toggle debugGPUInstancingToggle;
	[SerializeField]
	private InputField nextDateTime;
	[SerializeField]
	private Text quote;
	[SerializeField]
	private Toggle ownAllCardsToggle;
	[SerializeField]
	private Toggle localSavesToggle;
	[SerializeField]
	private Toggle dbFromServerToggle;
	[SerializeField]
	private Toggle saveIconToggle;

	// 1. called in the beginning
	private void Start()
	{
		
	}

	// ---------------------------------------------- INPUT FIELDS AND LABELS UPDATE --------------------------------------
	private void UpdatePlayerLevelText()
	{
		
	}

	private void UpdateSoftCurrencyAmountText()
	{
		
	}

	private void UpdateHardCurrencyAmountText()
	{
		
	}

	private void UpdateSeasonalText()
	{
		
	}

	private void UpdateAllToggles()
	{
		
	}

	// --------------------------------------------CALLBACKS FROM UI ELEMENTS ---------------------------
	public void UI_PlayerLevelInputChange()
	{
		
	}

	public void UI_SoftCurrencyInputChange()
	{
		
	}

	public void UI_HardCurrencyInputChange()
	{
		
	}

	public void UI_SeasonalInputChange()
	{
		
	}

	public void UI_SeasonalRemoveButton()
	{
		
	}

	public void UI_ExitButton()
	{
		// Removal is keyed by the generated ViewEnum value rather than by this instance.
		ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.DebugPlayerSettingsView);
	}

	public void UI_ConsoleLogButton()
	{
		
	}

	public void UI_NextDateTimeInputChange()
	{
		
	}
	public void UI_NextDateTimeInputChangePlus()
	{
		
	}


}
