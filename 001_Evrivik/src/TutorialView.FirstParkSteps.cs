/*
 * Runs the tutorial steps about the first park and checks whether other tutorial sequences should
 * start. Each step coroutine turns off all input dispatch, then turns back on only the gestures
 * the step needs. It may also disable outside buttons, animate a hand marker, and poll fields set
 * elsewhere (LastTapEntity, LastHoldEntity, LastDestinationPosition, the
 * needMove/Rotate/ZoomCamera counters) until the player acts, then call FinishStep(false). The
 * static Check methods combine sequence completion in TutorialManager with game state such as
 * owned cards, the wallet and park entities, then dispatch a tutorial event. DisableAllButtons and
 * EnableAllButtons share buttonsList and togglesList, so whatever one turns off the other can
 * restore.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public partial class TutorialView : Evrivik.RCTM.Views.BaseView, Evrivik.RCTM.Events.IEventObserver {

	

	private IEnumerator InsertMenu() {
		
		// Everything recorded by an earlier DisableAllButtons is restored first, so the insert
		// button's interactable state is the last one set.
		EnableAllButtons();
		EnableInteractableButtons(CoasterBuilderHUDView_AddSpecialInsertButton);

		yield return null;
	}

	/// <summary>
	/// Loops a drag hint and never calls FinishStep. Each pass moves Marker from DragStart to
	/// DragEnd, waits, and starts a new copy of itself.
	/// </summary>
	private IEnumerator DragMerryGoRound() {

		// Dispatch is cleared first, so only the flags set below are active during this step.
		InputSystem.DisableAllDispatch ();
		InputSystem.OnUiDragEnable = true;
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;

		DisableAllButtons ();

		HandDown.enabled = true;

		float totalTime = 0.5f;
		float timeElapsed = 0.0f;

		while (timeElapsed < totalTime) {
			timeElapsed += Time.deltaTime;

			// On the last frame the fraction can pass 1; for example, 0.2 s frames give 0.6/0.5 =
			// 1.2. Vector3.Lerp clamps t to [0,1], so the marker stops exactly on DragEnd.
			Marker.transform.position = Vector3.Lerp (DragStart.position, DragEnd.position, timeElapsed/totalTime);
			yield return null;
		}

		yield return waitFor0_5SecondsInstance;

		// A fresh coroutine is started, and this one then ends with yield break, so only one copy
		// runs per chain at a time.
		StartCoroutine (DragMerryGoRound ());

		yield break;
	}

	/// <summary>
	/// Shows MovingTiles at a fixed spot and waits until the reported drop destination reaches the
	/// target tile. It then hides the tiles, opens the entity editor HUD and finishes the step.
	/// </summary>
	private IEnumerator DropMerryGoRound() {

		EnableAllButtons ();
		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;

		// Cleared so that a destination left over from earlier input cannot end the wait below at
		// once.
		LastDestinationPosition = Vector3.zero;

		// The original parent is kept so the tiles can be put back under it once the drop is done.
		Transform lastParent = MovingTiles.transform.parent;
		GameObject combiner = GameObject.FindGameObjectWithTag (ParkTileMeshCombiner);
		if (combiner)
			MovingTiles.transform.SetParent (combiner.transform);
		// SetParent keeps the world transform by default, which can change localScale under the
		// new parent, so the scale is reset after reparenting.
		MovingTiles.transform.localScale = Vector3.one;
		MovingTiles.transform.position = new Vector3 (20.0f, 0.0f, 0.0f);
		MovingTiles.SetActive (true);

		yield return new WaitForSeconds (1.0f);

		Vector3 needPosition = new Vector3 (-25.0f, 0.0f, -275.0f);

		// Vector3 == in Unity compares within a small tolerance, so the reported destination has
		// to land on (-25, 0, -275) almost exactly.
		for (; LastDestinationPosition != needPosition; ) {
			yield return null;
		}

		MovingTiles.transform.SetParent (lastParent);
		MovingTiles.SetActive (false);

		Evrivik.RCTM.Events.EventSystem.Dispatch(Evrivik.RCTM.GameState.GameStateEvent.OpenParkEntityEditorHUDView);

		FinishStep (false);

		yield break;
	}

	/// <summary>
	/// Stops the terraform tool view from closing and focuses the camera, which also starts the
	/// looping hand hint. It then re-checks connections every 0.5 s until the merry-go-round is
	/// connected to the entrance.
	/// </summary>
	private IEnumerator ConnectMerryGoRound() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		Evrivik.RCTM.Views.TerraformToolSelectionView.CanBeClosed = false;

		yield return StartCoroutine(FocusMerryGoRoundInner());

		ParkEntity merryGoRound = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
			if (entityList != null && entityList.Count > 0) {
				merryGoRound = entityList [0];
			}
		}

		for (;!merryGoRound.ConnectedToEntrance;) {
			yield return waitFor0_5SecondsInstance;
			// The connection check is dispatched on each pass, so ConnectedToEntrance is
			// re-evaluated after the player edits the ground.
			Evrivik.RCTM.Events.EventSystem.Dispatch(Evrivik.RCTM.GameState.GameStateEvent.CheckParkEntitiesConnections, true);
		}

		// ShowTerraformTutoHandMovement loops forever, so it is stopped here through the same
		// runner that started it in FocusMerryGoRoundInner.
		if (terraformTutoHandMovement != null) {
			HandLeft.enabled = false;
			Copper.Utils.CoroutineRunner.StopCoroutine (terraformTutoHandMovement);
			yield return waitFor0_1SecondsInstance;
		}

		// Closing is allowed again only after the connection exists, so the player cannot leave
		// the tool before finishing.
		Evrivik.RCTM.Views.TerraformToolSelectionView.CanBeClosed = true;
		FinishStep(false);
		yield break;
	}

	/// <summary>
	/// Turns on all input but makes the path and grass toggles non-interactable, so only camera
	/// gestures are useful. The step ends after a camera gesture and the input that follows it are
	/// over.
	/// </summary>
	private IEnumerator TerraformingDragCamera() {

		InputSystem.EnableAllDispatch ();
		Evrivik.RCTM.Views.TerraformToolSelectionView.CanBeClosed = false;

		GameObject pathTerraforming = GameObject.FindGameObjectWithTag (TerraformToolSelectionHUDView_PathImage);
		if (pathTerraforming) {
			Toggle toggle = pathTerraforming.GetComponent<Toggle> ();
			if (toggle) {
				toggle.interactable = false;
			}
		}


		GameObject grass = GameObject.FindGameObjectWithTag (TerraformToolSelectionHUDView_GrassImage);
		if (grass) {
			Toggle toggle = grass.GetComponent<Toggle> ();
			if (toggle) {
				toggle.interactable = false;
			}
		}

		HandMove.enabled = true;

		needMoveCamera = 0;
		needRotateCamera = 0;
		needZoomCamera = 0;

		// The loop runs only while all three counters are below 1, so any single gesture ends it.
		// For example, move 1, rotate 0 and zoom 0 exits.
		for (; needMoveCamera < 1 && needRotateCamera < 1 && needZoomCamera < 1 ;) {
			yield return null;
		}
		// Waits while InputSystem.HaveInput(true) reports input, so FinishStep runs only after the
		// finger that made the gesture is released.
		for (;InputSystem.HaveInput (true);) {
			yield return null;
		}

		FinishStep(false);
		Evrivik.RCTM.Views.TerraformToolSelectionView.CanBeClosed = true;

		// Reuses the toggles found at the start. A destroyed object tests false in Unity, so these
		// blocks skip it.
		if (pathTerraforming) {
			Toggle toggle = pathTerraforming.GetComponent<Toggle> ();
			if (toggle) {
				toggle.interactable = true;
			}
		}

		if (grass) {
			Toggle toggle = grass.GetComponent<Toggle> ();
			if (toggle) {
				toggle.interactable = true;
			}
		}

		yield break;
	}

	private IEnumerator ToggleFenceMenu()
	{
		GameObject fenceMenu = GameObject.FindGameObjectWithTag (TerraformToolSelectionHUDView_FenceImage);
		if (fenceMenu) {
			Toggle toggle = fenceMenu.GetComponent<Toggle> ();
			if (toggle) {
				// Invoking onValueChanged runs the listeners as if the fence toggle turned on,
				// without setting Toggle.isOn.
				toggle.onValueChanged.Invoke (true);
			}
		}

		yield return null;
	}

	private IEnumerator FillMerryGoRound() {

		// Cash is filled at once. The coin-collection check runs on the shared coroutine runner
		// and not on this view.
		FillMerryGoRoundNow ();
		Copper.Utils.CoroutineRunner.RunCoroutine(DispatchCoinCollection());
		yield return null;
	}
	/// <summary>
	/// Waits one frame, then starts the CoinCollection tutorial only if sequence 10042 is completed
	/// and 1005 is not.
	/// </summary>
	private IEnumerator DispatchCoinCollection() {
		yield return null;
		if(TutorialManager.Instance.IsSequenceCompleted(10042) && !TutorialManager.Instance.IsSequenceCompleted(1005))
		{
			Evrivik.RCTM.Events.EventSystem.Dispatch(TutorialEvent.Tutorial, CoinCollection);
		}
	}
	/// <summary>
	/// Fills the cash of the first entity with id Flat_MerryGoRound. Does nothing when there is no
	/// park or no such entity.
	/// </summary>
	public static void FillMerryGoRoundNow() {

		ParkEntity merryGoRound = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
			if (entityList != null && entityList.Count > 0) {
				merryGoRound = entityList [0];
				((CollectableBrick)merryGoRound.construction.GetBrick<CollectableBrick>()).FillCash ();
			}
		}
	}

	/// <summary>
	/// Allows taps only and disables outside buttons. The step finishes when the last tapped entity
	/// is the merry-go-round.
	/// </summary>
	private IEnumerator TapMerryGoRound() {

		LastTapEntity = null;
		InputSystem.DisableAllDispatch ();
		InputSystem.OnTapEnable = true;

		DisableAllButtons ();

		ParkEntity merryGoRound = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
			if (entityList != null && entityList.Count > 0) {
				merryGoRound = entityList [0];
			}
		}

		// If no merry-go-round was found, both sides are null after the reset above, so this loop
		// exits on the first check.
		for (; LastTapEntity != merryGoRound;) {
			yield return null;
		}

		EnableAllButtons ();

		FinishStep(false);

		yield break;
	}

	private IEnumerator UngrayHeader(){
		Copper.Module.ViewManagerSystem.ViewManager.Instance.SetGreyoutState (false, false);
		yield return null;
	}

	/// <summary>
	/// Records and disables every active Button outside this view and the overlay, except the
	/// settings button. It does the same for every Toggle, so EnableAllButtons can turn them back
	/// on.
	/// </summary>
	private void DisableAllButtons() {

		if (buttonsList == null) {
			buttonsList = new List<Button> ();
		}
		Button[] allButtons = UnityEngine.Object.FindObjectsOfType<Button>();
		Evrivik.RCTM.Views.MainHUDView mainHudView = Copper.Module.ViewManagerSystem.ViewManager.Instance.GetStayAliveView<Evrivik.RCTM.Views.MainHUDView> (Evrivik.RCTM.GeneratedEnums.ViewEnum.UI_MAIN_HUD);
		Button settingButton = (mainHudView != null)? mainHudView.GetSettingsButton() : null;
		// GameObject.Find looks up by name, and .transform is read directly, so an object with
		// that name must exist.
		Transform overlayTransform = GameObject.Find (OverlayEverything).transform;
		for (int i = 0, c = allButtons.Length; i < c; ++i) {
			// Only buttons that are currently enabled are taken, so a button disabled by something
			// else is not turned on later by EnableAllButtons.
			if(!allButtons[i].transform.IsChildOf(transform) && !allButtons[i].transform.IsChildOf(overlayTransform)
				&& allButtons[i].enabled && allButtons[i] != settingButton) {
				buttonsList.Add (allButtons [i]);
				allButtons [i].enabled = false;
			}
		}
		if (togglesList == null) {
			togglesList = new List<Toggle> ();
		}
		Toggle[] allToggles = UnityEngine.Object.FindObjectsOfType<Toggle>();
		for (int i = 0, c = allToggles.Length; i < c; ++i) {
			// Unlike buttons, toggles are recorded whatever their enabled state.
			if(!allToggles[i].transform.IsChildOf(transform) && !allToggles[i].transform.IsChildOf(overlayTransform)) {
				togglesList.Add (allToggles [i]);
				allToggles [i].enabled = false;
			}
		}
	}

	public static void CheckCanUpgradeMerryGoRound() {
		if (CanUpgradeMerryGoRound ()) {
			Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, string_CanUpgradeMerryGoRound);
		}
	}
	/// <summary>
	/// True only when sequence 11 is not done, the current park is the player's own, its first
	/// merry-go-round's card is upgradable, and the wallet holds the merge cost in soft currency.
	/// </summary>
	private static bool CanUpgradeMerryGoRound() {
		if (!TutorialManager.Instance.IsSequenceCompleted (11)) {
			ParkEntity merryGoRound = null;
			// A visited friend's merry-go-round is not the player's card: only the player's own park counts.
			if (ParkManager.currentPark && !Evrivik.RCTM.GameSystem.SystemManager.IsVisitingFriendPark ()) {
				List<ParkEntity> entityList = ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
				if (entityList != null && entityList.Count > 0) {
					merryGoRound = entityList [0];
				}
			}
			if (merryGoRound != null) {
				if (merryGoRound.parkEntityData.ownedCard.IsUpgradable ()) {
					ulong currentMergeCost = merryGoRound.parkEntityData.GetCostToMerge ();
					if (Evrivik.RCTM.Player.Wallet.Instance.HasEnoughSoftCurrency (currentMergeCost)) {
						return true;
					}
				}
			}
		}
		return false;
	}

	public static void CheckReceiveInfoBooth() {
		// This and each of the following CheckReceive methods dispatch their event when their
		// sequence is not completed and the card inventory holds an owned card with the given id.
		if (!TutorialManager.Instance.IsSequenceCompleted (4)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedInformationStation = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_Information);
			if (ownedInformationStation != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveInfoBooth);
			}
		}
	}
	public static void CheckReceiveMechaBooth() {
		if (!TutorialManager.Instance.IsSequenceCompleted (5)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedRepairBooth = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_Maintenance);
			if (ownedRepairBooth != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveMechaBooth);
			}
		}
	}
	public static void CheckReceiveJanitorBooth() {
		if (!TutorialManager.Instance.IsSequenceCompleted (24)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedJanitorBooth = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_Janitor);
			if (ownedJanitorBooth != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveJanitorBooth);
			}
		}
	}
	public static void CheckReceivePhotoBooth(){
		if (!TutorialManager.Instance.IsSequenceCompleted (26001)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedPhotoBooth = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_PhotoBooth);
			if (ownedPhotoBooth != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceivePhotoBooth);
			}
		}
	}
	public static void CheckReceiveEntertainerBooth() {
		if (!TutorialManager.Instance.IsSequenceCompleted (25)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedContestRing = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_Entertainer_Panda);
			if (ownedContestRing != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveEntertainerBooth);
			}
		}
	}
	public static void CheckReceiveCollector() {
		if (!TutorialManager.Instance.IsSequenceCompleted (30)) {
			Evrivik.RCTM.Cardulum.OwnedCard ownedCollector = Evrivik.RCTM.Cardulum.CardInventory.Instance.GetOwnedCardById (Utilities_Collector);
			if (ownedCollector != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveCollector);
			}
		}
	}
	/// <summary>
	/// This and CheckCardToGoldOnRecap exclude each other. Flip records sequence 32, which blocks
	/// Recap, and Recap records 31, which blocks Flip, so only the first one to run dispatches.
	/// </summary>
	public static void CheckCardToGoldOnFlip() {
		if (!TutorialManager.Instance.IsSequenceCompleted (31) 
			&& !TutorialManager.Instance.IsSequenceCompleted (32)) {
			Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, CardToGoldOnFlip);
			// The step and the sequence are added straight into TutorialManager's finished lists,
			// so IsSequenceCompleted(32) is true from this call on.
			TutorialManager.Instance.finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(32, 1));
			TutorialManager.Instance.finishedTutorialSeq.Add(32);
		}
	}
	public static void CheckCardToGoldOnRecap() {
		if (!TutorialManager.Instance.IsSequenceCompleted (32) 
			&& !TutorialManager.Instance.IsSequenceCompleted (31)) {
			Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, CardToGoldOnRecap);
			TutorialManager.Instance.finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(31, 1));
			TutorialManager.Instance.finishedTutorialSeq.Add(31);
		}
	}

	/// <summary>
	/// Only the first photo booth entity in the park is checked.
	/// </summary>
	public static bool CheckPhotoBoothIsConnected() {
		ParkEntity photoBooth = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Utilities_PhotoBooth);
			if (entityList != null && entityList.Count > 0) {
				photoBooth = entityList [0];
			}
		}
		if (photoBooth != null && photoBooth.ConnectedToEntrance) {
			return true;
		}
		return false;
	}
	/// <summary>
	/// Takes the first card in the pack whose entity data is ColorData. Dispatches only if the park
	/// already has at least one ride, restaurant or shop.
	/// </summary>
	public static void CheckReceiveColor(Evrivik.RCTM.Cardulum.CardPack pack) {
		if (!TutorialManager.Instance.IsSequenceCompleted (28)) {
			BaseCardData cardData = null;
			for(int i = 0, c = pack.GetCardsCount (); i < c; ++i) {
				Evrivik.RCTM.Cardulum.Card card = pack.GetCardsAt (i);

				if(card.entityData is ColorData) {
					cardData = card.entityData;
					break;
				}
			}
			if (cardData != null && ParkManager.currentPark != null) {
				if (ParkManager.currentPark.GetAllRidesCount () > 0 || ParkManager.currentPark.GetParkEntitiesCountByType (Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Resto) > 0
					|| ParkManager.currentPark.GetParkEntitiesCountByType (Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Shop) > 0) {
					Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, ReceiveColor);
				}
			}
		}
	}

	/// <summary>
	/// Dispatches if any shop pack priced in tickets is affordable. The scan stops at the first
	/// match.
	/// </summary>
	public static void CheckOnEnoughTicket() {
		if (!TutorialManager.Instance.IsSequenceCompleted (9)) {
			ShopPack enoughPack = null;
			for(int i = 0, c = Shop.shopPackDatabase.Count; i < c; ++i) {
				if(Shop.shopPackDatabase[i].priceType == Evrivik.RCTM.GeneratedEnums.CurrencyTypeEnum.Ticket
					&& Evrivik.RCTM.Player.Wallet.Instance.HasEnoughHardCurrency(Shop.shopPackDatabase[i].price, false)) {
					enoughPack = Shop.shopPackDatabase[i];
					break;
				}
			}
			if (enoughPack != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, string_OnEnoughTicketForPack);
			}
		}
	}

	/// <summary>
	/// Only runs in the main park. Any purchasable expansion is enough to dispatch.
	/// </summary>
	public static void CheckLevelUpForParkExpansion() {
		if (!TutorialManager.Instance.IsSequenceCompleted (7)) {
			ParkExpansion parkExpansion = null;
			if (ParkManager.currentParkManager != null && Evrivik.RCTM.GameSystem.SystemManager.IsPlayingMainPark ()) {
				ParkExpansion[] parkExpansions = ParkManager.currentParkManager.GetParkExpansions ();
				for (int i = 0, c = parkExpansions.Length; i < c; i++) {
					if (parkExpansions [i].IsPurchasable ()) {
						parkExpansion = parkExpansions [i];
						break;
					}
				}
			}
			if (parkExpansion != null) {
				Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, string_LevelUpForParkExpansion);
			}
		}
	}
	public static void CheckLevelUpForCoaster() {
		// The check is deferred by one frame through the shared runner.
		Copper.Utils.CoroutineRunner.RunCoroutine(CheckLevelUpForCoasterCoroutine());
	}
	public static IEnumerator CheckLevelUpForCoasterCoroutine() {
		yield return null;
		// Needs sequence 8003 not done, no open-pack ceremony lock, and step 5 of 8001 not
		// finished.
		if (!TutorialManager.Instance.IsSequenceCompleted (8003)
			&& !Evrivik.RCTM.Views.MainHUDView.triggerOpenPackCeremonyLock
			&& !TutorialManager.Instance.IsStepFinished(8001,5)) {
			TutorialSequenceData seq = TutorialManager.GetTutorial (8001, 1);
			if (seq != null) {
				// Either condition is enough. For example, with triggerLevel 6, a level-4 player
				// who owns cards from Pack_Tutorial_07 still qualifies.
				if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= seq.triggerLevel
					|| (Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= 4 && Evrivik.RCTM.Cardulum.CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07))) {
					if (CelebrationManager.IsInNormalGameState) {
						Evrivik.RCTM.Events.EventSystem.Dispatch (TutorialEvent.Tutorial, string_LevelUpForCoaster);
					}
				}
			}
		}
	}

	/// <summary>
	/// Hides the cone and re-enables recorded buttons, skipping destroyed ones, then empties
	/// buttonsList. Recorded toggles are also re-enabled.
	/// </summary>
	private void EnableAllButtons() {
		if (cone != null)
			cone.SetActive (false);

		if (buttonsList != null) {
			for (int i = 0, c = buttonsList.Count; i < c; ++i) {
				if (buttonsList [i]) {
					buttonsList [i].enabled = true;
				}
			}
			buttonsList.Clear ();
		}
		if (togglesList != null) {
			for (int i = 0, c = togglesList.Count; i < c; ++i) {
				Toggle thisToggle = togglesList[i];
				if(thisToggle != null){
					thisToggle.enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Allows drag, pinch and twist for placement and disables the cancel and place-more buttons.
	/// It does not call FinishStep itself.
	/// </summary>
	private IEnumerator PropPlacement() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;

		DisableInteractableButtons (ParkEditorHUDView_CancelButton);
		DisableInteractableButtons (ParkEditorHUDView_PlaceMoreButton);

		yield return null;
	}

	private IEnumerator SelectPeepCount() {
		// FindObjectOfType returns one active instance, and the bubble is pressed in code only if
		// one exists.
		NumberPeepsUIBubble bubble = UnityEngine.Object.FindObjectOfType<NumberPeepsUIBubble> ();
		if (bubble != null) {
			bubble.UI_BubblePressed ();
		}

		yield return null;
	}

    private IEnumerator SelectParkValue()
    {
        // Same approach as SelectPeepCount, but for the park value bubble.
        ParkValueUIBubble bubble = UnityEngine.Object.FindObjectOfType<ParkValueUIBubble>();
        if (bubble != null)
        {
            bubble.UI_BubblePressed();
        }

        yield return null;
    }

	/// <summary>
	/// Allows hold only. Any held entity finishes the step; the entity is not checked.
	/// </summary>
	private IEnumerator HoldProp() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnHoldEnable = true;

		LastHoldEntity = null;
		for(; LastHoldEntity == null;) {
			yield return null;
		}

		FinishStep(false);
		yield break;
	}

	/// <summary>
	/// Disables outside buttons and finishes after one counted camera move, followed by the input
	/// being released.
	/// </summary>
	private IEnumerator MoveCamera() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;

		DisableAllButtons ();
		HandMove.enabled = true;

		needMoveCamera = 0;

		for (; needMoveCamera < 1;) {
			yield return null;
		}
		for (;InputSystem.HaveInput (true);) {
			yield return null;
		}

		FinishStep(false);
		yield break;
	}

	/// <summary>
	/// Adds pinch to drag for the zoom gesture. Buttons stay as they were.
	/// </summary>
	private IEnumerator ZoomCamera() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;

		HandZoom.enabled = true;

		needZoomCamera = 0;

		for (; needZoomCamera < 1;) {
			yield return null;
		}
		for (;InputSystem.HaveInput (true);) {
			yield return null;
		}

		FinishStep(false);
		yield break;
	}

	/// <summary>
	/// Adds twist for rotation. Ends by re-enabling buttons, which restores any that an earlier
	/// DisableAllButtons, such as MoveCamera's, turned off.
	/// </summary>
	private IEnumerator RotateCamera() {

		InputSystem.DisableAllDispatch ();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;

		HandRotate.enabled = true;

		needRotateCamera = 0;

		for (; needRotateCamera < 1;) {
			yield return null;
		}
		for (;InputSystem.HaveInput (true);) {
			yield return null;
		}

		EnableAllButtons ();
		FinishStep(false);

		// Chains to the pack-opening tutorial when sequence 1001 is completed and 1002 is not.
		if(TutorialManager.Instance.IsSequenceCompleted(1001) && !TutorialManager.Instance.IsSequenceCompleted(1002))
		{
			Evrivik.RCTM.Events.EventSystem.Dispatch(TutorialEvent.Tutorial, HowToOpenAPack);
		}

		yield break;
	}

	private IEnumerator ResetCamera() {
		ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera> ();
		// The Vector2 is a position on the ground plane (x, z), as the focus methods show by
		// passing transform x and z.
		parkCamera.SetDestPos (new Vector2 (0.0f, -260.0f));
		parkCamera.SetZoomDist (13.0f);
		parkCamera.SetRotationPos (0.0f);

		yield return null;
	}

	/// <summary>
	/// Waits for ShowMainHUD to finish, then centers the camera on the first merry-go-round at zoom
	/// 13 and rotation 0.
	/// </summary>
	private IEnumerator FocusMerryGoRound() {
		yield return StartCoroutine (ShowMainHUD());

		ParkEntity merryGoRound = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
			if (entityList != null && entityList.Count > 0) {
				merryGoRound = entityList [0];
			}
		}

		if (merryGoRound != null) {
			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera> ();
			parkCamera.SetDestPos (new Vector2 (merryGoRound.gameObject.transform.position.x, merryGoRound.gameObject.transform.position.z));
			parkCamera.SetZoomDist (13.0f);
			parkCamera.SetRotationPos (0.0f);
		}

		yield break;
	}

	/// <summary>
	/// Like FocusMerryGoRound, but closes the mission bubble first. It also starts the endless hand
	/// hint and keeps it in terraformTutoHandMovement so ConnectMerryGoRound can stop it.
	/// </summary>
	private IEnumerator FocusMerryGoRoundInner() {
		yield return StartCoroutine (CloseMissionBubble());

		ParkEntity merryGoRound = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound);
			if (entityList != null && entityList.Count > 0) {
				merryGoRound = entityList [0];
			}
		}

		if (merryGoRound != null) {

			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera> ();
			parkCamera.SetDestPos (new Vector2(merryGoRound.gameObject.transform.position.x, merryGoRound.gameObject.transform.position.z));
			parkCamera.SetZoomDist (13.0f);
			parkCamera.SetRotationPos (0.0f);

			terraformTutoHandMovement = ShowTerraformTutoHandMovement (merryGoRound);

			Copper.Utils.CoroutineRunner.RunCoroutine(terraformTutoHandMovement);
		}

		yield break;
	}
	/// <summary>
	/// Never ends by itself. Each cycle recomputes screen points from the entity's entrance block,
	/// so the hint follows camera moves. For example, an entrance at (10, 20) gives a drag from
	/// block (12, 19) to (12, 17) over 1 s.
	/// </summary>
	private IEnumerator ShowTerraformTutoHandMovement(ParkEntity merryGoRound){
		WorldBlock mgrEntranceBlock = merryGoRound.GetEntrance ();
		World world = ParkManager.currentParkManager.GetWorld ();
		HandLeft.enabled = true;

		for(;;){
			Vector3 screenPosition;
			Evrivik.RCTM.Utils.CameraUtils.Is2DObjectOnCamera (world [mgrEntranceBlock.index.x+2, mgrEntranceBlock.index.y-1].Get3DPosition (),0,0,0,0, out screenPosition);
			TerraformTutoDragStart.position = screenPosition;

			Evrivik.RCTM.Utils.CameraUtils.Is2DObjectOnCamera (world [mgrEntranceBlock.index.x+2, mgrEntranceBlock.index.y-3].Get3DPosition (),0,0,0,0, out screenPosition);
			TerraformTutoDragEnd.position = screenPosition;

			float totalTime = 1.0f;
			float timeElapsed = 0.0f;

			while (timeElapsed < totalTime) {
				timeElapsed += Time.deltaTime;

				Marker.transform.position = Vector3.Lerp (TerraformTutoDragStart.position, TerraformTutoDragEnd.position, timeElapsed/totalTime);
				yield return null;
			}

			yield return waitFor0_1SecondsInstance;
		}
	}

	// Sequence 16, step 2: the same terraforming stroke, shown beside the merry-go-round.
	private IEnumerator TerraformingTutoHandMovementType2() {
		List<ParkEntity> entityList = ParkManager.currentPark ? ParkManager.currentPark.GetParkEntitiesById (Flat_MerryGoRound) : null;
		if (entityList != null && entityList.Count > 0) {
			// Yielding the enumerator runs the hint as a nested coroutine. Since it loops forever,
			// this step does not complete on its own.
			yield return ShowTerraformTutoHandMovement (entityList [0]);
		}
	}

	/// <summary>
	/// Focuses the first flat ride whose BreakableBrick reports IsBroken. The camera does not move
	/// if none is broken.
	/// </summary>
	private IEnumerator FocusBrokenRide() {
		yield return StartCoroutine (ShowMainHUD());

		ParkEntity brokenRide = null;
		if (ParkManager.currentPark) {
			List<ParkEntity> entityList =  ParkManager.currentPark.GetParkEntitiesByType (Evrivik.RCTM.GeneratedEnums.CardTypeEnum.FlatRide);
			if (entityList != null) {
				for (int i = 0, c = entityList.Count; i < c; ++i) {
					BreakableBrick breakable = entityList [i].construction.GetBrick<BreakableBrick> ();
					if (breakable != null && breakable.IsBroken) {
						brokenRide = entityList [i];
						break;
					}
				}
			}
		}

		if (brokenRide != null) {
			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera> ();
			parkCamera.SetDestPos (new Vector2 (brokenRide.gameObject.transform.position.x, brokenRide.gameObject.transform.position.z));
			parkCamera.SetZoomDist (13.0f);
			parkCamera.SetRotationPos (0.0f);
		}

		yield break;
	}

	private IEnumerator FocusParkExpansion() {
		yield return StartCoroutine (ShowMainHUD());

		ParkExpansion parkExpansion = null;
		if (ParkManager.currentParkManager != null && Evrivik.RCTM.GameSystem.SystemManager.IsPlayingMainPark ()) {
			ParkExpansion[] parkExpansions = ParkManager.currentParkManager.GetParkExpansions ();
			for (int i = 0, c = parkExpansions.Length; i < c; i++) {
				// The candidate is assigned before the test, so when none is purchasable the
				// camera goes to the last expansion in the array.
				parkExpansion = parkExpansions [i];
				if (parkExpansion.IsPurchasable ()) {
					break;
				}
			}
		}

		if (parkExpansion != null) {
			ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera> ();
			parkCamera.SetDestPos (new Vector2 (parkExpansion.transform.position.x, parkExpansion.transform.position.z));
			parkCamera.SetZoomDist (13.0f);
			parkCamera.SetRotationPos (0.0f);
		}

		yield break;
	}

	/// <summary>
	/// Waits for FocusTrain, then opens the icon marker bubbles of the train station.
	/// </summary>
	private IEnumerator FocusOpenTrain() {
		yield return StartCoroutine (FocusTrain());

		LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.TrainStation);

		yield return null;
	}
}
