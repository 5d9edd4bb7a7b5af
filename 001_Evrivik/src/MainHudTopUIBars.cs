/*
 * Drives the HUD's top row of bars: park value, peep count, satisfaction, four currency bars, the
 * settings button with its badge, and the player level. Each Update method reads the current value
 * from a game singleton (SimulationManager, Wallet or ParkManager), compares it with the last
 * value it showed, and rewrites the text only when the value changed or the caller forces it. Peep
 * count and satisfaction can jump straight to the new value or count toward it one unit per step
 * in coroutines started on CoroutineRunner. Those coroutines raise achievement and objective
 * events for every value they show. Which bars are visible depends on whether the player is in the
 * water park, the main park or the park hub, and a fame count-up in the main park briefly shows
 * the fame bar in place of the soft-currency bar.
 */
using System.Collections;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.UI;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;

/// <summary>
/// Contains all references main hud top UI bars (top row of information)
/// This component is reusable and can be added to other views just like the main hud
/// </summary>
public class MainHudTopUIBars : MonoBehaviour {
	//==================================================================================================================
	// CONSTANTS
	//==================================================================================================================

	private const int InvalidAmount = 0;

	//==================================================================================================================
	// MEMBERS
	//==================================================================================================================

	[SerializeField]
	private PlayerLevel playerLevel;

	/// <summary>
	/// Read by GetPlayerLevelDestinationPositionVFX, which returns Vector3.zero when this is left
	/// unassigned.
	/// </summary>
	[SerializeField]
	private Transform playerLevelDestinationPositionVFX;

	/// <summary>
	/// Shown or hidden together with the info bars. In ShowAllInfoBars its visibility follows the
	/// same buttonEnabled flag as the add-resource buttons.
	/// </summary>
	[SerializeField]
	private Button settingsButton;

	/// <summary>
	/// SetSettingsRedBadge writes the count into this text and shows or hides its parent object,
	/// which acts as the badge.
	/// </summary>
	[SerializeField]
	private Text settingsRedBadgeText;

	//Info Bars

	[Space]

	[SerializeField]
	private HorizontalLayoutGroup horizontalLayoutGroup;

	[Space]

	[SerializeField]
	private MainHudInfoBar parkValueInfoBar;

	[SerializeField]
	private MainHudInfoBar peepsInfoBar;

	[SerializeField]
	private MainHudInfoBar satisfactionInfoBar;

	[SerializeField]
	private MainHudInfoBar softResourcesInfoBar;

	[SerializeField]
	private MainHudInfoBar hardResourcesInfoBar;

	/// <summary>
	/// Shown by ShowAllInfoBars only once MainHUDView.hasReceivedFirstHeart is set, and by
	/// ShowOnlyResourcesInfoBars only when the caller also asks for hearts.
	/// </summary>
	[SerializeField]
	private MainHudInfoBar heartResourcesInfoBar;

	/// <summary>
	/// Shown in place of the soft-currency bar in the water park. ControlFameCurrencyLerp also
	/// swaps it in for the soft bar while a main-park fame count-up runs.
	/// </summary>
	[SerializeField]
	private MainHudInfoBar fameResourcesInfoBar;

	//Heart Currency

	private Vector3? heartCurrencyOriginalScale = null;
	private IEnumerator UpdateHeartCurrencyAndAnimateCoroutine;
	private IEnumerator HeartCurrencyAnimationCoroutine;
	private bool shouldInterruptHeartCurrencyAnimationCoroutine;

	[Space]

	//Add resource buttons

	[SerializeField]
	private GameObject softResourcesAddButton;

	/// <summary>
	/// The four add-resource buttons are always switched together by EnableResourcesAddButton.
	/// </summary>
	[SerializeField]
	private GameObject hardResourcesAddButton;

	[SerializeField]
	private GameObject fameResourcesAddButton;

	[SerializeField]
	private GameObject heartResourcesAddButton;

