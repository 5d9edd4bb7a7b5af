/*
 * Runs the card-upgrade ceremony screen. StartUpgradeCardCeremony stores the card and callback,
 * then starts an outer coroutine that shows the panel and runs UpgradeCardCeremonyInner. That
 * inner coroutine animates, one phase after another, the amount bar, the level, each stat item,
 * the placing limit and the xp badge. Each phase feeds a time-based progression from 0 to 1 into a
 * Lerp method that writes the UI and compares against prev* fields to play a tick when a rounded
 * value changes. The shared waitForClickCallback flag is cleared by any touch end or by UI_Skip,
 * which cuts all remaining phases to their final values. After the animation it is raised again to
 * wait for a confirming tap, and then UI_Close tears the screen down and invokes the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;
using UnityEngine.UI;

public class CardUpgrade : MonoBehaviour
{
	public Text title;

	public Button skipButton;

	public Button okButton;

	[SerializeField]
	private UpgradeCardUI upgradeCardUI;

	[SerializeField]
	private CardStatsUI cardStatsUI;

	[SerializeField]
	private Animator cardAnimator;

	[SerializeField]
	private Text levelText;

	[SerializeField]
	private Text placing;

	[SerializeField]
	private Text placingAdd;

	[SerializeField]
	private Image placingAddBack;

	[SerializeField]
	private Scrollbar bar;

	[SerializeField]
	private GameObject statListContentRight;

	[SerializeField]
	private GameObject xpAdd;

	[SerializeField]
	private Text xpAddText;

	[SerializeField]
	private GameObject levelReveal;

	[SerializeField]
	private GameObject placementReveal;

	[SerializeField]
	private GameObject levelRevealWP;

	[SerializeField]
	private Text levelTextWP;

	[SerializeField]
	private Text levelTextScenario;

	/// <summary>
	/// Handle to the outer ceremony coroutine; set to null once the ceremony has closed.
	/// </summary>
	private IEnumerator upgradeCardCeremonyCoroutine;

	/// <summary>
	/// Invoked with the card at most once, inside UI_Close's guarded teardown, and then cleared.
	/// </summary>
	private Action<OwnedCard> callback;

	private OwnedCard card;

	/// <summary>
	/// Shared skip/confirm flag: the coroutines set it true and keep looping while it stays true;
	/// the touch handlers and UI_Skip clear it.
	/// </summary>
	private bool waitForClickCallback;

	/// <summary>
	/// Set on the first real teardown so later UI_Close calls do nothing beyond ending the quality
	/// experiment.
	/// </summary>
	private bool closed;

	private readonly Color blueFontColor = new Color(0.02f, 0.36f, 0.45f, 1f);

	private readonly Color yellowFontColor = new Color(0.984f, 0.765f, 0.282f, 1f);

	/// <summary>
	/// Last rounded values shown by the Lerp methods; -1 means nothing shown yet, which stops a
	/// reveal or tick on the very first draw.
	/// </summary>
	private int prevLerpAmount = -1;

	private int prevLerpNextTotalAmount = -1;

	private int prevlerpLevel = -1;

	/// <summary>
	/// Only one field for every stat item, so it carries over from the previous stat into the next
	/// one's comparison.
	/// </summary>
	private float prevlerpStat = -1f;

	private int prevlerpPlacing = -1;

	/// <summary>
	/// A single cached 0.02-second wait, reused by WaitForClickCallback on every step.
	/// </summary>
	private WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.02f);

	/// <summary>
	/// Taps are only heard while this component is enabled.
	/// </summary>
	private void OnEnable()
	{
		RegisterInputEvents();
	}

	private void OnDisable()
	{
		UnregisterInputEvents();
	}

	/// <summary>
	/// The card and callback must be stored before the coroutine reads them. The coroutine runs on
	/// CoroutineRunner rather than on this component, and the experiment begun here is ended in
	/// UI_Close.
	/// </summary>
	public void StartUpgradeCardCeremony(OwnedCard card, Action<OwnedCard> callback)
	{
		QualitySettings.Instance.BeginExperiment(QualitySettings.CARD_UPGRADE_CEREMONY_EXPERIMENT);
		this.card = card;
		this.callback = callback;
		ParkManager.currentPark.PrepareToGoAwayFromPark();
		upgradeCardCeremonyCoroutine = UpgradeCardCeremony();
		CoroutineRunner.RunCoroutine(upgradeCardCeremonyCoroutine);
	}

	private void RegisterInputEvents()
	{
		InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
	}

	private void UnregisterInputEvents()
	{
		InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
	}

	private IEnumerator UpgradeCardCeremony()
	{
		Localization loc = Localization.Instance;
		title.text = loc.GetLocalizedString("card_upgraded");
		title.gameObject.SetActive(true);
		skipButton.gameObject.SetActive(true);
		okButton.gameObject.SetActive(false);
		// The animated parts are hidden before the half-second pause, so the panel first appears
		// with only its title and skip button.
		RenderSettings.ambientLight = Color.black;
		base.transform.root.gameObject.SetActive(true);
		upgradeCardUI.enabled = false;
		cardAnimator.gameObject.SetActive(false);
		statListContentRight.gameObject.SetActive(false);
		xpAdd.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		yield return StartCoroutine(UpgradeCardCeremonyInner());
		skipButton.gameObject.SetActive(false);
		okButton.gameObject.SetActive(true);
		// The flag is raised again, so the screen now waits for a tap or UI_Skip to confirm before
		// closing.
		waitForClickCallback = true;
		while (waitForClickCallback)
		{
			yield return null;
		}
		UI_Close();
		upgradeCardCeremonyCoroutine = null;
		yield return null;
	}

	/// <summary>
	/// Every phase loop exits early when the flag clears, and then calls its Lerp at 1 to show the
	/// final value.
	/// </summary>
	public IEnumerator UpgradeCardCeremonyInner()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardUpgrade, 1f);
		upgradeCardUI.enabled = true;
		cardAnimator.gameObject.SetActive(true);
		statListContentRight.gameObject.SetActive(true);
		// Both UIs are initialised at the previous level, so the starting frame shows the card
		// before the upgrade.
		upgradeCardUI.Initialize(card.entityData, card.Level - 1, false, false);
		cardStatsUI.Initialize(card.entityData, card.Level - 1, false, false);
		float startLevel = card.Level - 1;
		float endLevel = card.Level;
		float startPlacingLimitation = upgradeCardUI.GetPlacingLimitations(card.Level - 1)[0];
		float endPlacingLimitation = upgradeCardUI.GetPlacingLimitations(card.Level)[0];
		int previousAmountToMerge = card.entityData.GetAmountToMerge(card.Level - 1);
		// The bar counts down from the stock held before merging to what remains. For example,
		// amount 3 after paying a previous merge cost of 10 runs 13 → 3, while the denominator
		// runs 10 → the next merge cost (or the max stored, for a max-level owned card).
		float startAmountValue = (float)card.amount + (float)previousAmountToMerge;
		float endAmountValue = card.amount;
		int nextTotalAmountToMerge = ((card.entityData.ownedCard == null || !card.entityData.ownedCard.IsMaxLevel()) ? card.entityData.GetAmountToMerge(card.Level) : card.entityData.GetMaxStored());
		float startNextTotalAmountValue = previousAmountToMerge;
		float endNextTotalAmountValue = nextTotalAmountToMerge;
		List<float> startStatRight = new List<float>();
		List<float> endStatRight = new List<float>();
		// Start and end values are captured for each stat item, and each item is hidden so that
		// LerpStat can reveal them one at a time.
		for (int l = 0; l < statListContentRight.transform.childCount; l++)
		{
			StatItem statItem = statListContentRight.transform.GetChild(l).GetComponent<StatItem>();
			if (statItem.isDayHour)
			{
				// Day-hour stats are worked in whole minutes. For example, fnextValue 90.4 and
				// fvalue 30.6 give start 90 − 31 = 59 and end 90.
				TimeSpan startSpan = TimeSpan.FromMinutes(Mathf.RoundToInt(statItem.fnextValue) - Mathf.RoundToInt(statItem.fvalue));
				startStatRight.Add(Mathf.Round((float)startSpan.TotalMinutes));
				TimeSpan endSpan = TimeSpan.FromMinutes(Mathf.RoundToInt(statItem.fnextValue));
				endStatRight.Add(Mathf.Round((float)endSpan.TotalMinutes));
			}
			else
			{
				startStatRight.Add(statItem.fvalue);
				endStatRight.Add(statItem.fnextValue);
			}
			statItem.gameObject.SetActive(false);
		}
		// Progression -1 draws the opening frame. Mathf.Lerp clamps it to the start values,
		// LerpStat ignores negative progression, and LerpXp shows nothing below 0.5.
		float progression = -1f;
		LerpAmount(startAmountValue, endAmountValue, startNextTotalAmountValue, endNextTotalAmountValue, progression);
		LerpLevel(startLevel, endLevel, progression);
		for (int m = 0; m < statListContentRight.transform.childCount; m++)
		{
			StatItem statItem = statListContentRight.transform.GetChild(m).GetComponent<StatItem>();
			LerpStat(statItem, startStatRight[m], endStatRight[m], progression);
		}
		LerpPlacing(startPlacingLimitation, endPlacingLimitation, progression);
		LerpXp(progression);
		yield return null;
		// From here on, a tap anywhere makes every remaining phase jump to its end.
		waitForClickCallback = true;
		float startTime = Time.time;
		float stepLength = 1f;
		progression = 0f;
		// The amount phase lasts one second and updates every frame.
		while (progression < 1f && waitForClickCallback)
		{
			LerpAmount(startAmountValue, endAmountValue, startNextTotalAmountValue, endNextTotalAmountValue, progression);
			yield return null;
			progression = (Time.time - startTime) / stepLength;
		}
		LerpAmount(startAmountValue, endAmountValue, startNextTotalAmountValue, endNextTotalAmountValue, 1f);
		startTime = Time.time;
		stepLength = 1f;
		progression = 0f;
		while (progression < 1f && waitForClickCallback)
		{
			LerpLevel(startLevel, endLevel, progression);
			// WaitForClickCallback pauses about 0.06 s between level updates, returning sooner
			// once the flag clears.
			yield return StartCoroutine(WaitForClickCallback());
			progression = (Time.time - startTime) / stepLength;
		}
		LerpLevel(startLevel, endLevel, 1f);
		int j = 0;
		// An unchanged stat runs 0.5 s from progression 0. A changed stat starts at -1, so
		// startTime lies one second ahead and the clamped progression stays 0 for about a second,
		// showing the start value. It then counts up over 0.3 s.
		for (int childCount = statListContentRight.transform.childCount; j < childCount; j++)
		{
			StatItem statItem = statListContentRight.transform.GetChild(j).GetComponent<StatItem>();
			stepLength = 0.5f;
			progression = 0f;
			if (startStatRight[j] != endStatRight[j])
			{
				stepLength = 0.3f;
				progression = -1f;
			}
			startTime = Time.time - progression;
			while (progression < 1f && waitForClickCallback)
			{
				LerpStat(statItem, startStatRight[j], endStatRight[j], progression);
				yield return StartCoroutine(WaitForClickCallback());
				progression = Mathf.Clamp((Time.time - startTime) / stepLength, 0f, 1f);
			}
			LerpStat(statItem, startStatRight[j], endStatRight[j], 1f);
		}
		// The placing phase runs only when the integer limits differ.
		if ((int)startPlacingLimitation != (int)endPlacingLimitation)
		{
			startTime = Time.time;
			stepLength = 0.5f;
			progression = 0f;
			while (progression < 1f && waitForClickCallback)
			{
				LerpPlacing(startPlacingLimitation, endPlacingLimitation, progression);
				yield return StartCoroutine(WaitForClickCallback());
				progression = (Time.time - startTime) / stepLength;
			}
			LerpPlacing(startPlacingLimitation, endPlacingLimitation, 1f);
		}
		// The xp phase runs only when the previous level grants xp.
		if (card.entityData.GetXpGiven(card.Level - 1) != 0)
		{
			startTime = Time.time;
			stepLength = 0.5f;
			progression = 0f;
			while (progression < 1f && waitForClickCallback)
			{
				LerpXp(progression);
				yield return StartCoroutine(WaitForClickCallback());
				progression = (Time.time - startTime) / stepLength;
			}
			LerpXp(1f);
		}
		// The bar's colour and scale feedback components are turned off once all phases have
		// ended.
		ColorSwapper[] colorSwappers = bar.GetComponentsInChildren<ColorSwapper>();
		for (int i = 0; i < colorSwappers.Length; i++)
		{
			colorSwappers[i].enabled = false;
		}
		ScaleFeedback[] scaleFeedbacks = bar.GetComponentsInChildren<ScaleFeedback>();
		for (int i = 0; i < scaleFeedbacks.Length; i++)
		{
			scaleFeedbacks[i].enabled = false;
		}
		// The event reports the merge cost paid to leave the previous level.
		OwnedCard.CardUpgradedEventCommandStruct data = default(OwnedCard.CardUpgradedEventCommandStruct);
		data.cardData = card;
		data.upgradeCost = card.entityData.GetCostToMerge(card.Level - 1);
		EventSystem.Dispatch(ParkEditorEvent.CardUpgraded, data);
	}

	/// <summary>
	/// The bar fill is amount divided by total. For example, 13→3 and 10→20 at progression 0.5 give
	/// 8/15 ≈ 0.53, shown as "8" and "15". A tick plays when either rounded number changes, but not
	/// on the final call at 1.
	/// </summary>
	private void LerpAmount(float startAmountValue, float endAmountValue, float startNextTotalAmountValue, float endNextTotalAmountValue, float progression)
	{
		float amount = Mathf.Lerp(startAmountValue, endAmountValue, progression);
		float nextTotalAmount = Mathf.Lerp(startNextTotalAmountValue, endNextTotalAmountValue, progression);
		int roundedAmount = Mathf.RoundToInt(amount);
		int roundedNextTotalAmount = Mathf.RoundToInt(nextTotalAmount);
		upgradeCardUI.SetAmountText(roundedAmount, roundedNextTotalAmount, false);
		bar.size = amount / nextTotalAmount;
		if ((roundedAmount != prevLerpAmount || roundedNextTotalAmount != prevLerpNextTotalAmount) && progression < 1f)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement, 1f);
		}
		prevLerpAmount = roundedAmount;
		prevLerpNextTotalAmount = roundedNextTotalAmount;
	}

	/// <summary>
	/// One of three level texts is chosen by park mode. The max-level styling is used only when the
	/// card is at max level and the displayed level equals card.Level.
	/// </summary>
	private void LerpLevel(float startLevel, float endLevel, float progression)
	{
		int level = Mathf.RoundToInt(Mathf.Lerp(startLevel, endLevel, progression));
		if (SystemManager.IsPlayingMainPark())
		{
			if (card.IsMaxLevel() && card.Level == level)
			{
				levelText.text = string.Format(Localization.Instance.GetLocalizedString("card__level_max"), level);
				levelText.color = yellowFontColor;
				Outline outline = levelText.GetComponent<Outline>();
				if ((bool)outline)
				{
					outline.enabled = true;
				}
			}
			else
			{
				levelText.text = string.Format(Localization.Instance.GetLocalizedString("card__level"), level);
				levelText.color = blueFontColor;
				Outline outline = levelText.GetComponent<Outline>();
				if ((bool)outline)
				{
					outline.enabled = false;
				}
			}
		}
		else if (SystemManager.IsPlayingWaterPark())
		{
			levelTextWP.text = level.ToString();
			if (card.IsMaxLevel() && card.Level == level)
			{
				levelTextWP.color = yellowFontColor;
			}
			else
			{
				levelTextWP.color = Color.white;
			}
		}
		else if (SystemManager.IsPlayingScenario())
		{
			levelTextScenario.text = level.ToString();
			if (card.IsMaxLevel() && card.Level == level)
			{
				levelTextScenario.color = yellowFontColor;
			}
			else
			{
				levelTextScenario.color = Color.white;
			}
		}
		// A reveal with the Opening sound fires on the first rounded level change after an earlier
		// draw, and only while levelReveal is inactive.
		if (level != prevlerpLevel && prevlerpLevel != -1 && !levelReveal.activeSelf)
		{
			if (SystemManager.IsPlayingMainPark())
			{
				levelReveal.SetActive(true);
			}
			else
			{
				levelRevealWP.SetActive(true);
			}
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Opening, 1f);
		}
		prevlerpLevel = level;
	}

	private void LerpStat(StatItem statListItem, float startStatRight, float endStatRight, float progression)
	{
		// Negative progression draws nothing, which keeps the item hidden.
		if (progression >= 0f)
		{
			float statValue;
			// The first call on a hidden item below the end only reveals it at its start value and
			// returns, so the count begins on a later call.
			if (!statListItem.gameObject.activeSelf && progression < 1f)
			{
				statListItem.gameObject.SetActive(true);
				statListItem.GetComponent<Animator>().Play("anim_statItem_Entry");
				if (progression < 1f)
				{
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
				}
				statValue = Mathf.Lerp(startStatRight, endStatRight, 0f);
				statListItem.fvalue = statValue;
				statListItem.Refresh(true);
				return;
			}
			if (!statListItem.gameObject.activeSelf)
			{
				statListItem.gameObject.SetActive(true);
				statListItem.GetComponent<Animator>().Play("anim_statItem_Entry");
			}
			statValue = Mathf.Lerp(startStatRight, endStatRight, progression);
			statListItem.fvalue = statValue;
			statListItem.Refresh(true);
			bool roundedValueChanged = false;
			if (statListItem.isDayHour)
			{
				TimeSpan valueSpan = TimeSpan.FromMinutes(Mathf.RoundToInt(statValue));
				TimeSpan prevSpan = TimeSpan.FromMinutes(Mathf.RoundToInt(prevlerpStat));
				// For day-hour stats, the change check compares whole minutes.
				if (Mathf.RoundToInt((float)valueSpan.TotalHours * 60f) != Mathf.RoundToInt((float)prevSpan.TotalHours * 60f))
				{
					roundedValueChanged = true;
				}
			}
			else if (Mathf.RoundToInt(statValue) != Mathf.RoundToInt(prevlerpStat))
			{
				roundedValueChanged = true;
			}
			// The tick needs a real mid-animation change. It is skipped only while prevlerpStat
			// still holds its initial -1, and prevlerpStat moves only when this condition holds.
			if (roundedValueChanged && progression > 0f && progression < 1f)
			{
				if (prevlerpStat != -1f)
				{
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement, 1f);
				}
				prevlerpStat = statValue;
			}
		}
	}

	/// <summary>
	/// The text shows the placed count over the limit, and turns red once the count reaches the
	/// limit.
	/// </summary>
	private void LerpPlacing(float startPlacingLimitation, float endPlacingLimitation, float progression)
	{
		if (startPlacingLimitation != endPlacingLimitation)
		{
			int limit = Mathf.RoundToInt(Mathf.Lerp(startPlacingLimitation, endPlacingLimitation, progression));
			int placingNumber = upgradeCardUI.GetPlacingNumber();
			placing.text = placingNumber + "\n" + limit;
			if (placingNumber >= limit)
			{
				placing.color = new Color(1f, 0.27f, 0.27f);
			}
			else
			{
				placing.color = Color.white;
			}
			if (limit != prevlerpPlacing && prevlerpPlacing != -1 && !placementReveal.activeSelf)
			{
				placementReveal.SetActive(true);
				if (progression < 1f)
				{
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn, 1f);
				}
			}
			prevlerpPlacing = limit;
			// The badge counts the increase down to zero. For example, 5→8 at progression 0.4
			// gives limit round(6.2) = 6 and remaining round(1.8) = 2, shown as "+2".
			int remainingIncrease = Mathf.RoundToInt(Mathf.Lerp(endPlacingLimitation - startPlacingLimitation, 0f, progression));
			if (remainingIncrease != 0)
			{
				placingAdd.text = string.Format("{0}{1}", (remainingIncrease > 0) ? "+" : string.Empty, Localization.Instance.StringFormatGameCurrency(remainingIncrease, false));
				placingAdd.enabled = true;
				placingAddBack.enabled = true;
			}
			else
			{
				placingAdd.enabled = false;
				placingAddBack.enabled = false;
			}
		}
		else
		{
			placingAdd.enabled = false;
			placingAddBack.enabled = false;
		}
	}

	/// <summary>
	/// The badge appears once progression reaches 0.5. The format "+#;-#;0" shows 25 as "+25".
	/// </summary>
	private void LerpXp(float progression)
	{
		if (card.entityData.GetXpGiven(card.Level - 1) != 0)
		{
			if (progression >= 0.5f && !xpAdd.activeSelf)
			{
				xpAddText.text = card.entityData.GetXpGiven(card.Level - 1).ToString("+#;-#;0");
				xpAdd.SetActive(true);
				if (progression < 1f)
				{
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.XpCollect, 1f);
				}
			}
		}
		else
		{
			xpAdd.SetActive(false);
		}
	}

	/// <summary>
	/// Waits in 0.02 s steps up to about 0.06 s, ending early as soon as the flag clears.
	/// </summary>
	private IEnumerator WaitForClickCallback()
	{
		float wait = 0f;
		while (waitForClickCallback && wait < 0.06f)
		{
			yield return waitForSecondsInstance;
			wait += 0.02f;
		}
	}

	/// <summary>
	/// Any touch end either skips the running animation or confirms the finished screen, depending
	/// on which loop is waiting.
	/// </summary>
	private void OnSingleTouchEndedHandler(Vector2 currentPosition)
	{
		waitForClickCallback = false;
	}

	public void UI_Skip()
	{
		waitForClickCallback = false;
	}

	public void UI_Close()
	{
		// The experiment is ended on every call, even when the guarded teardown below is skipped.
		QualitySettings.Instance.EndExperiment();
		// "this == null" is Unity's destroyed-object check. Teardown runs only once, and only
		// while the root is still active.
		if (!(this == null) && base.transform.root.gameObject.activeSelf && !closed)
		{
			closed = true;
			base.transform.root.gameObject.SetActive(false);
			// Destroy takes effect at the end of the frame, so the rest of this block still runs.
			UnityEngine.Object.Destroy(base.gameObject);
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose, 1f);
			MemoryCleaner.CleanMemory();
			ParkManager.currentPark.GoToPark();
			EventSystem.Dispatch(UIEvent.CardUpgradeEnded, null);
			if (callback != null && card != null)
			{
				callback(card);
			}
			callback = null;
			card = null;
			// The inventory's ceremony lock is released as the final step, after the callback has
			// run.
			CardInventory.ceremonyLock = false;
		}
	}
}
