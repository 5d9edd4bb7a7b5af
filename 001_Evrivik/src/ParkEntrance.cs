/*
 * Accrues entrance-fee income for the park entrance over time, caps it at a storage limit and pays
 * it into the wallet when collected. It also drives the entrance icon marker, a timed
 * fireworks-and-hearts show and a building tint. On load, LoadParkEntranceState (or
 * LoadAbstractParkEntrance) restores the price and timestamps, and FinishParkEntranceLoading then
 * starts catch-up accrual and sets the markers. After that, Update calls AddCash every few
 * seconds. Each accrual asks MarketingCampaignsManager to split the elapsed time into regular and
 * boosted fractions, and AddCashWithCalculatedParameters turns that into cash. CollectCash resets
 * cash and both timestamps.
 */
using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using UnityEngine;

public class ParkEntrance : MonoBehaviour, IEventObserver
{
    private const float FIREWORKS_SHOW_LENGHT_IN_SECONDS = 30f;
    private const float FIREWORKS_SOUND_DELAY_STOP_IN_SECONDS = 1f;
    private const float HEARTS_VFX_PAUSE_IN_SECONDS = 7f;
    private const string TAG_COLLECT_VFX = "SoftCollectVFX";
    private const string PARK_ENTRANCE_NAME = "Park Entrance";
    private const int PARK_ENTRANCE_LEVEL = 1;

    /// <summary>
    /// These WaitForSeconds instances are created once and yielded again on every show or loop
    /// iteration.
    /// </summary>
    private WaitForSeconds fireworksShowWaitForSeconds = new WaitForSeconds(FIREWORKS_SHOW_LENGHT_IN_SECONDS);
    private WaitForSeconds fireworksSoundStopWaitForSeconds = new WaitForSeconds(FIREWORKS_SOUND_DELAY_STOP_IN_SECONDS);
    private WaitForSeconds heartsVFPausXWaitForSeconds = new WaitForSeconds(HEARTS_VFX_PAUSE_IN_SECONDS);

    [SerializeField]
    private GameObject parkEntranceBuildingForTinting;
	[SerializeField]
    private MeshRenderer meshRendererRef;
    [Space]
    [SerializeField]
    private GameObject[] heartsVFX;
    [SerializeField]
    private ParticleSystem[] fireworksParticleSystems;

    /// <summary>
    /// Handles to running coroutines, kept so a new show can stop the previous one and so Dispose
    /// can stop both.
    /// </summary>
    private IEnumerator fireworksShowCoroutine;
    private IEnumerator heartsVFXCoroutine;
    private AudioSource fireworksAudioSource;
    private MaterialPropertyBlock materialPropertyBlock;
    /// <summary>
    /// A price of 0 turns accrual off: AddCash requires a nonzero price, and
    /// FinishParkEntranceLoading starts catch-up only when the price is positive.
    /// </summary>
    private int currentPrice;

    public float Cash { get { return cash; } }
    /// <summary>
    /// Accrued, uncollected income, clamped to GetStorageAmount and floored to whole units on
    /// collection.
    /// </summary>
    private float cash;
	/// <summary>
	/// Start of the next accrual interval for AddCash; it moves forward only when a positive amount
	/// is actually added.
	/// </summary>
	private DateTime? lastCashAddDateTime;
    public DateTime? LastCashCollectDateTime { get; private set; }
    private bool subscribedToLevelChangeEvents = false;
    public MeshRenderer MeshRenderer { get { return meshRendererRef; } }
    /// <summary>
    /// Seconds of game time between AddCash calls in Update.
    /// </summary>
    private const float CashUpdateFrequency = 3f;
    private float updateCountdown = 0f;
    /// <summary>
    /// Records whether the last check saw the cooldown active, so markers refresh once when the
    /// cooldown ends.
    /// </summary>
    private bool wasFireworksShowOnCooldown = false;

    #region MonoBehaviourMessages
    public void Awake()
    {
		// The property block is reused by every SetTintColorAndLevel call, so it must exist before
		// any tint is applied.
		materialPropertyBlock = new MaterialPropertyBlock();
    }
    #endregion
    #region Operations
    /// <summary>
    /// For a fresh entrance, sets the default price and stamps collection time as now, so no
    /// earlier time is paid out.
    /// </summary>
    public void InitializeParkEntrance()
	{
		currentPrice = SimulationParameters.GetDefaultStartingPriceValue();
		LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
	}

