/*
 * Drives one HUD counter bar: an icon that pulses when a 2D effect arrives and a value text that
 * counts from an old amount to a new one. Three flags track a pending effect, a running count and
 * a count waiting on another, and CanUpdateValue is false while any is set.
 * StartRefreshLerpCurrency starts a count that may first wait for On2DVFXStarted or a fixed delay.
 * A newer call replaces the tracked routine, and the older one stops being stepped.
 */
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MainHudInfoBar : MonoBehaviour
{
	private const float iconAnimationsScaleUpFactor = 0.15f;
	private const float iconAnimationsScaleChangeTime = 0.1f;
	private const int iconAnimationCycleCount = 4;
	private const float iconAnimationsWaitIntervalSeconds = 0.1f;
	private static readonly WaitForSeconds iconAnimationsWaitInterval = new WaitForSeconds(0.1f);
	[SerializeField]
	protected Image icon;
	[SerializeField]
	private Text value;
	[SerializeField]
	private Transform destinationPositionVFX;
	[SerializeField]
	private GameObject greenArrow;
	[SerializeField]
	private GameObject redArrow;
	private AudioClip audioClip;
	private Vector3? currencyOriginalScale;
	private IEnumerator currencyAnimationCoroutine;
	private bool shouldInterruptIconAnimationCoroutine;
	private IEnumerator refreshLerpCurrencyCoroutine;
	private bool isLerpingCurrency;
	private bool isWaitingLerpingCurrency;
	private bool shouldWaitForVfxTiming;
	private static readonly WaitForSeconds currencyLerpShortWaitForSeconds = new WaitForSeconds(1.2f);
	private static readonly WaitForSeconds currencyLerpLongWaitForSeconds = new WaitForSeconds(2.2f);
	private static readonly WaitForSeconds currencyLerpLoopWaitForSeconds = new WaitForSeconds(0.1f);
	/// <summary>
	/// Static, so every bar shares it. It holds where the last count stopped or finished and is
	/// used as the start value when a waiting count takes over.
	/// </summary>
	private static ulong? lastLerpingCurrency = default(ulong?);

	/// <summary>
	/// Clears the effect and counting flags so a bar disabled mid-count is not left blocked.
	/// isWaitingLerpingCurrency is not reset here.
	/// </summary>
	private void OnEnable()
	{
		this.isLerpingCurrency = false;
		this.shouldWaitForVfxTiming = false;
	}

	public Vector3 GetDestinationPositionVFX()
	{
		if (this.destinationPositionVFX == null)
		{
			return Vector3.zero;
		}
		return this.destinationPositionVFX.position;
	}

	public bool CanUpdateValue()
	{
		// Callers should write the value directly only when this is true; otherwise they would
		// race the running count text.
		return this.value != null && !this.isLerpingCurrency && !this.isWaitingLerpingCurrency && !this.shouldWaitForVfxTiming && !MainHUDView.ceremonyLock;
	}

	public void SetIcon(Sprite sprite)
	{
		this.icon.sprite = sprite;
	}

	public void SetValueText(string text)
	{
		this.value.text = text;
	}

	public void SetArrowsState(bool isIncreasing, bool forceDisabled = false)
	{
		this.greenArrow.SetActive(isIncreasing && !forceDisabled);
		this.redArrow.SetActive(!isIncreasing && !forceDisabled);
	}

	public void SetAudioClip(AudioClip audioClip)
	{
		this.audioClip = audioClip;
	}

	public void On2DVFXStarted(bool isCurrency = true)
	{
		// Clearing this flag releases a count waiting in RefreshLerpSoftCurrency for the effect to
		// arrive.
		this.shouldWaitForVfxTiming = false;
		CoroutineRunner.RunCoroutine(this.AnimateIcon());
	}

	private IEnumerator AnimateIcon()
	{
		// Signals any running pulse to stop, waits until it clears currencyAnimationCoroutine,
		// then starts a fresh pulse.
		this.shouldInterruptIconAnimationCoroutine = true;
		while (this.currencyAnimationCoroutine != null)
		{
			yield return null;
		}
		this.currencyAnimationCoroutine = this.DoAnimateIcon();
		this.shouldInterruptIconAnimationCoroutine = false;
		CoroutineRunner.RunCoroutine(this.currencyAnimationCoroutine);
		yield break;
	}

	private IEnumerator DoAnimateIcon()
	{
		SoundManager.Instance.PlaySoundFX(this.audioClip, 1f);
		// The base scale is captured once, so a pulse started mid-tween does not treat an enlarged
		// scale as its base.
		this.currencyOriginalScale = ((this.currencyOriginalScale == null) ? new Vector3?(this.icon.transform.localScale) : this.currencyOriginalScale);
		Vector3 originalScale = this.currencyOriginalScale.Value;
		// Adds 0.15 per axis, so a scale of 1 becomes 1.15.
		Vector3 boostedScale = new Vector3(originalScale.x + 0.15f, originalScale.y + 0.15f, originalScale.z + 0.15f);
		int i = 0;
		// Four grow-and-shrink cycles of about 0.2 s each. An interrupt exits only after the
		// shrink tween starts, so the icon still returns to its base.
		while (i < 4)
		{
			this.icon.transform.DOScale(boostedScale, 0.1f);
			yield return MainHudInfoBar.iconAnimationsWaitInterval;
			this.icon.transform.DOScale(originalScale, 0.1f);
			if (this.shouldInterruptIconAnimationCoroutine)
			{
				break;
			}
			yield return MainHudInfoBar.iconAnimationsWaitInterval;
			i++;
		}
		this.currencyAnimationCoroutine = null;
		yield break;
	}

	public void StartRefreshLerpCurrency(ulong lastCurrency, ulong newCurrency, bool isPlayingVfx = false, bool shortWait = false, bool noWait = false, Action OnLerpCurrencyDone = null)
	{
		if (this.value)
		{
			this.shouldWaitForVfxTiming = isPlayingVfx;
			this.isLerpingCurrency = false;
			this.isWaitingLerpingCurrency = false;
			if (this.refreshLerpCurrencyCoroutine != null)
			{
				base.StopCoroutine(this.refreshLerpCurrencyCoroutine);
			}
			this.refreshLerpCurrencyCoroutine = this.RefreshLerpSoftCurrency(lastCurrency, newCurrency, shortWait, noWait, OnLerpCurrencyDone);
			// RunWhileCurrentRefresh steps the routine only while it is still the tracked one, so
			// older counts go quiet after this assignment.
			CoroutineRunner.RunCoroutine(this.RunWhileCurrentRefresh(this.refreshLerpCurrencyCoroutine));
		}
	}

	private IEnumerator RunWhileCurrentRefresh(IEnumerator routine)
	{
		// Steps the count only while it is still the latest one started for this bar.
		while (this.refreshLerpCurrencyCoroutine == routine && routine.MoveNext())
		{
			yield return routine.Current;
		}
	}

	public IEnumerator RefreshLerpSoftCurrency(ulong lastCurrency, ulong newCurrency, bool shortWait = false, bool noWait = false, Action OnLerpCurrencyDone = null)
	{
		// There are three start modes: wait until the effect clears the flag, wait a fixed 1.2 s
		// or 2.2 s, or start at once when noWait is set.
		if (this.shouldWaitForVfxTiming)
		{
			while (this.shouldWaitForVfxTiming)
			{
				yield return null;
			}
		}
		else if (!noWait)
		{
			// Holding the flag during the fixed delay keeps CanUpdateValue false.
			this.shouldWaitForVfxTiming = true;
			if (shortWait)
			{
				yield return MainHudInfoBar.currencyLerpShortWaitForSeconds;
			}
			else
			{
				yield return MainHudInfoBar.currencyLerpLongWaitForSeconds;
			}
			this.shouldWaitForVfxTiming = false;
		}
		if (this.isLerpingCurrency)
		{
			// Setting this flag makes the running count save its current value at its next step
			// and exit. This count then resumes from that saved value.
			this.isWaitingLerpingCurrency = true;
			while (this.isLerpingCurrency)
			{
				yield return null;
			}
			if (MainHudInfoBar.lastLerpingCurrency != null)
			{
				lastCurrency = MainHudInfoBar.lastLerpingCurrency.Value;
			}
		}
		this.isLerpingCurrency = true;
		this.isWaitingLerpingCurrency = false;
		float startValue = lastCurrency;
		float endValue = newCurrency;
		float timeElapsed = 0f;
		float deltaTime = 0f;
		// The first pass adds 0, so it shows the start value. Later passes add the measured wait
		// of about 0.1 s. For 100→200 the text goes roughly 100, 120, 140 up to 200 over about six
		// steps.
		while (timeElapsed < 0.5f)
		{
			timeElapsed += deltaTime;
			float value = Mathf.Lerp(startValue, endValue, timeElapsed / 0.5f);
			// Clamps so a final step with timeElapsed above 0.5 cannot pass the target in either
			// direction.
			if (startValue < endValue)
			{
				value = Mathf.Min(value, endValue);
			}
			else
			{
				value = Mathf.Max(value, endValue);
			}
			this.value.text = Localization.Instance.StringFormatGameCurrency(value, false);
			deltaTime = Time.time;
			yield return MainHudInfoBar.currencyLerpLoopWaitForSeconds;
			deltaTime = Time.time - deltaTime;
			if (this.isWaitingLerpingCurrency)
			{
				// The cast drops the fractional part of the interrupted value.
				MainHudInfoBar.lastLerpingCurrency = new ulong?((ulong)value);
				this.isLerpingCurrency = false;
				yield break;
			}
		}
		// Shows the exact target, since the loop stops on elapsed time and may not land on it.
		this.value.text = Localization.Instance.StringFormatGameCurrency(newCurrency, false);
		yield return MainHudInfoBar.currencyLerpLoopWaitForSeconds;
		MainHudInfoBar.lastLerpingCurrency = new ulong?(newCurrency);
		this.isLerpingCurrency = false;
		// The tracked routine is cleared before the completion callback runs.
		this.refreshLerpCurrencyCoroutine = null;
		if (OnLerpCurrencyDone != null)
		{
			OnLerpCurrencyDone();
		}
		yield break;
	}
}