	//Current values

	private int previousPeepsAmount = -1;
	/// <summary>
	/// Target peep count, while previousPeepsAmount is the count on screen during a count-up. Both
	/// start at -1 to mean "not read yet", so the first update copies the target into
	/// previousPeepsAmount and nothing counts up from -1.
	/// </summary>
	private int peepsAmount = -1;
	/// <summary>
	/// Shared by every count-up step. Each wait lasts one frame, so each step of the peep coroutine
	/// takes about two frames to show.
	/// </summary>
	private static readonly WaitForSeconds hudLerpWaitForSeconds = new WaitForSeconds(0f);
	/// <summary>
	/// Non-null only while a peep count-up runs. It is stopped and replaced whenever a new target
	/// arrives, and GetCurrentPeepAmountValue checks it to pick the on-screen value.
	/// </summary>
	private IEnumerator peepsAmountLerpingCoroutine;

	/// <summary>
	/// Overall satisfaction as a floored percentage. As with peeps, -1 marks an unread value, and
	/// the previous* field holds what is currently displayed.
	/// </summary>
	private int peepSatisfaction = -1;
	private int previousPeepSatisfaction = -1;

	/// <summary>
	/// The fun, food and hygiene parts are stepped alongside the overall value but never shown by
	/// this class. They are read back through the PreviousPeep* properties.
	/// </summary>
	private int peepFunSatisfaction = -1;
	private int previousPeepFunSatisfaction = -1;

	private int peepFoodSatisfaction = -1;
	private int previousPeepFoodSatisfaction = -1;

	private int peepHygieneSatisfaction = -1;
	private int previousPeepHygieneSatisfaction = -1;

	/// <summary>
	/// Same role as peepsAmountLerpingCoroutine, but for the satisfaction count-up.
	/// </summary>
	private IEnumerator peepSatisfactionLerpingCoroutine;
	/// <summary>
	/// Indexed by SimulationParameters.GetPeepOverallSatisfactionIndex. An index outside the array
	/// leaves the current icon as it is.
	/// </summary>
	[SerializeField]
	private Sprite[] emoticonSprite;

#pragma warning disable 0414

	/// <summary>
	/// Cache of the last value written to each bar. The extreme starting values make the first
	/// non-forced update differ from any ordinary amount, so the text is written at least once.
	/// </summary>
	private ulong parkValue = ulong.MaxValue;
	private ulong softCashAmount = ulong.MaxValue;
	private ulong hardCashAmount = ulong.MaxValue;
	private float heartCashAmount = -1f;
	private ulong fameCashAmount = ulong.MaxValue;

#pragma warning restore

	/// <summary>
	/// Starts true. Initialize replaces it with the user setting only outside the park hub, so in
	/// the hub every value jumps without a count-up.
	/// </summary>
	private bool skipHudLerps = true;

	//==================================================================================================================
	// ACCESSORS
	//==================================================================================================================

	public MainHudInfoBar ParkValueInfoBar {
		get { return parkValueInfoBar; }
	}

	public MainHudInfoBar PeepsInfoBar {
		get { return peepsInfoBar; }
	}

	public MainHudInfoBar SatisfactionInfoBar {
		get { return satisfactionInfoBar; }
	}

	public MainHudInfoBar SoftResourcesInfoBar {
		get { return softResourcesInfoBar; }
	}

	public MainHudInfoBar HardResourcesInfoBar {
		get { return hardResourcesInfoBar; }
	}

	public MainHudInfoBar HeartResourcesInfoBar {
		get { return heartResourcesInfoBar; }
	}

	public MainHudInfoBar FameResourcesInfoBar {
		get { return fameResourcesInfoBar; }
	}

	public Button SettingsButton
	{
		get { return settingsButton; }
	}