    /// <summary>
    /// Visiting a friend's park or a null save leaves the current fields untouched.
    /// </summary>
    public void LoadParkEntranceState(ParkEntranceSaveData parkEntranceSaveData)
    {
        if (SystemManager.IsVisitingFriendPark())
            return;
		
		if (parkEntranceSaveData == null)
			return;

        // Scenarios that forbid price changes ignore the saved price and fall back to the default.
        if (SystemManager.IsPlayingScenario() 
            && !ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice)
        {
			currentPrice = SimulationParameters.GetDefaultStartingPriceValue();
        }
        else
        {
            currentPrice = parkEntranceSaveData.currentPrice;
        }

        // A null or empty saved string keeps whatever LastCashCollectDateTime already held.
        if (parkEntranceSaveData.lastCashCollectDateTimeString != null && parkEntranceSaveData.lastCashCollectDateTimeString.Length > 0)
        {
            LastCashCollectDateTime = JsonUtilityX.String2DateTime(parkEntranceSaveData.lastCashCollectDateTimeString);
		}
		// A missing time, or one in the future (for example after a device clock change), is
		// replaced by now, so accrual never starts from a later moment.
		if ((!LastCashCollectDateTime.HasValue) || TimeManager.Instance.IsDateTimeInTheFuture(LastCashCollectDateTime))
		{
			LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
		}
		// The add time falls back to the collect time only when it is unset or in the future.
		if ((!lastCashAddDateTime.HasValue) || TimeManager.Instance.IsDateTimeInTheFuture(lastCashAddDateTime))
			lastCashAddDateTime = LastCashCollectDateTime;		
	}
	/// <summary>
	/// Load cash that can be generated while the game wasn't loaded.
	/// </summary>
	/// <param name="parkEntranceSaveData">Save data.</param>
	/// <returns>self.</returns>
	public ParkEntrance LoadAbstractParkEntrance(ParkEntranceSaveData parkEntranceSaveData)
	{
		// Offline earnings are measured from LastCashCollectDateTime, not from the last add time.
		LoadParkEntranceState(parkEntranceSaveData);

		if (currentPrice > 0)
		{
			// Hourly rate is peeps times price, e.g. 200 peeps at price 5 gives 1000.
			float cashFlow = SimulationManager.Instance.GetPeepsInThePark() * currentPrice;
			float regularTimePercentage;
			float boostedCashFlow;
			float boostedTimePercentage;
			TimeSpan? timePassed;
			MarketingCampaignsManager.Instance.GetBoostedCashFlow(LastCashCollectDateTime, cashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);
			// Only used as a gate; AddCashWithCalculatedParameters recomputes the same sum. E.g.
			// regular 0.75 × 1000 plus boosted 0.25 × 2000 gives 1250.
			float totalCashFlow = regularTimePercentage * cashFlow + boostedTimePercentage * boostedCashFlow;
			if (totalCashFlow > 0f)
			{
				AddCashWithCalculatedParameters(GetStorageAmount(), cashFlow, regularTimePercentage, boostedCashFlow,
					boostedTimePercentage, timePassed);
			}
		}
		return this;
	}

	/// <summary>
	/// Must run after the state has been loaded, since it accrues from the restored price and
	/// LastCashCollectDateTime.
	/// </summary>
	public void FinishParkEntranceLoading()
	{
		if (SystemManager.IsVisitingFriendPark())
			return;
		
		if (currentPrice > 0)
		{
			CoroutineRunner.RunCoroutine(AddCashOnLoad());
		}

        SetSecondaryIconMarkers();

        // Listens for level changes only while the player is below the heart-currency unlock
        // level; HandleEvent unregisters once it is reached. The flag blocks duplicate
        // registration if this runs again.
        if (!subscribedToLevelChangeEvents && Account.Instance.PlayerLevel < MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency)
        {
            EventSystem.Register(this, new Type[] { typeof(UIEvent) });
            subscribedToLevelChangeEvents = true;
        }
    }

