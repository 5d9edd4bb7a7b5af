/*
 * Screen-space marker for one locked park expansion that shows why the land cannot be bought yet,
 * or offers to buy it. Initialize fills the price texts, picks a marker state through
 * UpdateIconMakerToUse, stores a world anchor above the expansion's middle and subscribes to
 * localization events. SetMarker then drives UpdateBubbleVisitibilities, which switches the
 * content objects for that state, with a separate set for water park play.
 * ParkExpansionIconMarkerManager opens the buy bubble with ShowBuyLandBubble and closes it with
 * CloseBuyLandBubble, and touch handlers registered a frame after opening ask the manager to close
 * it on the next tap. While any marker element is visible, LateUpdate projects the anchor to the
 * screen every few frames.
 */
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ParkExpansionIconMarker : MonoBehaviour, IEventObserver
{
	/// <summary>
	/// States chosen by UpdateIconMakerToUse, which checks level first, then adjacency, then
	/// purchasability.
	/// </summary>
	public enum ParkExpansionMarker
	{
		None,
		TooLowLevel,
		NotAdjacentToUnlockedArea,
		ConfirmBuyBubble
	}

	private ParkExpansion parkExpansion;

	/// <summary>
	/// Height of the anchor above the ground; SetIconMarkerPosition writes the same value, 30.
	/// </summary>
	private const int ICON_MARKER_HEIGHT = 30;

	/// <summary>
	/// Passed as the last two size arguments of the on-camera test, while its half,
	/// ICON_MARKER_CAMERA_HALF_OFFSET, fills the first two.
	/// </summary>
	private const int ICON_MARKER_CAMERA_OFFSET = 700;

	private const int ICON_MARKER_CAMERA_HALF_OFFSET = 350;

	/// <summary>
	/// World anchor, set once in SetIconMarkerPosition and projected to the screen by
	/// UpdatePosition.
	/// </summary>
	private Vector3 iconMarkerPosition;

	/// <summary>
	/// With None, UpdatePosition never moves the marker. CloseBuyLandBubble restores the
	/// exclamation bubble button only for ConfirmBuyBubble.
	/// </summary>
	private ParkExpansionMarker currentMarker;

	[SerializeField]
	private Button exclamationMarkButton;

	[SerializeField]
	private RectTransform buyLandBubble;

	[SerializeField]
	private RectTransform requiredLevelBubbleContent;

	[SerializeField]
	private RectTransform requiredAdjacentLandContent;

	[SerializeField]
	private RectTransform confirmBuyBubbleContent;

	[SerializeField]
	private Button exclamationMarkBubbleButton;

	[SerializeField]
	private GameObject unlockWithTicketsContent;

	[SerializeField]
	private Text levelRequiredText;

	[SerializeField]
	private Text priceCoinsText;

	[SerializeField]
	private Text priceTicketsText;

	[Space]
	[SerializeField]
	private GameObject waterParkBuyLandBubble;

	[SerializeField]
	private GameObject waterParkConfirmBuyBubbleContent;

	[SerializeField]
	private GameObject waterParkRequiredAdjacentLandContent;

	[SerializeField]
	private Text waterParkPriceFameText;

	[SerializeField]
	private Text waterParkPriceTicketsText;

	/// <summary>
	/// Frames counted since the last reposition in LateUpdate.
	/// </summary>
	private int counter;

	/// <summary>
	/// Result of the previous on-camera test, which lets UpdatePosition move the marker one last
	/// time on the frame it leaves the screen.
	/// </summary>
	private bool isOnScreen;

	private static readonly string park_expansion__bubble_required_level = "park_expansion__bubble_required_level";

	private static readonly string blank_space = " ";

	/// <summary>
	/// Non-null while the coroutine is pending, which stops ShowBuyLandBubble from starting a
	/// second copy.
	/// </summary>
	private IEnumerator registerCoroutine;

	/// <summary>
	/// Non-null while DelayClose is pending, so a second touch in the same frame starts no second
	/// close.
	/// </summary>
	private IEnumerator closeCoroutine;

	/// <summary>
	/// Must run before any other member, because every path reads parkExpansion. Unlocked
	/// expansions get the None state and no price texts. On every path the marker hands itself to
	/// the expansion and sets its anchor.
	/// </summary>
	public void Initialize(ParkExpansion parkExpansion)
	{
		this.parkExpansion = parkExpansion;
		if (parkExpansion.IsLocked())
		{
			Localization instance = Localization.Instance;
			// UpdateIconMakerToUse below sets this button again through the chosen state.
			exclamationMarkBubbleButton.gameObject.SetActive(parkExpansion.IsPurchasable());
			if (SystemManager.IsPlayingWaterPark())
			{
				waterParkPriceFameText.text = instance.StringFormatGameCurrency(parkExpansion.CostToPurchase);
				waterParkPriceTicketsText.text = instance.StringFormatGameCurrency(parkExpansion.CostTicketsToPurchase);
			}
			else
			{
				priceCoinsText.text = instance.StringFormatGameCurrency(parkExpansion.CostToPurchase);
				priceTicketsText.text = instance.StringFormatGameCurrency(parkExpansion.CostTicketsToPurchase);
			}
			UpdateIconMakerToUse();
		}
		else
		{
			SetMarker(ParkExpansionMarker.None);
		}
		parkExpansion.SetIconMarkerReference(this);
		SetIconMarkerPosition();
		EventSystem.Register(this, typeof(LocalizationEvent));
	}

	/// <summary>
	/// Throttles repositioning. If GetFramesToSkip returns 2, the post-increment test sees counter
	/// values 0, 1, 2 and passes on the third call, so UpdatePosition runs once every three frames
	/// before counter resets. If it returns 0, it runs every frame.
	/// </summary>
	public void LateUpdate()
	{
		if (exclamationMarkButton.gameObject.activeSelf || buyLandBubble.gameObject.activeSelf || waterParkBuyLandBubble.activeSelf)
		{
			int num = counter;
			counter = num + 1;
			if (num >= QualitySettings.Instance.GetFramesToSkip())
			{
				UpdatePosition();
				counter = 0;
			}
		}
	}

	/// <summary>
	/// The order matters: a level requirement hides an adjacency problem, and only an expansion
	/// that passes both and is purchasable gets ConfirmBuyBubble. Otherwise it falls to None.
	/// Unlocked expansions keep their current state.
	/// </summary>
	public void UpdateIconMakerToUse()
	{
		if (!parkExpansion.IsLocked())
		{
			return;
		}
		if (!parkExpansion.IsRequiredLevelToBuy())
		{
			SetMarker(ParkExpansionMarker.TooLowLevel);
		}
		else if (!parkExpansion.HasAdjacentUnlockedArea())
		{
			SetMarker(ParkExpansionMarker.NotAdjacentToUnlockedArea);
		}
		else if (parkExpansion.IsPurchasable())
		{
			SetMarker(ParkExpansionMarker.ConfirmBuyBubble);
		}
		else
		{
			SetMarker(ParkExpansionMarker.None);
		}
	}

	private void SetMarker(ParkExpansionMarker parkExpansionMarker)
	{
		currentMarker = parkExpansionMarker;
		UpdateBubbleVisitibilities();
	}

	public void UpdateBubbleVisitibilities()
	{
		// Water park play has no required-level content, so TooLowLevel hides everything there,
		// just as None does.
		if (SystemManager.IsPlayingWaterPark())
		{
			switch (currentMarker)
			{
			case ParkExpansionMarker.NotAdjacentToUnlockedArea:
				waterParkRequiredAdjacentLandContent.SetActive(value: true);
				waterParkConfirmBuyBubbleContent.gameObject.SetActive(value: false);
				exclamationMarkBubbleButton.gameObject.SetActive(value: false);
				break;
			case ParkExpansionMarker.ConfirmBuyBubble:
				waterParkRequiredAdjacentLandContent.SetActive(value: false);
				waterParkConfirmBuyBubbleContent.gameObject.SetActive(value: true);
				exclamationMarkBubbleButton.gameObject.SetActive(value: true);
				break;
			case ParkExpansionMarker.TooLowLevel:
			case ParkExpansionMarker.None:
			default:
				DisableAllBubbles();
				break;
			}
			return;
		}
		switch (currentMarker)
		{
		case ParkExpansionMarker.NotAdjacentToUnlockedArea:
			requiredAdjacentLandContent.gameObject.SetActive(value: true);
			requiredLevelBubbleContent.gameObject.SetActive(value: false);
			confirmBuyBubbleContent.gameObject.SetActive(value: false);
			exclamationMarkBubbleButton.gameObject.SetActive(value: false);
			break;
		case ParkExpansionMarker.TooLowLevel:
			requiredAdjacentLandContent.gameObject.SetActive(value: false);
			requiredLevelBubbleContent.gameObject.SetActive(value: true);
			confirmBuyBubbleContent.gameObject.SetActive(value: false);
			exclamationMarkBubbleButton.gameObject.SetActive(value: false);
			// The ticket option appears only when the land already touches unlocked land, which
			// means the level is the only thing blocking it.
			unlockWithTicketsContent.SetActive(parkExpansion.HasAdjacentUnlockedArea());
			break;
		case ParkExpansionMarker.ConfirmBuyBubble:
			requiredAdjacentLandContent.gameObject.SetActive(value: false);
			requiredLevelBubbleContent.gameObject.SetActive(value: false);
			confirmBuyBubbleContent.gameObject.SetActive(value: true);
			exclamationMarkBubbleButton.gameObject.SetActive(value: true);
			break;
		case ParkExpansionMarker.None:
		default:
			DisableAllBubbles();
			break;
		}
	}

	/// <summary>
	/// Subscribes after a one-frame wait. Without the wait, a touch-ended event in the opening
	/// frame could reach OnSingleTouchEndedHandler and close the bubble just shown.
	/// </summary>
	private IEnumerator RegisterInputEvents()
	{
		yield return null;
		// World touches and UI touches both lead to the same handler, so a tap anywhere can close
		// the bubble.
		InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
		registerCoroutine = null;
	}

	private void UnregisterInputEvents()
	{
		InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
		InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
	}

	/// <summary>
	/// A world tap and a UI tap in the same frame both arrive here; the null check lets only one
	/// DelayClose run.
	/// </summary>
	private void OnSingleTouchEndedHandler(Vector2 currentPosition)
	{
		if (closeCoroutine == null)
		{
			closeCoroutine = DelayClose();
			CoroutineRunner.RunCoroutine(closeCoroutine);
		}
	}

	/// <summary>
	/// Waits one frame, then asks the manager to close only if a buy bubble is still open, so
	/// nothing happens if something else has already closed it.
	/// </summary>
	private IEnumerator DelayClose()
	{
		yield return null;
		if (buyLandBubble.gameObject.activeSelf || waterParkBuyLandBubble.activeSelf)
		{
			ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
		}
		closeCoroutine = null;
	}

	public void ShowBuyLandBubble()
	{
		// Hidden while the bubble is open; CloseBuyLandBubble brings it back for ConfirmBuyBubble.
		exclamationMarkBubbleButton.gameObject.SetActive(value: false);
		if (SystemManager.IsPlayingWaterPark())
		{
			waterParkBuyLandBubble.SetActive(value: true);
		}
		else
		{
			// Joins the localized label, a space and the required level, e.g. the label followed
			// by " 12".
			levelRequiredText.text = Localization.Instance.GetLocalizedString(park_expansion__bubble_required_level) + blank_space + parkExpansion.PlayerLevelRequirement;
			buyLandBubble.gameObject.SetActive(value: true);
		}
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen, 1f);
		if (registerCoroutine == null)
		{
			registerCoroutine = RegisterInputEvents();
			CoroutineRunner.RunCoroutine(registerCoroutine);
		}
	}

	/// <summary>
	/// Hides both bubble variants whatever the mode and drops the touch subscriptions added by
	/// RegisterInputEvents.
	/// </summary>
	public void CloseBuyLandBubble()
	{
		UnregisterInputEvents();
		waterParkBuyLandBubble.SetActive(value: false);
		buyLandBubble.gameObject.SetActive(value: false);
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose, 1f);
		if (currentMarker == ParkExpansionMarker.ConfirmBuyBubble)
		{
			exclamationMarkBubbleButton.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// The anchor takes the expansion middle's X and Z but uses height 30 in place of its Y.
	/// </summary>
	private void SetIconMarkerPosition()
	{
		Vector3 middlePosition = parkExpansion.GetMiddlePosition();
		iconMarkerPosition = new Vector3(middlePosition.x, 30f, middlePosition.z);
	}

	/// <summary>
	/// Moves the marker when it is on screen, when forced, or once on the frame it leaves the
	/// screen (isOnScreen true, onScreen false), so that last projected position is applied. Later
	/// off-screen frames do not move it.
	/// </summary>
	public void UpdatePosition(bool force = false)
	{
		if (currentMarker != ParkExpansionMarker.None)
		{
			bool onScreen = CameraUtils.Is2DObjectOnCamera(iconMarkerPosition, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_HALF_OFFSET, ICON_MARKER_CAMERA_OFFSET, ICON_MARKER_CAMERA_OFFSET, out Vector3 screenPosition);
			if (onScreen || force || (isOnScreen && !onScreen))
			{
				base.gameObject.transform.position = screenPosition;
			}
			isOnScreen = onScreen;
		}
	}

	private void DisableAllBubbles()
	{
		waterParkBuyLandBubble.SetActive(value: false);
		buyLandBubble.gameObject.SetActive(value: false);
		requiredLevelBubbleContent.gameObject.SetActive(value: false);
		confirmBuyBubbleContent.gameObject.SetActive(value: false);
		exclamationMarkBubbleButton.gameObject.SetActive(value: false);
		requiredAdjacentLandContent.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Goes through the manager so that any other open bubble closes first.
	/// </summary>
	public void UI_ExlamationMarkButton()
	{
		ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(parkExpansion.ParkExpansionID);
	}

	/// <summary>
	/// Charges fame in water park play and coins otherwise, both from CostToPurchase. The buy event
	/// fires only when the wallet consume call returns true.
	/// </summary>
	public void UI_BuyButton()
	{
		if (SystemManager.IsPlayingWaterPark())
		{
			if (Wallet.Instance.ConsumeFameCurrency(parkExpansion.CostToPurchase))
			{
				parkExpansion.CallBuyEventHandler(CurrencyTypeEnum.Fame);
			}
		}
		else if (Wallet.Instance.ConsumeSoftCurrency(parkExpansion.CostToPurchase))
		{
			parkExpansion.CallBuyEventHandler(CurrencyTypeEnum.Coin);
		}
	}

	/// <summary>
	/// Ticket purchases use CostTicketsToPurchase in both modes.
	/// </summary>
	public void UI_BuyWithTicketButton()
	{
		if (Wallet.Instance.ConsumeHardCurrency(parkExpansion.CostTicketsToPurchase))
		{
			parkExpansion.CallBuyEventHandler(CurrencyTypeEnum.Ticket);
		}
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		// Only LocalizationEvent.LanguageChanged is handled. Prices are reformatted for the current language,
		// and each text is skipped if it is null.
		if (!(gameEvent is LocalizationEvent) || (LocalizationEvent)gameEvent != LocalizationEvent.LanguageChanged)
		{
			return;
		}
		Localization instance = Localization.Instance;
		if (SystemManager.IsPlayingWaterPark())
		{
			if (waterParkPriceFameText != null)
			{
				waterParkPriceFameText.text = instance.StringFormatGameCurrency(parkExpansion.CostToPurchase);
			}
			if (waterParkPriceTicketsText != null)
			{
				waterParkPriceTicketsText.text = instance.StringFormatGameCurrency(parkExpansion.CostTicketsToPurchase);
			}
		}
		else
		{
			if (priceCoinsText != null)
			{
				priceCoinsText.text = instance.StringFormatGameCurrency(parkExpansion.CostToPurchase);
			}
			if (priceTicketsText != null)
			{
				priceTicketsText.text = instance.StringFormatGameCurrency(parkExpansion.CostTicketsToPurchase);
			}
		}
	}

	/// <summary>
	/// Unsubscribes from input and localization events before destroying the GameObject;
	/// RemoveParkExpansionIconMarker calls this and then removes the dictionary entry.
	/// </summary>
	public void Dispose()
	{
		UnregisterInputEvents();
		EventSystem.Unregister(this, typeof(LocalizationEvent));
		parkExpansion = null;
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