	/// <summary>
	/// The zero fallback lets callers use the result without first checking that the transform is
	/// wired.
	/// </summary>
	public Vector3 GetPlayerLevelDestinationPositionVFX() {
		if (playerLevelDestinationPositionVFX == null) return Vector3.zero;
		return playerLevelDestinationPositionVFX.position;
	}

	public PlayerLevel PlayerLevel { get { return playerLevel; } }

    /// <summary>
    /// These return the displayed component values. They match the targets once a count-up ends or
    /// after an immediate update.
    /// </summary>
    public int PreviousPeepFun
    {
        get { return previousPeepFunSatisfaction; }
    }

    public int PreviousPeepFood
    {
        get { return previousPeepFoodSatisfaction; }
    }

    public int PreviousPeepHygiene
    {
        get { return previousPeepHygieneSatisfaction; }
    }

    //==================================================================================================================
    // EVENT HANDLERS
    //==================================================================================================================

    /// <summary>
    /// Initializes the component.
    /// </summary>
    public void Initialize() {
		// Outside the hub the bars stretch to fill the row, and count-ups follow the user's
		// show-results-instantly setting. In the hub the bars keep their own width.
		if (!SystemManager.IsInParkHub())
		{
			horizontalLayoutGroup.childForceExpandWidth = true;
			skipHudLerps = Settings.Instance.UserSettingsData.ShowSimResultsInstantly();
		}
		else {
			horizontalLayoutGroup.childForceExpandWidth = false;
		}

		// Starting the badge at zero hides it on every platform until a real count is set.
		SetSettingsRedBadge(0);
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			HelpshiftHelper.Instance.GetHelpshiftNotificationCount();
		}

