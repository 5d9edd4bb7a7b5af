/*
 * Drives the panel shown while placing or editing a park entity or coaster. A caller passes a
 * ParkEditorViewCommandObject to UpdateView. UpdateView toggles the delete, sell, colour and
 * place-more controls, sets the disabled-button messages from placement validity and safety, and
 * fills the header from the entity's name and card rarity. It also slides the HUD elements out of
 * or back into view. UpdateView depends on the button disablers and park state cached in OnEnable.
 * Button handlers dispatch ParkEditorEvent values, some after a confirmation dialog, then remove
 * the view, while TransitionIn and TransitionOut take focus from and return it to the main HUD.
 */
using UnityEngine;
using Evrivik.RCTM.L10N;
using UnityEngine.UI;
using Evrivik.RCTM.ParkEditor;
using Copper.Module.ViewManagerSystem;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.MemoryManagement;

namespace Evrivik.RCTM.Views
{
	public class ParkEditorView : BaseView
	{
		/// <summary>
		/// UpdateView casts its data to this payload. The type field picks the branch, and the
		/// other fields drive button states, the header and panel hiding.
		/// </summary>
		public class ParkEditorViewCommandObject 
		{
			public ParkEditorView.ParkEditorViewCommand type;
			public bool placementValidity;
			public bool placementSafety;
			/// <summary>
			/// The creating, editing and place-more paths read this without a null check, so
			/// commands of those types must set it. Only the header step checks it for null.
			/// </summary>
			public ParkEntity parkEntity = null;
			public bool canBoxEntity;
			/// <summary>
			/// Only the EditingExistingCoaster branch reads this, to show or hide both the delete
			/// and sell groups.
			/// </summary>
			public bool shouldHidePanel;
		}

		public enum ParkEditorViewCommand
		{
			CreatingNewParkEntity,
			EditingExistingParkEntity,
			EditingExistingCoaster,
			/// <summary>
			/// Refreshes button states and messages only. It reuses canBuildMore, canBuyMore and
			/// canUpgradeMore from the last InitializePlaceMoreButton call.
			/// </summary>
			UpdatePlacementValidity
		}

		//Localization Strings
		private static readonly string invalidPlacementMessage = "park_editor__error__cant_place";
		private static readonly string unsafePlacementMessage = "view__coaster_builder__error__station_safe_zone";
		/// <summary>
		/// The dialog keys are resolved through Localization.Instance before display. The error
		/// keys are assigned to ShowTextOnButtonClick.Message as they stand.
		/// </summary>
		private static readonly string ConfirmToStoreMessage = "park_editor__dialog__confirm_to_store_text";
		private static readonly string ConfirmToStoreTitle = "park_editor__dialog__confirm_to_store_title";
		private static readonly string ConfirmToSellMessage = "park_editor__dialog__confirm_to_sell_text";
		private static readonly string ConfirmToSellTitle = "park_editor__dialog__confirm_to_sell_title";
		private static readonly string ConfirmToSellMessageWP = "park_editor__dialog__confirm_to_sell_text_waterpark";
		private static readonly string BuildMoreText = "view__placement_menu__button__place_more";
		private static readonly string BuyMoreText = "view__placement_menu__button__buy_more";
		private static readonly string NoMoreInstanceError = "view__error__grey_button__no_instance_remaining";
		private static readonly string NeedToUpgradeError = "view__error__grey_button__upgrade_to_place_more";
		private static readonly string NoMoreStoredError = "park_editor__error__no_stored";
		private static readonly string MaxEntitiesReachError = "park_editor__error__max_entities_reached";

		/// <summary>
		/// World-space Y that the HUD elements snap or tween to when hidden. The shown position is
		/// saved in hudElementsYPos during TransitionIn.
		/// </summary>
		private const float HiddenViewYPosition = 0f;
		private const float ViewHideAnimationTime = 0.25f;

		[SerializeField]
		private Button confirmButton = null;
		[SerializeField]
		private GameObject deleteButtonGroup = null;
		[SerializeField]
		private GameObject sellButtonGroup = null;
		[SerializeField]
		private Text headerText = null;
		[SerializeField]
		private Image headerBackground = null;
		[SerializeField]
		private GameObject colorButton = null;
		[SerializeField]
		private GameObject placeMoreGameObject = null;
		[SerializeField]
		private Image placeMoreButton = null;
		[SerializeField]
		private Text placeMoreText = null;
		[SerializeField]
		private Sprite buildMoreSprite = null;
		[SerializeField]
		private Sprite buyMoreSprite = null;
		[SerializeField]
		private Color lightBlueHeaderTextColor = new Color();
		[SerializeField]
		private Sprite lightBlueHeaderImage = null;
		[SerializeField]
		private Sprite royalBlueHeaderImage = null;
		[SerializeField]
		private Sprite orangeHeaderImage = null;
		[SerializeField]
		private Sprite purpleHeaderImage = null;
		[SerializeField]
		private Sprite legendaryHeaderImage = null;

