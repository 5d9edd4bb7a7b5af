/*
 * Shows a popup that compares the live coaster design with a saved blueprint and lets the player
 * save over it. UpdateView receives a BlueprintSavingInfo payload and takes focus from the calling
 * view. It then loads both designs, fills the side-by-side stat, type and time texts, and
 * instantiates recipe icons for each side. TransitionOut hands focus back to the same caller.
 * Closing or saving removes the popup and notifies either the coaster editor or the blueprint
 * selection view, depending on where the popup was opened from.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using RidePreference = Evrivik.RCTM.AI.Peeps.PeepCategory.RidePreference;

public class SaveBlueprintPopupView : BaseView
    {
        /// <summary>
        /// Payload that UpdateView expects; blueprintData may be null, in which case a custom
        /// blueprint is built from the coaster's type, and at most one of the two views gets focus
        /// handling, with blueprintView checked first.
        /// </summary>
        public struct BlueprintSavingInfo
        {
            public BlueprintCoasterData blueprintData;
            public ParkEntity coasterEntity;
            public bool inCoasterEditor;
            public BlueprintsSelectionView blueprintView;
            public CoasterBuildingView coasterView;
        }

        /// <summary>
        /// Localization key for the creation-time label; its localized text is used as a format
        /// string whose single placeholder receives the formatted elapsed time.
        /// </summary>
        private static readonly string creationToken = "view__save_blueprint__created";

        [SerializeField] private CoasterRecipeElement recipeIconPrefab;
        [SerializeField] private Text savedExcitementValue;
        [SerializeField] private Text savedExcitementRating;
        [SerializeField] private Text savedIntensityValue;
        [SerializeField] private Text savedIntensityRating;
        [SerializeField] private Text savedNauseaValue;
        [SerializeField] private Text savedNauseaRating;
        [SerializeField] private Text currentExcitementValue;
        [SerializeField] private Text currentExcitementRating;
        [SerializeField] private Text currentIntensityValue;
        [SerializeField] private Text currentIntensityRating;
        [SerializeField] private Text currentNauseaValue;
        [SerializeField] private Text currentNauseaRating;
        [SerializeField] private Text savedDesignCreationTime;
        [SerializeField] private Text savedDesignCoasterTypeText;
        [SerializeField] private Image savedDesignCoasterTypeIcon;
        [SerializeField] private Text currentDesignCoasterTypeText;
        [SerializeField] private Image currentDesignCoasterTypeIcon;
        [SerializeField] private GameObject savedRecipeParent;
        [SerializeField] private GameObject currentRecipeParent;

        [SerializeField] private ScrollRect currentCategoryScroll;
        [SerializeField] private ScrollRect savedCategoryScroll;

        [SerializeField] private Sprite[] coasterMarkerIcons;

        private CoasterSaveData currentData;
        private CoasterSaveData savedData;
        private ParkEntity coasterEntity;
        private BlueprintCoasterData blueprintData;
        private bool isInCoasterEditor;
        private BlueprintsSelectionView blueprintView;
        private CoasterBuildingView coasterView;
        /// <summary>
        /// Single handle shared by all four arrow buttons, so starting any slide stops whichever
        /// slide is running, on either scroller.
        /// </summary>
        private IEnumerator slideToPositionCoroutine;

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
            // Gives focus back in the same priority order UpdateView used to take it away, so only
            // the view that lost focus regains it.
            if (blueprintView != null)
            {
                blueprintView.ViewGainedFocus();
            }
            else if(coasterView != null)
            {
                coasterView.ViewGainedFocus();
            }
            base.TransitionOut(onOutComplete);
        }

        /// <summary>
        /// The back button follows the close-button path with hasBeenSaved left false, so the
        /// editor is told nothing was saved.
        /// </summary>
        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_CloseButtonTapped();
        }

        /// <summary>
        /// Any payload other than BlueprintSavingInfo is ignored and the popup keeps its previous
        /// contents.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data is BlueprintSavingInfo)
            {
                BlueprintSavingInfo commandParams = (BlueprintSavingInfo)data;
                coasterEntity = commandParams.coasterEntity;
                blueprintData = commandParams.blueprintData;
                isInCoasterEditor = commandParams.inCoasterEditor;
                blueprintView = commandParams.blueprintView;
                coasterView = commandParams.coasterView;
                if(blueprintView != null)
                {
                    blueprintView.ViewLostFocus();
                }else if(coasterView != null)
                {
                    coasterView.ViewLostFocus();
                }

                if (blueprintData == null)
                {
                    blueprintData = BlueprintCoasterData.GetCustomBlueprintCoasterData(coasterEntity.parkEntityData.GetCoasterType());
                }

                // GetCoasterDatas must run first, because SetStats and BuildRecipes both read
                // savedData and currentData, which it assigns.
                GetCoasterDatas();
                SetStats();
                BuildRecipes();
            }
        }

        /// <summary>
        /// savedData is taken as-is from the blueprint, while currentData is rebuilt from the live
        /// coaster entity and loaded, so the right-hand column reflects the coaster's present
        /// state.
        /// </summary>
        private void GetCoasterDatas()
        {
            savedData = blueprintData.CoasterSaveData;
            currentData = new CoasterSaveData(coasterEntity, true);
            currentData.Load(false, null);
        }

        private void SetStats()
        {
            bool inWaterPark = SystemManager.IsPlayingWaterPark();

            currentExcitementValue.text = currentData.excitement.ToString();
            // In a water park each stat has its own classification method; otherwise all three
            // stats go through the same GetRideStatType thresholds. The same pattern repeats for
            // every stat on both sides.
            RidePreference currentExcitement = inWaterPark ? SimulationParameters.GetRideExcitementType(currentData.excitement) : SimulationParameters.GetRideStatType(currentData.excitement);
            currentExcitementRating.text = EnumToStringConverter.GetStringForRideIntensity(currentExcitement);

            currentIntensityValue.text = currentData.intensity.ToString();
            RidePreference currentIntensity = inWaterPark ? SimulationParameters.GetRideIntensityType(currentData.intensity) : SimulationParameters.GetRideStatType(currentData.intensity);
            currentIntensityRating.text = EnumToStringConverter.GetStringForRideIntensity(currentIntensity);

            currentNauseaValue.text = currentData.nausea.ToString();
            RidePreference currentNausea = inWaterPark ? SimulationParameters.GetRideNauseaType(currentData.nausea) : SimulationParameters.GetRideStatType(currentData.nausea);
            currentNauseaRating.text = EnumToStringConverter.GetStringForRideIntensity(currentNausea);

            savedExcitementValue.text = savedData.excitement.ToString();
            RidePreference savedExcitement = inWaterPark ? SimulationParameters.GetRideExcitementType(savedData.excitement) : SimulationParameters.GetRideStatType(savedData.excitement);
            savedExcitementRating.text = EnumToStringConverter.GetStringForRideIntensity(savedExcitement);

            savedIntensityValue.text = savedData.intensity.ToString();
            RidePreference savedIntensity = inWaterPark ? SimulationParameters.GetRideIntensityType(savedData.intensity) : SimulationParameters.GetRideStatType(savedData.intensity);
            savedIntensityRating.text = EnumToStringConverter.GetStringForRideIntensity(savedIntensity);

            savedNauseaValue.text = savedData.nausea.ToString();
            RidePreference savedNausea = inWaterPark ? SimulationParameters.GetRideNauseaType(savedData.nausea) : SimulationParameters.GetRideStatType(savedData.nausea);
            savedNauseaRating.text = EnumToStringConverter.GetStringForRideIntensity(savedNausea);

            // Both columns show the live coaster's type, since the blueprint is only compared
            // against a coaster of that type.
            CoasterTypeEnum coasterType = coasterEntity.parkEntityData.GetCoasterType();
            string coasterTypeString = EnumToStringConverter.GetStringValueForCoasterType(coasterType);

            currentDesignCoasterTypeText.text = coasterTypeString;
            savedDesignCoasterTypeText.text = coasterTypeString;

            // Enum values map to the marker array shifted by one, e.g. a coaster type whose value
            // is 3 uses coasterMarkerIcons[2].
            int spriteIndex = ((int)coasterType - 1);

            Sprite coasterMarkerSprite = null; 
            if (coasterMarkerIcons.Length > spriteIndex)
            {
                coasterMarkerSprite = coasterMarkerIcons[(int)coasterType - 1];
            }
            if (coasterMarkerSprite != null)
            {
                currentDesignCoasterTypeIcon.sprite = coasterMarkerSprite;
                savedDesignCoasterTypeIcon.sprite = coasterMarkerSprite;
            }
            else
            {
                // With no sprite available, from a short array or an empty slot, both type icons
                // are hidden rather than showing a stale sprite.
                currentDesignCoasterTypeIcon.enabled = false;
                savedDesignCoasterTypeIcon.enabled = false;
            }
            
            var creationDate = new System.DateTime?();
			try
			{
				// If the stored creation date cannot be parsed, the current game time is used
				// instead, so the elapsed time shown comes out near zero.
				creationDate = JsonUtilityX.String2DateTime(savedData.creationDate);
			}
			catch
			{
                creationDate = TimeManager.Instance.GetDateTime();
			}
			var deltaTime = TimeManager.Instance.GetDeltaTime(ref creationDate);
			// The delta is multiplied by 60 before formatting, e.g. a delta of 2 is passed to
			// StringFormatSeconds as 120.
			savedDesignCreationTime.text = string.Format(Localization.Instance.GetLocalizedString(creationToken), Localization.Instance.StringFormatSeconds(deltaTime * 60.0));
        }

        /// <summary>
        /// Fills the current recipe row first, then the saved row. Each row gets one icon per
        /// specialty piece, then one for the station modifier and one for the train modifier when
        /// their ids are non-empty. Icons are looked up in CardDatabase by identification name and
        /// parented under the row's parent object.
        /// </summary>
        private void BuildRecipes()
        {
            string name;
            BaseCardData card;
            Sprite sprite;

            foreach(SpecialtyPiece.SpecialtyPieceData data in currentData.specialtyPieces)
            {
                name = data.identificationName;
                CoasterSpecialInsertData inserData = CardDatabase.GetCardByIdentificationName(name) as CoasterSpecialInsertData;
                sprite = inserData.GetImage();
                CoasterRecipeElement recipeInsertElement = GameObject.Instantiate(recipeIconPrefab);
                recipeInsertElement.AssignSprite(sprite);
                recipeInsertElement.transform.parent = currentRecipeParent.transform;
            }
            // An empty id means the design has no station modifier, so no icon is created; the
            // train modifier below follows the same rule.
            if (currentData.coasterStationModifierDataIDName != string.Empty)
            {
                card = CardDatabase.GetCardByIdentificationName(currentData.coasterStationModifierDataIDName);
                CoasterStationModifierData stationModifierData = card as CoasterStationModifierData;
                sprite = stationModifierData.GetImage();
                CoasterRecipeElement stationInsertElement = GameObject.Instantiate(recipeIconPrefab);
                stationInsertElement.AssignSprite(sprite);
                stationInsertElement.transform.parent = currentRecipeParent.transform;
            }
            if (currentData.coasterTrainModifierDataIDName != string.Empty)
            {
                card = CardDatabase.GetCardByIdentificationName(currentData.coasterTrainModifierDataIDName);
                CoasterTrainModifierData trainModifierData = card as CoasterTrainModifierData;
                sprite = trainModifierData.GetImage();
                CoasterRecipeElement trainInsertElement = GameObject.Instantiate(recipeIconPrefab);
                trainInsertElement.AssignSprite(sprite);
                trainInsertElement.transform.parent = currentRecipeParent.transform;
            }

            foreach (SpecialtyPiece.SpecialtyPieceData data in savedData.specialtyPieces)
            {
                name = data.identificationName;
                CoasterSpecialInsertData inserData = CardDatabase.GetCardByIdentificationName(name) as CoasterSpecialInsertData;
                sprite = inserData.GetImage();
                CoasterRecipeElement recipeInsertElement = GameObject.Instantiate(recipeIconPrefab);
                recipeInsertElement.AssignSprite(sprite);
                recipeInsertElement.transform.parent = savedRecipeParent.transform;
            }
            if (savedData.coasterStationModifierDataIDName != string.Empty)
            {
                card = CardDatabase.GetCardByIdentificationName(savedData.coasterStationModifierDataIDName);
                CoasterStationModifierData stationModifierData = card as CoasterStationModifierData;
                sprite = stationModifierData.GetImage();
                CoasterRecipeElement stationInsertElement = GameObject.Instantiate(recipeIconPrefab);
                stationInsertElement.AssignSprite(sprite);
                stationInsertElement.transform.parent = savedRecipeParent.transform;
            }
            if (savedData.coasterTrainModifierDataIDName != string.Empty)
            {
                card = CardDatabase.GetCardByIdentificationName(savedData.coasterTrainModifierDataIDName);
                CoasterTrainModifierData trainModifierData = card as CoasterTrainModifierData;
                sprite = trainModifierData.GetImage();
                CoasterRecipeElement trainInsertElement = GameObject.Instantiate(recipeIconPrefab);
                trainInsertElement.AssignSprite(sprite);
                trainInsertElement.transform.parent = savedRecipeParent.transform;
            }
        }

        /// <summary>
        /// The popup is removed before the return message is sent, so the editor or selection view
        /// reacts with the popup already gone. hasBeenSaved travels to the editor in enable2; the
        /// selection view only receives a null update.
        /// </summary>
        public void UI_CloseButtonTapped(bool hasBeenSaved = false)
        {
            ViewManager viewManager = ViewManager.Instance;
            viewManager.RemoveView((int)ViewEnum.SaveBlueprintPopupView, null, false);

            if (isInCoasterEditor)
            {
                var param = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
                param.enable2 = hasBeenSaved;
                param.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.RETURN_FROM_SAVE_POPUP;
                viewManager.UpdateView((int)ViewEnum.CoasterBuildingView, param);
            }
            else
            {
                viewManager.UpdateView((int)ViewEnum.BlueprintsSelectionView, null);
            }
        }

        /// <summary>
        /// Saves the live coaster entity, not the blueprint data passed in, then closes while
        /// reporting the save to the editor.
        /// </summary>
        public void UI_SaveCurrentDesign()
        {
            SaveManager.SaveCoasterBlueprint(coasterEntity);
            UI_CloseButtonTapped(true);
        }

        #region ButtonEvents

        public void UI_CurrentArrowLeft()
        {
            if (slideToPositionCoroutine != null)
            {
                StopCoroutine(slideToPositionCoroutine);
            }
            // Aiming 0.01 past the left edge lets the loop in SlideToPosition end once the
            // position reaches 0.
            slideToPositionCoroutine = SlideToPosition(-0.01f, currentCategoryScroll);
            StartCoroutine(slideToPositionCoroutine);
        }

        public void UI_CurrentArrowRight()
        {
            if (slideToPositionCoroutine != null)
            {
                StopCoroutine(slideToPositionCoroutine);
            }
            slideToPositionCoroutine = SlideToPosition(1.01f, currentCategoryScroll);
            StartCoroutine(slideToPositionCoroutine);
        }

        /// <summary>
        /// Moves the scroll position by 5 * Time.deltaTime per frame until it is within 0.01 of the
        /// target, then snaps to it. At 60 fps each step is about 0.083, so a slide from 0 toward
        /// 1.01 takes roughly 13 frames and ends once the position reaches 1.0. Clearing the shared
        /// handle at the end tells the arrow handlers that no slide is running.
        /// </summary>
        IEnumerator SlideToPosition(float destination, ScrollRect scroller)
        {
            while (Mathf.Abs(scroller.horizontalNormalizedPosition - destination) > 0.01f)
            {
                scroller.horizontalNormalizedPosition = Mathf.MoveTowards(scroller.horizontalNormalizedPosition, destination, 5 * Time.deltaTime);
                yield return null;
            }
            scroller.horizontalNormalizedPosition = destination;
            slideToPositionCoroutine = null;
        }

        public void UI_SavedArrowLeft()
        {
            if (slideToPositionCoroutine != null)
            {
                StopCoroutine(slideToPositionCoroutine);
            }
            slideToPositionCoroutine = SlideToPosition(-0.01f, savedCategoryScroll);
            StartCoroutine(slideToPositionCoroutine);
        }

        public void UI_SavedArrowRight()
        {
            if (slideToPositionCoroutine != null)
            {
                StopCoroutine(slideToPositionCoroutine);
            }
            slideToPositionCoroutine = SlideToPosition(1.01f, savedCategoryScroll);
            StartCoroutine(slideToPositionCoroutine);
        }

        #endregion
}