		// Each currency bar gets its own collect sound. The park value, peep and satisfaction bars
		// get none here.
		hardResourcesInfoBar.SetAudioClip(SoundManager.Instance.SoundBank.TicketCollectLong);
		softResourcesInfoBar.SetAudioClip(SoundManager.Instance.SoundBank.CoinsCollectLong);
		heartResourcesInfoBar.SetAudioClip(SoundManager.Instance.SoundBank.HeartCollect);
		fameResourcesInfoBar.SetAudioClip(SoundManager.Instance.SoundBank.FameCollectLong);
	}

	//==================================================================================================================
	// EVENT HANDLERS
	//==================================================================================================================

	public void UI_OpenSettings() {
		// The button-pressed event is sent before the settings view is added.
		EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
		ViewManager.Instance.AddView(ViewEnum.SettingsViewKey);
	}

	/// <summary>
	/// Hides all InfoBars
	/// </summary>
	public void HideAllInfoBars() {
		// The add buttons are hidden first, together with every bar and the settings button.
		EnableResourcesAddButton(false);
		parkValueInfoBar.gameObject.SetActive(false);
		peepsInfoBar.gameObject.SetActive(false);
		satisfactionInfoBar.gameObject.SetActive(false);
		softResourcesInfoBar.gameObject.SetActive(false);
		hardResourcesInfoBar.gameObject.SetActive(false);
		heartResourcesInfoBar.gameObject.SetActive(false);
		fameResourcesInfoBar.gameObject.SetActive(false);
		settingsButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows all InfoBars
	/// </summary>
	public void ShowAllInfoBars(bool buttonEnabled) {
		// In the water park the fame bar takes the soft-currency bar's place, so exactly one of
		// the two is shown.
		bool isInWaterPark = SystemManager.IsPlayingWaterPark();

		parkValueInfoBar.gameObject.SetActive(true);
		peepsInfoBar.gameObject.SetActive(true);
		satisfactionInfoBar.gameObject.SetActive(true);
		softResourcesInfoBar.gameObject.SetActive(!isInWaterPark);
		hardResourcesInfoBar.gameObject.SetActive(true);
		// The hearts bar stays hidden until the first heart has been received, whatever
		// buttonEnabled is.
		heartResourcesInfoBar.gameObject.SetActive(MainHUDView.hasReceivedFirstHeart);
		fameResourcesInfoBar.gameObject.SetActive(isInWaterPark);
		EnableResourcesAddButton(buttonEnabled);
		settingsButton.gameObject.SetActive(buttonEnabled);
	}

	/// <summary>
	/// Shows only resources InfoBars (Soft Cash, Hard Cash, Hearts)
	/// </summary>
	public void ShowOnlyResourcesInfoBars(bool includeHearts=false) {
		bool isInWaterPark = SystemManager.IsPlayingWaterPark();

		EnableResourcesAddButton(false);
		parkValueInfoBar.gameObject.SetActive(false);
		peepsInfoBar.gameObject.SetActive(false);
		satisfactionInfoBar.gameObject.SetActive(false);
		// Hearts need both the caller's opt-in and a first heart already received. With the
		// default false the bar is hidden.
		heartResourcesInfoBar.gameObject.SetActive(includeHearts && MainHUDView.hasReceivedFirstHeart);
		softResourcesInfoBar.gameObject.SetActive(!isInWaterPark);
		hardResourcesInfoBar.gameObject.SetActive(true);
		// Fame shows in the water park, or in the park hub once the account's player level is 25
		// or more.
		fameResourcesInfoBar.gameObject.SetActive((isInWaterPark || (SystemManager.IsInParkHub() && Account.Instance.PlayerLevel >= 25)));
		settingsButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Turns the Add Resource buttons
	/// </summary>
	public void EnableResourcesAddButton(bool isEnabled) {
		softResourcesAddButton.gameObject.SetActive(isEnabled);
		hardResourcesAddButton.gameObject.SetActive(isEnabled);
		fameResourcesAddButton.gameObject.SetActive(isEnabled);
		heartResourcesAddButton.gameObject.SetActive(isEnabled);
	}

	/// <summary>
	/// Turns the Player Level visibility and whether player can interact with the button
	/// </summary>
	public void EnablePlayerLevel(bool isEnabled, bool isInteractable) {
		// isEnabled controls only visibility. isInteractable controls both the button and its tap
		// animation.
		playerLevel.gameObject.SetActive(isEnabled);
		playerLevel.PlayerLevelButton.interactable = isInteractable;
		playerLevel.TapAnim.enabled = isInteractable;
	}

	//Update displayed values when changed

	/// <summary>
	/// Sets the Park Value display
	/// </summary>
	public void UpdateParkValueText(bool forceValue=false) {
		// Unlike the wallet bars, this one has no CanUpdateValue gate and is always written when
		// the value differs.
		ulong currentParkValue = SimulationManager.Instance.ParkValue;

		if (forceValue || currentParkValue != parkValue) {
			parkValue = currentParkValue;
			// A park value of exactly 1 is shown as InvalidAmount (0). For example, 1 is shown as
			// the formatted 0, and 1500 is shown as the formatted 1500.
			parkValueInfoBar.SetValueText(Localization.Instance.StringFormatFloorParkValue(parkValue == 1 ? InvalidAmount : parkValue));
		}
	}

	/// <summary>
	/// Sets the Soft Cash display
	/// </summary>
	public void UpdateSoftCashValueText(bool forceValue=false) {
		// When the bar refuses an update, the cached amount is left alone, so a later allowed call
		// still sees the difference and writes the text.
		if (softResourcesInfoBar.CanUpdateValue()) {
			ulong currentSoftCashAmount = Wallet.Instance.SoftCurrency;

			if (forceValue || currentSoftCashAmount != softCashAmount) {
				softCashAmount = currentSoftCashAmount;
				softResourcesInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency(softCashAmount));
			}
		}
	}

	/// <summary>
	/// Sets the Hard Cash display
	/// </summary>
	public void UpdateHardCashValueText(bool forceValue = false) {
		if (hardResourcesInfoBar.CanUpdateValue()) {
			ulong currentHardCashAmount = Wallet.Instance.HardCurrency;

			if (forceValue || currentHardCashAmount != hardCashAmount) {
				hardCashAmount = currentHardCashAmount;
				hardResourcesInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency(hardCashAmount));
			}
		}
	}

	/// <summary>
	/// Sets the Heart Cash display.
	/// </summary>
	public void UpdateHeartCashValueText(bool forceValue = false) {
		// Hearts are a float and are compared exactly against the cache, so any fractional change
		// counts as a change.
		if (heartResourcesInfoBar.CanUpdateValue()) {
			float currentHeartCashAmount = Wallet.Instance.HeartCurrency;

			if (forceValue || currentHeartCashAmount != heartCashAmount) {
				heartCashAmount = currentHeartCashAmount;
				heartResourcesInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency(heartCashAmount));
			}
		}
	}

	/// <summary>
	/// Sets the Fame Cash display.
	/// </summary>
	public void UpdateFameCashValueText(bool forceValue = false) {
		if (fameResourcesInfoBar.CanUpdateValue()) {
			ulong currentFameCashAmount = Wallet.Instance.FameCurrency;

			if (forceValue || currentFameCashAmount != fameCashAmount) {
				fameCashAmount = currentFameCashAmount;
				fameResourcesInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency(fameCashAmount));
			}
		}
	}

	/// <summary>
	/// Sets the Peep Amount display
	/// </summary>
	public void UpdatePeepAmountText(bool forcePeepCountValue) {
		// With no current park the bar shows 0 and returns without touching peepsAmount. The next
		// call that finds a park still compares against the old cached count.
		if (ParkManager.currentPark == null) {
			peepsInfoBar.SetValueText(InvalidAmount.ToString());
			return;
		}

		int currentPeepCount = ParkManager.currentParkManager.GetCurrentPeepCount();

		if (forcePeepCountValue || currentPeepCount != peepsAmount) {
			peepsAmount = currentPeepCount;

			// A first read seeds the displayed count, so the first non-forced update has nothing
			// to count through.
			if (previousPeepsAmount < 0f) {
				previousPeepsAmount = peepsAmount;
			}

			// The immediate path shows the final count, sets both arrow flags to true, and sends
			// the same achievement and objective events that the count-up would send at its end.
			if (forcePeepCountValue || skipHudLerps) {
				//Display the amount immediately
				peepsInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency((ulong)peepsAmount));
				previousPeepsAmount = peepsAmount;
				peepsInfoBar.SetArrowsState(true, true);

				EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, peepsAmount); // fast forward achievement update
				EventSystem.Dispatch(ObjectiveEnum.PeepCount, peepsAmount);
			} else {
				// Only one count-up may step previousPeepsAmount. The replacement starts from
				// wherever the old one stopped: if 10 was counting toward 15 and had reached 12
				// when the target became 8, the new run counts 12 down to 8.
				if (peepsAmountLerpingCoroutine != null) {
					CoroutineRunner.StopCoroutine(peepsAmountLerpingCoroutine);
				}

				//Start the lerping to display the new amount over time
				peepsAmountLerpingCoroutine = UpdatePeepsAmountOverTime();
				CoroutineRunner.RunCoroutine(peepsAmountLerpingCoroutine);
			}
		}
	}

	/// <summary>
	/// Each loop pass waits, moves the displayed count one step toward the target, shows it, raises
	/// the events for it, then waits again. From 3 toward 5 it shows 4, then 5, and then runs the
	/// final block.
	/// </summary>
	private IEnumerator UpdatePeepsAmountOverTime() {
		//Update the arrow shown depending on if the value is increasing or decreasing
		bool isIncreasing = previousPeepsAmount < peepsAmount;
		// The direction is fixed when the coroutine starts, which holds because any new target
		// restarts the coroutine. The second flag stays false until the end block sets both flags
		// to true.
		peepsInfoBar.SetArrowsState(isIncreasing, false);

		//Update the value until the value is correct
		while (previousPeepsAmount != peepsAmount) {
			//Wait a bit after each time the displayed value is changed
			yield return hudLerpWaitForSeconds;

			//Make sure the view didn't get destroyed before continuing
			if (this == null) {
				// Unity's overloaded equality makes a destroyed component compare equal to null,
				// so the coroutine stops instead of touching a destroyed bar.
				yield break;
			}

			// The inner checks keep a step from passing the target in either direction.
			if (isIncreasing) {
				if (previousPeepsAmount < peepsAmount) {
					previousPeepsAmount++;
				}
			} else {
				if (previousPeepsAmount > peepsAmount) {
					previousPeepsAmount--;
				}
			}

			peepsInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency((ulong)previousPeepsAmount));

			EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, previousPeepsAmount); // fast forward achievement update
			EventSystem.Dispatch(ObjectiveEnum.PeepCount, previousPeepsAmount);

			//Wait a bit after each time the displayed value is changed
			yield return hudLerpWaitForSeconds;

			//Make sure the view didn't get destroyed before continuing
			if (this == null) {
				yield break;
			}
		}

		//We're done, so we can update the arrow to be shown all times
		peepsInfoBar.SetValueText(Localization.Instance.StringFormatGameCurrency((ulong)peepsAmount));
		previousPeepsAmount = peepsAmount;
		peepsInfoBar.SetArrowsState(true, true);
		peepsAmountLerpingCoroutine = null;

		EventSystem.Dispatch(AchievementEvents.AchievementGoal, AchievementGoalEnum.PeepCount, peepsAmount); // fast forward achievement update
		EventSystem.Dispatch(ObjectiveEnum.PeepCount, peepsAmount);
	}

	/// <summary>
	/// Returns the count on screen during a count-up, and the target otherwise.
	/// </summary>
	public int GetCurrentPeepAmountValue() {
		if (peepsAmountLerpingCoroutine == null) {
			return peepsAmount;
		}

		return previousPeepsAmount;
	}

	/// <summary>
	/// Sets the Peep Satisfaction display
	/// </summary>
	public void UpdatePeepSatisfaction(bool forcePeepSatisfactionValue) {
		// Unlike the peep update, the force flag does not bypass this check. When the floored
		// overall value is unchanged, nothing happens, even if fun, food or hygiene changed.
		int currentPeepSatisfaction = Mathf.FloorToInt(SimulationManager.Instance.GetPeepsSatisfaction());

		if (currentPeepSatisfaction != peepSatisfaction) {
            float funSatisfaction, foodSatisfaction, hygieneSatisfaction;
            // The out arguments come back in the order fun, hygiene, food, which differs from the
            // order the fields are declared in.
            SimulationManager.Instance.GetAllPeepsSatisfactionStats(out funSatisfaction, out hygieneSatisfaction, out foodSatisfaction);

            peepSatisfaction = currentPeepSatisfaction;
            if (previousPeepSatisfaction < 0) {
                previousPeepSatisfaction = peepSatisfaction;
			}
            

            peepFunSatisfaction = Mathf.FloorToInt(funSatisfaction);
            if (previousPeepFunSatisfaction < 0)
            {
                previousPeepFunSatisfaction = peepFunSatisfaction;
            }

            peepHygieneSatisfaction = Mathf.FloorToInt(hygieneSatisfaction);
            if (previousPeepHygieneSatisfaction < 0)
            {
                previousPeepHygieneSatisfaction = peepHygieneSatisfaction;
            }

            peepFoodSatisfaction = Mathf.FloorToInt(foodSatisfaction);
            if (previousPeepFoodSatisfaction < 0)
            {
                previousPeepFoodSatisfaction = peepFoodSatisfaction;
            }

            // Jumps all four displayed values to their targets at once and sets both arrow flags
            // to true.
            if (forcePeepSatisfactionValue || skipHudLerps) {
				//Display the amount immediately
				SetCurrentSatisfactionValueDisplay(peepSatisfaction);
				previousPeepSatisfaction = peepSatisfaction;
                previousPeepFunSatisfaction = peepFunSatisfaction;
                previousPeepFoodSatisfaction = peepFoodSatisfaction;
                previousPeepHygieneSatisfaction = peepHygieneSatisfaction;

                satisfactionInfoBar.SetArrowsState(true, true);

				EventSystem.Dispatch(ObjectiveEnum.PeepSatisfaction, peepSatisfaction);
			} else {
				// A running satisfaction count-up is stopped, and the new one continues from the
				// values already displayed.
				if (peepSatisfactionLerpingCoroutine != null) {
					CoroutineRunner.StopCoroutine(peepSatisfactionLerpingCoroutine);
				}

				//Start the lerping to display the new amount over time
				peepSatisfactionLerpingCoroutine = UpdatePeepsSatisfactionOverTime();
				CoroutineRunner.RunCoroutine(peepSatisfactionLerpingCoroutine);
			}
		}
	}

    /// <summary>
    /// All four values step by one per pass, each in its own direction, until every one matches its
    /// target. For overall 70→72 and fun 50→47 the passes give (71,49), (72,48) and (72,47), then
    /// the loop ends.
    /// </summary>
    private IEnumerator UpdatePeepsSatisfactionOverTime()
    {
        //Update the arrow shown depending on if the value is increasing or decreasing
        bool isIncreasing = previousPeepSatisfaction < peepSatisfaction;
        satisfactionInfoBar.SetArrowsState(isIncreasing, false);

        bool isFunIncreasing = previousPeepFunSatisfaction < peepFunSatisfaction;
        bool isFoodIncreasing = previousPeepFoodSatisfaction < peepFoodSatisfaction;
        bool isHygieneIncreasing = previousPeepHygieneSatisfaction < peepHygieneSatisfaction;

        while (previousPeepSatisfaction != peepSatisfaction || previousPeepFunSatisfaction != peepFunSatisfaction 
            || previousPeepFoodSatisfaction != peepFoodSatisfaction || previousPeepHygieneSatisfaction != peepHygieneSatisfaction)
        {
            // The event carries the value displayed before this pass steps it. The last stepped
            // value is reported by the dispatch after the loop.
            EventSystem.Dispatch(ObjectiveEnum.PeepSatisfaction, previousPeepSatisfaction);

            //Wait a bit after each time the displayed value is changed
            yield return hudLerpWaitForSeconds;

            //Make sure the view didn't get destroyed before continuing
            if (this == null)
            {
                yield break;
            }

            if (isIncreasing)
            {
                if (previousPeepSatisfaction < peepSatisfaction)
                {
                    previousPeepSatisfaction++;
                }
            }
            else
            {
                if (previousPeepSatisfaction > peepSatisfaction)
                {
                    previousPeepSatisfaction--;
                }
            }

            // Only the overall value is redrawn each pass. The three component values are only
            // tracked.
            SetCurrentSatisfactionValueDisplay(previousPeepSatisfaction);

            if(isFunIncreasing)
            {
                if (previousPeepFunSatisfaction < peepFunSatisfaction)
                {
                    previousPeepFunSatisfaction++;
                }
            }
            else
            {
                if (previousPeepFunSatisfaction > peepFunSatisfaction)
                {
                    previousPeepFunSatisfaction--;
                }
            }

            if (isFoodIncreasing)
            {
                if (previousPeepFoodSatisfaction < peepFoodSatisfaction)
                {
                    previousPeepFoodSatisfaction++;
                }
            }
            else
            {
                if (previousPeepFoodSatisfaction > peepFoodSatisfaction)
                {
                    previousPeepFoodSatisfaction--;
                }
            }

            if (isHygieneIncreasing)
            {
                if (previousPeepHygieneSatisfaction < peepHygieneSatisfaction)
                {
                    previousPeepHygieneSatisfaction++;
                }
            }
            else
            {
                if (previousPeepHygieneSatisfaction > peepHygieneSatisfaction)
                {
                    previousPeepHygieneSatisfaction--;
                }
            }
        }

        //We're done, so we can update the arrow to be shown all times
        SetCurrentSatisfactionValueDisplay(peepSatisfaction);
        previousPeepSatisfaction = peepSatisfaction;
        previousPeepFunSatisfaction = peepFunSatisfaction;
        previousPeepFoodSatisfaction = peepFoodSatisfaction;
        previousPeepHygieneSatisfaction = peepHygieneSatisfaction;

        satisfactionInfoBar.SetArrowsState(true, true);
        peepSatisfactionLerpingCoroutine = null;

        EventSystem.Dispatch(ObjectiveEnum.PeepSatisfaction, peepSatisfaction);
    }

	/// <summary>
	/// The percentage is divided by 100 before the icon lookup, so 85 is passed as 0.85.
	/// </summary>
	public void SetCurrentSatisfactionValueDisplay(float currentSatisfactionValue) {
		satisfactionInfoBar.SetValueText(Localization.Instance.StringFormatPercentage(currentSatisfactionValue));
		int emoticonIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(currentSatisfactionValue / 100f);
		if (emoticonIndex >= 0 && emoticonIndex < emoticonSprite.Length)
		{
			satisfactionInfoBar.SetIcon(emoticonSprite[emoticonIndex]);
		}
		// This fires on every call at or above 90, which includes each count-up step in that
		// range.
		if (currentSatisfactionValue >= 90f) {
			EventSystem.Dispatch(PictureFrameUnlockEvents.PeepBubble);
		}
	}


	/// <summary>
	/// Same rule as GetCurrentPeepAmountValue: the displayed value while counting, and the target
	/// otherwise.
	/// </summary>
	public float GetCurrentPeepSatisfactionValue() {
		if (peepSatisfactionLerpingCoroutine == null) {
			return peepSatisfaction;
		}

		return previousPeepSatisfaction;
	}

	/// <summary>
	/// Sets the count to the red badge near the settings button and adjusts its visibility
	/// </summary>
	public void SetSettingsRedBadge(int count) {
		// The badge only appears on iPhone and only for a positive count. On every other platform
		// it is always hidden.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			settingsRedBadgeText.text = count.ToString();
			settingsRedBadgeText.transform.parent.gameObject.SetActive(count > 0);
		} else {
			settingsRedBadgeText.transform.parent.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets the Lerping of the Fame Currency
	/// </summary>
	public void ControlFameCurrencyLerp(ulong lastCurrency, ulong newCurrency, bool isPlayingVfx, bool shortWait, bool noWait) {

		// In the main park the fame bar replaces the soft bar for the count-up, and
		// OnFameCurrencyLerpDone swaps them back. Elsewhere no callback is passed and visibility
		// is left alone.
		if (SystemManager.IsPlayingMainPark()) {
			softResourcesInfoBar.gameObject.SetActive(false);
			fameResourcesInfoBar.gameObject.SetActive(true);
			fameResourcesInfoBar.StartRefreshLerpCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait, OnFameCurrencyLerpDone);
		} else {
			fameResourcesInfoBar.StartRefreshLerpCurrency(lastCurrency, newCurrency, isPlayingVfx, shortWait, noWait);
		}
	}

	/// <summary>
	/// Callback that runs when the Fame lerp is done
	/// </summary>
	private void OnFameCurrencyLerpDone() {
		// Restores the main-park layout changed by ControlFameCurrencyLerp: soft bar shown, fame
		// bar hidden.
		softResourcesInfoBar.gameObject.SetActive(true);
		fameResourcesInfoBar.gameObject.SetActive(false);
	}
}