    /// <summary>
    /// Collect and CollectFull from GetMarkerToShow match none of the branches below, so collect
    /// markers are never replaced here.
    /// </summary>
    public void SetSecondaryIconMarkers()
    {
        ParkEntityIconMarker.Marker iconMarker = GetMarkerToShow();
        bool fireworksCooldown = LandmarksManager.Instance.IsFireworksShowOnCooldown;

        // A fireworks marker is cleared while the show is on cooldown; iconMarker becomes None so
        // the free mini-game check below can still apply.
        if (iconMarker == ParkEntityIconMarker.Marker.FireworksShow && fireworksCooldown)
        {
            iconMarker = ParkEntityIconMarker.Marker.None;
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker.None);
        }
        else if (iconMarker == ParkEntityIconMarker.Marker.None || iconMarker == ParkEntityIconMarker.Marker.MiniGame)
        {
            // None or MiniGame is upgraded to the fireworks marker when the show is available and
            // the level is unlocked.
            if (!fireworksCooldown && Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency)
            {
                iconMarker = ParkEntityIconMarker.Marker.FireworksShow;
                ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(iconMarker);
            }
        }

        // Offered only when nothing else claimed the marker slot.
        if (iconMarker == ParkEntityIconMarker.Marker.None && MiniGamesManager.Instance.CanPlayFreeMiniGame())
        {
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker.MiniGame);
        }
    }

    /// <summary>
    /// Initialize park entrance for new loaded park. 
    /// </summary>
    public void InitializeParkEntranceForNewPark()
    {
        // Makes accrual for a new park start from the last collection time.
        lastCashAddDateTime = LastCashCollectDateTime;
    }
    #endregion
    #region MonoBehaviourMessages
    void Update()
    {
        // The countdown is reset to 0 rather than reduced by the interval, so the time past the
        // threshold is dropped each cycle.
        updateCountdown += Time.deltaTime;
        if (updateCountdown > CashUpdateFrequency)
        {
            AddCash();
            LandmarksManager landmarks = LandmarksManager.Instance;
            landmarks.GetFireworksShowCooldownTime();
            if (!landmarks.IsFireworksShowOnCooldown)
            {
                // Markers are refreshed only on the transition from cooldown to available, not on
                // every check.
                if (wasFireworksShowOnCooldown)
                {
                    wasFireworksShowOnCooldown = false;
                    SetSecondaryIconMarkers();
                }
            }
            else
            {
                wasFireworksShowOnCooldown = true;
            }

            updateCountdown = 0f;
        }
    }
    #endregion
    #region Custom Methods
    public int GetStorageAmount()
    {
        // Storage cap: cash is clamped to it, and cash at or above it means CollectFull.
        return SimulationManager.Instance.ParkEntranceStorage;
    }

    public float GetStorageAmountToCollect()
    {
        // Threshold at which the Collect marker appears.
        return SimulationManager.Instance.ParkEntranceStorageToCollect;
    }

	/// <summary>
	/// Catch-up accrual for the time since the last collection, run as a coroutine after loading.
	/// </summary>
	private IEnumerator AddCashOnLoad()
	{
		float actualCashFlow = SimulationManager.Instance.GetPeepsInThePark() * currentPrice;
		float regularTimePercentage;
		float boostedCashFlow;
		float boostedTimePercentage;
		TimeSpan? timePassed;
		MarketingCampaignsManager.Instance.GetBoostedCashFlow(LastCashCollectDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);

		float cashFlow = regularTimePercentage * actualCashFlow + boostedTimePercentage * boostedCashFlow;
		// No earnings means nothing to wait for.
		if (cashFlow == 0f)
			yield break;
		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(FIREWORKS_SOUND_DELAY_STOP_IN_SECONDS);
        // Polls once per second until storage is positive. With a storage of 0, the clamp in
        // AddCashWithCalculatedParameters would set cash to 0.
        while (GetStorageAmount() <= 0)
        {
			yield return waitForSecondsInstance;
		}
		AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
	}

	public void AddCash()
	{
		// Skips when storage is 0, when cash is already full, or when the entrance is free.
		if (GetStorageAmount() > 0
			&& GetMarkerToShow() != ParkEntityIconMarker.Marker.CollectFull && currentPrice != 0)
        {
			float actualCashFlow = SimulationManager.Instance.GetPeepsInThePark() * currentPrice;
			float regularTimePercentage;
			float boostedCashFlow;
			float boostedTimePercentage;
			TimeSpan? timePassed;
			// Measured from lastCashAddDateTime, so each call adds only the time since the
			// previous successful add.
			MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);
			AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow,
				boostedTimePercentage, timePassed);
		}
	}

	#region Collect Operations
	public bool IsFilledToCollect()
    {
        ParkEntityIconMarker.Marker iconMarker = GetMarkerToShow();

        return iconMarker == ParkEntityIconMarker.Marker.Collect || iconMarker == ParkEntityIconMarker.Marker.CollectFull;
    }

    /// <summary>
    /// The full check comes first. E.g. storage 1000, threshold 300: cash 500 gives Collect, cash
    /// 1000 gives CollectFull, cash 200 falls through to the marker currently shown, or None if
    /// there is none.
    /// </summary>
    public ParkEntityIconMarker.Marker GetMarkerToShow()
	{
        if (Cash >= GetStorageAmount())
        {
            return ParkEntityIconMarker.Marker.CollectFull;
        }

        if (Cash >= GetStorageAmountToCollect())
        {
            return ParkEntityIconMarker.Marker.Collect;
        }

        var iconMarker = ParkEntitiesIconMarkerManager.Instance.GetEntranceIconMarker();
        if (iconMarker != null)
            return iconMarker.currentMarker;
        else return ParkEntityIconMarker.Marker.None;
    }

    public void CollectCash(bool playVFX = true, bool shouldDelayLerp = false)
    {
        // Floors the balance, e.g. 12.7 pays 12; anything below 1 pays nothing, because the
        // overload returns early.
        CollectCash(Mathf.FloorToInt(cash), playVFX ,shouldDelayLerp);
    }

    /// <summary>
    /// Pays fame currency in water parks and soft currency otherwise. Objective and scenario goal
    /// updates happen only in the soft-currency path.
    /// </summary>
    public void CollectCash(int amount, bool playVFX, bool shouldDelayLerp)
    {
        if (amount < 1)
            return;

        if (playVFX)
        {
            PlayCollectVFX();
        }

        if (SystemManager.IsPlayingWaterPark())
        {
            // The old balance is read before adding so the HUD can animate from old to new. With
            // shouldDelayLerp the caller handles that animation.
            var currentCurrency = Wallet.Instance.FameCurrency;
            Wallet.Instance.AddFameCurrency((ulong)amount);
            if (!shouldDelayLerp)
            {
                MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView);
                if (mainHUDView != null)
                    mainHUDView.StartRefreshLerpFameCurrency(currentCurrency, Wallet.Instance.FameCurrency, false, true);
            }
        }
        else
        {
			ulong softCurrency = Wallet.Instance.SoftCurrency;
			Wallet.Instance.AddSoftCurrency((ulong)amount);

            if (!shouldDelayLerp)
            {
                MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUDView);
                if (mainHUDView != null)
                    mainHUDView.StartRefreshLerpSoftCurrency(softCurrency, Wallet.Instance.SoftCurrency);
            }

            EventSystem.Dispatch(ObjectiveEnum.CollectBuilding, null);

            ScenarioManager.Instance.SetGatherCoinsAmountGoal(amount);
        }
        // Both timestamps restart at now, so neither offline catch-up nor AddCash pays for time
        // before this collection.
        LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
		lastCashAddDateTime = TimeManager.Instance.GetDateTime();
        // The whole balance is cleared, including any fraction dropped by flooring, such as the
        // 0.7 above.
        cash = 0f;
        ParkManager.currentPark.SavePark();

		// Clears the marker first, then lets SetSecondaryIconMarkers offer fireworks or a
		// mini-game in its place.
		ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker.None);
        SetSecondaryIconMarkers();

        if (playVFX)
        {
            UIFeedbackView.AddCoinsCollectedUIElement(this.gameObject.transform.position, (ulong)amount, true);
        }
    }
    #endregion

    public void PlayCollectVFX()
    {
        if (SystemManager.IsPlayingWaterPark())
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.FameCollect);
        else SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);
        PlayCollectVFXRecursive(this.transform);
    }

    /// <summary>
    /// Searches children depth-first. A tagged child is played and its own children are not
    /// searched; an untagged child is searched further.
    /// </summary>
    private void PlayCollectVFXRecursive(Transform currentTransform)
    {
        for (int i = 0; i < currentTransform.childCount; i++)
        {
            Transform childTransform = currentTransform.GetChild(i);
            if (childTransform.CompareTag(TAG_COLLECT_VFX)) //Can't use CompareTags because there sometimes are prefabs that use this tag that are behind SetActive(false) which isn't detected here.
            {
                // A tagged child with a particle system is played; one without is activated
                // instead.
                ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    particleSystem.Play();
                }
                else
                {
                    childTransform.gameObject.SetActive(true);
                }
            }
            else
            {
                PlayCollectVFXRecursive(childTransform);
            }
        }
    }

    public void PlayFireworksShow()
    {
        // Stopping the pending stop coroutine restarts the full show length when the show is
        // triggered again.
        if (fireworksShowCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(fireworksShowCoroutine);
        }

        if (fireworksParticleSystems != null && fireworksParticleSystems.Length > 0)
        {
            int length = fireworksParticleSystems.Length;
            for (int i = 0; i < length; i++)
            {
                fireworksParticleSystems[i].Play();
            }

            // The audio source is created once, positioned at the fireworks' parent and set as
            // looping linear-rolloff 3D sound audible up to 100 units. Later shows only re-enable
            // it, and with playOnAwake set, enabling starts playback again.
            if (fireworksAudioSource == null)
            {
                fireworksAudioSource = SoundManager.Instance.AddSfxObject(true);
                fireworksAudioSource.transform.SetParent(fireworksParticleSystems[0].transform.parent);
                fireworksAudioSource.transform.localPosition = Vector3.zero;
                fireworksAudioSource.spatialBlend = 1f;
                fireworksAudioSource.rolloffMode = AudioRolloffMode.Linear;
                fireworksAudioSource.maxDistance = 100f;
                fireworksAudioSource.dopplerLevel = 0f;
                fireworksAudioSource.loop = true;
                fireworksAudioSource.volume = 1f;
                fireworksAudioSource.playOnAwake = true;
                fireworksAudioSource.clip = SoundManager.Instance.SoundBank.LevelUpFireworks;
                fireworksAudioSource.Play();
            }
            else
            {
                fireworksAudioSource.enabled = true;
            }
        }
        // Hearts restart only when there are heart objects; sound starts only when fireworks
        // particle systems exist.
        if (heartsVFXCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(heartsVFXCoroutine);
        }
        if (heartsVFX != null && heartsVFX.Length > 0)
        {
            heartsVFXCoroutine = PlayHeartsVFXContinuously();
            CoroutineRunner.RunCoroutine(heartsVFXCoroutine);
        }

        fireworksShowCoroutine = StopFireworksShow();
        CoroutineRunner.RunCoroutine(fireworksShowCoroutine);
    }

    /// <summary>
    /// Loops until stopped by StopFireworksShow or Dispose. Each pass deactivates every heart
    /// object and reactivates them a frame later, then waits the hearts pause.
    /// </summary>
    private IEnumerator PlayHeartsVFXContinuously()
    {
        while (true)
        {
            int length = heartsVFX.Length;
            for (int i = 0; i < length; i++)
            {
                heartsVFX[i].SetActive(false);
            }

            yield return null;

            for (int i = 0; i < length; i++)
            {
                heartsVFX[i].SetActive(true);
            }

            yield return heartsVFPausXWaitForSeconds;
        }
    }

    /// <summary>
    /// After the show length it stops the particles and hearts, then waits one more second before
    /// disabling the sound, so the audio trails the visuals.
    /// </summary>
    private IEnumerator StopFireworksShow()
    {
        yield return fireworksShowWaitForSeconds;

        if (fireworksParticleSystems != null && fireworksParticleSystems.Length > 0)
        {
            int length = fireworksParticleSystems.Length;
            for (int i = 0; i < length; i++)
            {
                fireworksParticleSystems[i].Stop();
            }
        }

        if (heartsVFXCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(heartsVFXCoroutine);
            heartsVFXCoroutine = null;
        }

        yield return fireworksSoundStopWaitForSeconds;

        if (fireworksAudioSource != null)
        {
            fireworksAudioSource.enabled = false;
        }

        // Clearing the handle shows no stop is pending.
        fireworksShowCoroutine = null;
    }

    public string GetName()
    {
        return PARK_ENTRANCE_NAME;
    }

    public int GetHourlyRevenue()
    {
        // The peeps boost is a multiplier on peeps, e.g. 100 peeps with a 0.2 boost add 20, and at
        // price 3 give floor(120 × 3) = 360.
        float peepsCount = SimulationManager.Instance.GetPeepsInThePark();
        float peepsBoost = peepsCount * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost(true);
        return Mathf.FloorToInt((peepsCount + peepsBoost) * currentPrice);
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus()
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus();
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus(int price)
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus(price);
    }

    public void Dispose()
    {
        if (fireworksShowCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(fireworksShowCoroutine);
            fireworksShowCoroutine = null;
        }
        if (heartsVFXCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(heartsVFXCoroutine);
            heartsVFXCoroutine = null;
        }
        // The marker is removed only if the marker manager is still active.
        if (ParkEntitiesIconMarkerManager.IsActive())
            ParkEntitiesIconMarkerManager.Instance.RemoveParkEntranceIconMarker();
	}

	public void TintParkEntranceBuilding(Color colorToTint)
	{
		// Passes level 0 as the shader's toggle value along with the colour.
		SetTintColorAndLevel(colorToTint, 0f);
	}

	public void RemoveParkEntranceBuildingTint()
	{
		// Removes the tint by hiding the tint object; the property block keeps its values.
		if (parkEntranceBuildingForTinting != null)
		{
			parkEntranceBuildingForTinting.SetActive(false);
		}
	}

	/// <summary>
	/// The overrides go through a property block on the renderer, leaving the shared material
	/// unchanged, and the tint object is shown afterwards even if it has no Renderer.
	/// </summary>
	private void SetTintColorAndLevel(Color colorToTint, float level)
	{
		if (parkEntranceBuildingForTinting != null)
		{
			materialPropertyBlock.SetFloat(Park.TogglePropertyID, level);
			materialPropertyBlock.SetColor(Park.ColorPropertyID, colorToTint);

			Renderer renderer = parkEntranceBuildingForTinting.GetComponent<Renderer>();
			if (renderer != null)
			{
				renderer.SetPropertyBlock(materialPropertyBlock);
			}
			parkEntranceBuildingForTinting.SetActive(true);
		}
	}

	private void AddCashWithCalculatedParameters(int storage, float actualCashFlow, float regularTimePercentage,
		float boostedCashFlow, float boostedTimePercentage, TimeSpan? timePassed)
	{
		if (timePassed.HasValue)
		{
			// The rate is per hour, so it is divided by 60 and multiplied by minutes. E.g. an
			// effective 1250 per hour over 12 minutes adds 1250 / 60 × 12 = 250.
			float cashToAdd = (regularTimePercentage * actualCashFlow + boostedTimePercentage * boostedCashFlow) / 60f * (float)timePassed.Value.TotalMinutes;
			if (cashToAdd > 0)
			{
				cash += cashToAdd;
				// Clamped to storage, so time beyond a full store earns nothing.
				if (cash >= storage)
					cash = storage;
				lastCashAddDateTime = TimeManager.Instance.GetDateTime();
			}
		}
		// Unity's overloaded null check catches a destroyed entrance, which can happen when the
		// load coroutine finishes late. The marker is refreshed even when no time passed.
		if (this != null && gameObject != null)
			ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(GetMarkerToShow());
	}

    public int GetCurrentPrice()
    {
        return currentPrice;
    }

    /// <summary>
    /// Negative prices are ignored. Going to 0 pays out the balance before the price changes. Going
    /// from 0 to positive restarts both timestamps, so no income is paid for the time it was free.
    /// </summary>
    public void SetCurrentPrice(int newPrice)
    {
        if (newPrice < 0)
            return;

        // User is changing the Entrance price to 0 manually.
        if (newPrice == 0 && cash > 0f)
        {
            CollectCash(playVFX: true, shouldDelayLerp: false);
        }

        // User is loading the price for the first time or is changing the Entrace price manually from 0.
        if (currentPrice == 0 && newPrice > 0)
        {
            // Resets the Cash add timer to avoid getting the total fees.
            lastCashAddDateTime = TimeManager.Instance.GetDateTime();
            LastCashCollectDateTime = lastCashAddDateTime;
        }

        currentPrice = newPrice;
    }

    /// <summary>
    /// Level events unsubscribe and refresh markers once the heart-currency unlock level is
    /// reached; other UI events are ignored.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.AddLevelEvent:
                case UIEvent.SetLevelEvent:
                    if (Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockHeartCurrency)
                    {
                        EventSystem.Unregister(this, new Type[] { typeof(UIEvent) });
                        subscribedToLevelChangeEvents = false;
                        SetSecondaryIconMarkers();
                    }
                    break;
                default:
                    break;
            }
        }
    }
    #endregion
}