		/// <summary>
		/// Lets UpdateView start a tween only when the hidden state actually changes. TransitionIn
		/// sets it true because the elements start at the hidden Y, so the first UpdateView with
		/// shouldHidePanel false slides them in.
		/// </summary>
		private bool isViewInHiddenState = false;
		/// <summary>
		/// Captured in TransitionIn before the elements are moved to the hidden Y. It stays 0 when
		/// hudElementsTransform is null, but every tween is skipped in that case.
		/// </summary>
		private float hudElementsYPos = 0f;

		[Space]
		[SerializeField]
		private Transform hudElementsTransform = null;

		private ParkEditorViewCommandObject dataObj;

		private ulong refundAmount = 0;

		private ShowTextOnButtonClick confirmButtonDisabler;
		private ShowTextOnButtonClick placeMoreButtonDisabler;

		/// <summary>
		/// Snapshot taken in OnEnable and not refreshed while the view stays enabled.
		/// </summary>
		private global::ParkEditor.ParkState currentParkState;
		/// <summary>
		/// Set by InitializePlaceMoreButton. canBuyMore and canUpgradeMore are assigned only on the
		/// regular-mode, nothing-stored branch, and otherwise keep their previous values.
		/// </summary>
		private bool canBuildMore = false;
		private bool canBuyMore = false;
		private bool canUpgradeMore = false;
		/// <summary>
		/// Set when the place-more button leads to buying. TransitionOut then does not give focus
		/// back to the main HUD.
		/// </summary>
		private bool isBuyingMore = false;

        private void OnEnable()
        {
            confirmButtonDisabler = confirmButton.GetComponent<ShowTextOnButtonClick>();
			placeMoreButtonDisabler = placeMoreButton.GetComponent<ShowTextOnButtonClick>();
			currentParkState = global::ParkEditor.GetCurrentParkState();
        }

