/*
 * Debug panel for a heatmap simulation, with value labels and two buttons. Both buttons start
 * disabled in Awake, and pressing either one disables both again; nothing here re-enables them.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using UnityEngine;
using UnityEngine.UI;

public class HeatmapsDebugSim : MonoBehaviour
{
	// Widgets
	[SerializeField]
	private Text currentSatisfactionValue;
	[SerializeField]
	private Text newPeepsInRoundValue;
	[SerializeField]
	private Text totalPeepsInParkValue;
	[SerializeField]
	private Text totalPeepsThatLeftValue;
	[SerializeField]
	private Text timeElapsedValue;
	[SerializeField]
	private Text roundNumberValue;

	[SerializeField]
	private Button nextRoundButton;
	[SerializeField]
	private Button finishButton;

	public void Awake()
	{
		// Disable first time
		nextRoundButton.interactable = false;
		finishButton.interactable = false;
	}

	public void UI_NextRoundButtonPressed()
	{
		nextRoundButton.interactable = false;
		finishButton.interactable = false;
	}

	public void UI_FinishButtonPressed()
	{
		nextRoundButton.interactable = false;
		finishButton.interactable = false;
	}
}