        public override void UpdateView(object data)
		{
			// A null payload passes the cast and returns before anything changes.
			dataObj = (ParkEditorViewCommandObject)data;

			if (dataObj == null)
			{
				return;
			}


			// Invalid placement takes priority over unsafe placement for the confirm button's
			// message. When both flags are true the old message stays, but the button is enabled
			// then.
			if (dataObj.placementValidity == false)
			{
				confirmButtonDisabler.Message = invalidPlacementMessage;
			}
			else
			{
				if (dataObj.placementSafety == false)
				{
					confirmButtonDisabler.Message = unsafePlacementMessage;
				}
			}


			switch (dataObj.type)
			{
				case ParkEditorViewCommand.CreatingNewParkEntity:
					deleteButtonGroup.SetActive(false);
					sellButtonGroup.SetActive(false);
					colorButton.SetActive(false);
					// Passing true makes InitializePlaceMoreButton count the entity being placed
					// as one stored copy already used.
					bool isEntityBuildable = dataObj.parkEntity.parkEntityData.HasLevel();
					placeMoreGameObject.SetActive(isEntityBuildable);
					if(isEntityBuildable)
					{
						InitializePlaceMoreButton(true);
					}

					confirmButtonDisabler.SwitchButtonEffect((dataObj.placementValidity && dataObj.placementSafety));
					break;
				case ParkEditorViewCommand.EditingExistingParkEntity:
					deleteButtonGroup.SetActive(true);
					// Sell is offered only for entities with a nonzero placing cost.
					sellButtonGroup.SetActive(dataObj.parkEntity.GetPlacingCost() != 0);
					colorButton.SetActive(false);
					bool hasLevel = dataObj.parkEntity.parkEntityData.HasLevel();
					placeMoreGameObject.SetActive(hasLevel);
					if(hasLevel)
					{
						InitializePlaceMoreButton(false);
					}
					
				
					confirmButtonDisabler.SwitchButtonEffect((dataObj.placementValidity && dataObj.placementSafety));
					break;
				case ParkEditorViewCommand.EditingExistingCoaster:
					deleteButtonGroup.SetActive(dataObj.canBoxEntity);
					sellButtonGroup.SetActive(dataObj.canBoxEntity);
					colorButton.SetActive(false);
					placeMoreGameObject.SetActive(false);
					confirmButtonDisabler.SwitchButtonEffect((dataObj.placementValidity && dataObj.placementSafety));

					break;
				case ParkEditorViewCommand.UpdatePlacementValidity:
					// Message priority is invalid placement first, then empty storage in editor
					// mode, then an upgrade being needed, and otherwise no instances remaining.
					if(!dataObj.placementValidity)
					{
						placeMoreButtonDisabler.Message = invalidPlacementMessage;
					}
					else if(!canBuildMore && currentParkState == global::ParkEditor.ParkState.EditorMode)
					{
						placeMoreButtonDisabler.Message = NoMoreStoredError;
					}
					else if(canUpgradeMore)
					{
						placeMoreButtonDisabler.Message = NeedToUpgradeError;
					}
					else
					{
						placeMoreButtonDisabler.Message = NoMoreInstanceError;
					}

					// Enabled when placement is valid and either stored copies remain or, outside
					// editor mode, buying is allowed. For example, valid placement with
					// canBuildMore false, canBuyMore true and RegularMode gives true.
					placeMoreButtonDisabler.SwitchButtonEffect((dataObj.placementValidity && (canBuildMore || (canBuyMore && currentParkState != global::ParkEditor.ParkState.EditorMode))));
					confirmButtonDisabler.SwitchButtonEffect((dataObj.placementValidity && dataObj.placementSafety));
					break;	
			}

			// The header changes only for a non-empty name. Otherwise the previous header text,
			// colours and refundAmount stay.
			if (dataObj.parkEntity != null &&  dataObj.parkEntity.ParkEntityName != null && dataObj.parkEntity.ParkEntityName.Length > 0)
			{
				headerText.text = dataObj.parkEntity.ParkEntityName;
				SetHeaderBackgroundColor(dataObj.parkEntity.parkEntityData.cardRarity);

				refundAmount = dataObj.parkEntity.GetRefundAmount();
			}

			// Hiding eases in over 0.25 s toward HiddenViewYPosition. Showing eases out back to
			// hudElementsYPos.
			if(dataObj.shouldHidePanel == true)
			{
				if(isViewInHiddenState == false)
				{
					isViewInHiddenState = true;

					if(hudElementsTransform != null)
					{
						hudElementsTransform.DOMoveY(HiddenViewYPosition, 
											   									ViewHideAnimationTime)
											.SetEase(Ease.InCubic);
					}
				}
			}
			else
			{
				if(isViewInHiddenState == true)
				{
					isViewInHiddenState = false;
					if(hudElementsTransform != null)
					{
						hudElementsTransform.DOMoveY(hudElementsYPos, 
											   									ViewHideAnimationTime)
											.SetEase(Ease.OutCubic);
					}
				}
			}
		}

		/// <summary>
		/// Common, Rare, Epic and Legendary each get their own sprite with white, outlined text.
		/// Any other rarity uses the light blue sprite, the configured text colour and no outline.
		/// Every branch expects an Outline component on headerText.
		/// </summary>
		protected virtual void SetHeaderBackgroundColor(Evrivik.RCTM.GeneratedEnums.CardRarityEnum cardRarity)
		{
				switch (cardRarity) 
				{
					case Evrivik.RCTM.GeneratedEnums.CardRarityEnum.Common:
						headerBackground.sprite = royalBlueHeaderImage;
						headerText.color = Color.white;
						headerText.GetComponent<Outline>().enabled = true;
						break;
					case Evrivik.RCTM.GeneratedEnums.CardRarityEnum.Rare:
						headerBackground.sprite = orangeHeaderImage;
						headerText.color = Color.white;
						headerText.GetComponent<Outline>().enabled = true; 
						break;
					case Evrivik.RCTM.GeneratedEnums.CardRarityEnum.Epic:
						headerBackground.sprite = purpleHeaderImage;
						headerText.color =Color.white;
						headerText.GetComponent<Outline>().enabled = true;
						break;
					case Evrivik.RCTM.GeneratedEnums.CardRarityEnum.Legendary:
						headerBackground.sprite = legendaryHeaderImage;
						headerText.color = Color.white;
						headerText.GetComponent<Outline>().enabled = true;
						break;
					default:
						headerBackground.sprite = lightBlueHeaderImage;
						headerText.color = lightBlueHeaderTextColor;
						headerText.GetComponent<Outline>().enabled = false;
						break;
				}

		}

		public void UI_CancelButton()
		{
			EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
			CloseView();
		}

		public void UI_ConfirmButton()
		{	
			EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
			CloseView();
		}

		/// <summary>
		/// With stored copies left, it dispatches BuildMore and keeps the view open for the next
		/// placement. Otherwise it flags isBuyingMore, dispatches BuyMore and closes.
		/// </summary>
		public void UI_BuildMoreButton()
		{
			if(canBuildMore)
			{
				EventSystem.Dispatch(ParkEditorEvent.BuildMoreButtonPressed, dataObj.parkEntity.parkEntityData);
			}
			else
			{
				isBuyingMore = true;
				EventSystem.Dispatch(ParkEditorEvent.BuyMoreButtonPressed, dataObj.parkEntity.parkEntityData);
				CloseView();
			}
		}

		public void UI_RotateButton()
		{
			EventSystem.Dispatch(ParkEditorEvent.RotateButtonPressed);
		}

		/// <summary>
		/// The delete event and the close happen only in the dialog's accept callback.
		/// </summary>
		public void UI_DeleteButton()
		{
			GameDialog dialog = new GameDialog(Localization.Instance.GetLocalizedString(ConfirmToStoreMessage));
			dialog.title = Localization.Instance.GetLocalizedString(ConfirmToStoreTitle);
			dialog.acceptButtonString = Localization.Instance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
			dialog.acceptButtonCallback = DispatchDeleteParkEntityEvent;
			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__Default_Ok_Cancel_Dialog,dialog);
		}

		public void UI_SellButton()
		{
			// A positive refund asks for confirmation, showing the amount formatted as currency,
			// with separate text for the water park. A zero refund sells immediately.
			if(refundAmount > 0)
			{
				var localizationInstance = Localization.Instance;
				GameDialog dialog = new GameDialog();
				if(SystemManager.IsPlayingWaterPark()){
					dialog.message = string.Format(localizationInstance.GetLocalizedString(ConfirmToSellMessageWP), localizationInstance.StringFormatGameCurrency(refundAmount));
				}else{
					dialog.message = string.Format(localizationInstance.GetLocalizedString(ConfirmToSellMessage), localizationInstance.StringFormatGameCurrency(refundAmount));
				}
					
				dialog.title = localizationInstance.GetLocalizedString(ConfirmToSellTitle);
				dialog.acceptButtonString = localizationInstance.GetLocalizedString(ParkConstants.LocalizationKeyYes);
				dialog.acceptButtonCallback = DispatchSellParkEntityEvent;
				ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__Default_Ok_Cancel_Dialog,dialog);
			}
			else
			{
				DispatchSellParkEntityEvent();
			}
			
		}

		/// <summary>
		/// Switches to the colour variation state and cancels the current edit. It then opens the
		/// colour HUD for the same entity before closing this view.
		/// </summary>
		public void UI_ColorSelectionButton()
		{
			EventSystem.Dispatch(GameStateEvent.ColorVariationState);
			EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);

			var o = new ColorSelectionHUDView.ColorSelectionViewCommandObject ()
			{
				type = ColorSelectionViewCommand.InitializeView,
				parkEntity = dataObj.parkEntity
			};

			ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__ColorSelectionHUDView, o);
			CloseView();
		}
			
		/// <summary>
		/// The signature matches acceptButtonCallback, and the data argument is ignored.
		/// </summary>
		private void DispatchDeleteParkEntityEvent(object data = null)
		{
			EventSystem.Dispatch(ParkEditorEvent.DeleteButtonPressed);
			CloseView();
		}

		private void DispatchSellParkEntityEvent(object data = null)
		{
			EventSystem.Dispatch(ParkEditorEvent.SellButtonPressed);
			CloseView();
		}

		private void CloseView()
		{
			ViewManager.Instance.RemoveView(viewID);
		}

		/// <summary>
		/// TransitionIn takes focus from the main HUD and removes the colour HUD. It saves the HUD
		/// elements' Y, snaps them to the hidden Y and marks them hidden, so UpdateView can slide
		/// them in.
		/// </summary>
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			ViewManager viewManager = ViewManager.Instance;
			MainHUDView hudView = viewManager.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__MainHUDView);
			hudView.ViewLostFocus();
			// The colour selection HUD is removed while this view is open.
			viewManager.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__ColorSelectionHUDView);



			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);

			if (hudElementsTransform != null)
			{
				hudElementsYPos = hudElementsTransform.position.y;
				isViewInHiddenState = true;
				hudElementsTransform.position = new Vector3(hudElementsTransform.position.x, 
												HiddenViewYPosition, 
												hudElementsTransform.position.z);
			}

			base.TransitionIn(onInComplete);
			
		}

		/// <summary>
		/// Focus returns to the main HUD only in RegularMode, and only when the view is not closing
		/// for a buy-more.
		/// </summary>
		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			MemoryCleaner.CleanMemory();
			ViewManager viewManager = ViewManager.Instance;
			if (currentParkState == global::ParkEditor.ParkState.RegularMode && !isBuyingMore)
			{
				MainHUDView hudView = viewManager.GetStayAliveView<MainHUDView>(Evrivik.RCTM.GeneratedEnums.ViewEnum.View__MainHUDView);
				hudView.ViewGainedFocus();
			}

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			base.TransitionOut(onOutComplete);
		}
		/// <summary>
		/// Back behaves like Cancel, dispatching the cancel event and closing.
		/// </summary>
		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CancelButton();
		}

		/// <summary>
		/// Decides the place-more sprite, text, message and enabled state, and stores canBuildMore,
		/// canBuyMore and canUpgradeMore for the UpdatePlacementValidity branch. For example, take
		/// a new entity (correction 1) with 1 stored and RegularMode: nothing is left, so the buy
		/// sprite shows. With limitations {3, 5} and 2 already placed, 2+1&lt;3 fails, so
		/// canBuyMore is false and canUpgradeMore is true (5&gt;3), giving the upgrade message.
		/// </summary>
		private void InitializePlaceMoreButton(bool isFromNewEntity)
		{
			int isFromNewEntityCorrection = isFromNewEntity ? 1 : 0;

			int numberStored = CardInventory.Instance.GetParkEntityAmountAvailableFromBox(dataObj.parkEntity.parkEntityData.identificationName);

			// The buy-more look is used only outside editor mode, and only when no stored copy
			// remains after the correction.
			bool willDisplayBuyMoreButton = ((numberStored - isFromNewEntityCorrection) <= 0 && currentParkState != global::ParkEditor.ParkState.EditorMode);
			placeMoreButton.sprite = willDisplayBuyMoreButton ? buyMoreSprite : buildMoreSprite;	
			placeMoreText.text = willDisplayBuyMoreButton ? Localization.Instance.GetLocalizedString(BuyMoreText) : Localization.Instance.GetLocalizedString(BuildMoreText);

			canBuildMore = numberStored - isFromNewEntityCorrection > 0;
			if(!canBuildMore)
			{
				if(currentParkState == global::ParkEditor.ParkState.EditorMode)
				{
					placeMoreButtonDisabler.Message = NoMoreStoredError;
				}
				else
				{
					OwnedCard ownedCard = dataObj.parkEntity.parkEntityData.ownedCard;

					int[] limitations = ownedCard.GetPlacingLimitations(ownedCard.Level);
					// limitations[0] acts as the placing cap at the current level. The placed
					// count plus the entity being placed must stay below it, and a cap of 0 blocks
					// buying.
					canBuyMore = limitations[0] > 0 && 
								ownedCard.GetPlacingNumber() + isFromNewEntityCorrection < limitations[0];

					if(!canBuyMore)
					{
						// Upgrading helps only when limitations[1] exceeds the current cap.
						canUpgradeMore = limitations[1] > limitations[0];
						if(canUpgradeMore)
						{
							placeMoreButtonDisabler.Message = NeedToUpgradeError;
						}
						else
						{
							placeMoreButtonDisabler.Message = NoMoreInstanceError;
						}
					}
				}
			}
			else
			{
				placeMoreButtonDisabler.Message = invalidPlacementMessage;
			}

			// With a maximum of 100 and 99 entities placed, a new entity gives 99+1 >= 100. The
			// button is then disabled and this message replaces any set above.
			bool isMaxEntityReached = ParkManager.currentPark.GetTotalParkEntitiesAmount() + isFromNewEntityCorrection >= ParkDatabase.maxNumberOfEntities;
			if(isMaxEntityReached)
			{
				placeMoreButtonDisabler.Message = MaxEntitiesReachError;
			}
			else if(!dataObj.placementValidity)
			{
				placeMoreButtonDisabler.Message = invalidPlacementMessage;
			}

			// Repeats the UpdatePlacementValidity rule, but the max-entity limit also blocks the
			// button.
			placeMoreButtonDisabler.SwitchButtonEffect(!isMaxEntityReached && dataObj.placementValidity && (canBuildMore || (canBuyMore && currentParkState != global::ParkEditor.ParkState.EditorMode)));
		}

	}
}
