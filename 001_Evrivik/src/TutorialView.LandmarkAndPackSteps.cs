/*
 * Runs tutorial step coroutines for the park view, in three kinds. Some move the park camera to a
 * landmark and place the pointing Marker and hand on it. Some hand out tutorial card packs and
 * start the pack-opening ceremony. The rest wait, frame by frame, for the player to act in
 * terraforming, the coaster builder, ride pricing or the hub view, and then call FinishStep. The
 * steps share this view's state: Marker and the HandMove, HandDown and HandLeft images,
 * currentTuto, the camera and coaster counters they reset and then poll, and the cone highlight.
 * The public static pack and price helpers can also be called without a tutorial step running.
 */
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public partial class TutorialView : BaseView, IEventObserver
{
    /// <summary>
    /// Tags looked up with GameObject.FindGameObjectWithTag, and an event payload
    /// (InfoPanelBig_PriceButton), so each value must match a tag or event name exactly.
    /// </summary>
    private readonly static string DIALOG_LABEL_TEXT = "DIALOG_LABEL_TEXT";
    private readonly static string MARKER_CARD = "MARKER_CARD";
    private readonly static string PARK_PREVIEW_MINIATURE = "PARK_PREVIEW_MINIATURE";
    private readonly static string string_HandDown = "HandDown";
    private readonly static string string_InfoPanelBig_PriceButton = "InfoPanelBig_PriceButton";
    /// <summary>
    /// One cached WaitForSeconds that every focus step yields, so waiting does not create a new
    /// instance each time.
    /// </summary>
    private readonly WaitForSeconds waitFor0_75SecondsInstance = new WaitForSeconds(0.75f);

    /// <summary>
    /// Tutorial sequences named by the trigger that starts them in the tutorial table.
    /// </summary>
    private static class TutorialSequenceType
    {
        public const string OpenMall = "OpenMall";
        public const string MallBuyOffer = "MallBuyOffer";
        public const string FilterCoasterInInventory = "FilterCoasterInInventory";
    }

    /// <summary>
    /// Moves the park camera onto the landmark's spawnpoint, with the zoom and rotation of the other
    /// landmark tutorials.
    /// </summary>
    private static void GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker landmark)
    {
        Vector3 position = LandmarksIconMarkerManager.FindSpawnpoint(landmark);
        ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
        parkCamera.SetDestPos(new Vector2(position.x, position.z));
        parkCamera.SetZoomDist(30);
        parkCamera.SetRotationPos(0);
    }

    /// <summary>
    /// Centres the camera on the trains landmark, opens its marker bubbles and points the tutorial
    /// hand and marker at it. GetLandmarkIconMarker returns null when the landmark has no marker,
    /// and the access that follows would then throw.
    /// </summary>
    private IEnumerator FocusTrain()
    {
        GameObject trains = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TrainStation).gameObject;

        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TrainStation).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.TrainStation);
        Marker.SetActive(true);
        HandMove.enabled = true;

        yield return null;
        Marker.transform.position = trains.transform.position;

        LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.TrainStation);
    }

    /// <summary>
    /// Focuses the billboard and opens its marker bubbles only after FocusBillboard has finished
    /// its 0.75 s wait.
    /// </summary>
    private IEnumerator FocusOpenBillboard()
    {
        yield return StartCoroutine(FocusBillboard());

        LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.Billboard);

    }

    private IEnumerator FocusBillboard()
    {
        // The marker object is found before the button press, and Marker is moved onto it only
        // after one frame has passed.
        GameObject billoard = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Billboard).gameObject;

        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Billboard).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.Billboard);
        Marker.SetActive(true);
        HandMove.enabled = true;

        yield return null;
        Marker.transform.position = billoard.transform.position;

        yield return waitFor0_75SecondsInstance;
    }
    
    /// <summary>
    /// Hands the mall sequence to CoroutineRunner and ends after one frame, so this step does not
    /// wait for the mall sequence to finish.
    /// </summary>
    private IEnumerator FocusOpenMall()
    {
        CoroutineRunner.RunCoroutine(FocusOpenMallCoroutine());

        yield return null;
    }

    private IEnumerator NextButtonNeeded()
    {
        buttonText.text = Localization.Instance.GetLocalizedString(generic__next);
        yield return null;
    }
    
    /// <summary>
    /// Keeps polling until the OpenMall sequence is recorded as completed. It then opens the mall
    /// only if MallBuyOffer is not complete yet, so replaying the sequence after the offer was
    /// bought does not reopen it.
    /// </summary>
    private IEnumerator FocusOpenMallCoroutine()
    {
        buttonText.text = Localization.Instance.GetLocalizedString(generic__next);
        yield return StartCoroutine(FocusMall());
        
        while (!TutorialManager.Instance.IsSequenceCompleted(TutorialSequenceType.OpenMall))
        {
            yield return null;
        }

        if (!TutorialManager.Instance.IsSequenceCompleted(TutorialSequenceType.MallBuyOffer))
        {
            Mall.OpenMall();
        }
    }
    
    /// <summary>
    /// Unlike the train and billboard focus steps, this leaves Marker's active state unchanged and
    /// waits 0.5 s instead of 0.75 s.
    /// </summary>
    private IEnumerator FocusMall()
    {
        GameObject mall = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Mall).gameObject;
        
        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Mall).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.Mall);
        
        HandMove.enabled = true;
        
        yield return null;
        Marker.transform.position = mall.transform.position;

        yield return waitFor0_5SecondsInstance;
    }

    /// <summary>
    /// Sets a fixed camera destination first. FocusCasino then calls GoToLandmark, which sets the
    /// destination, zoom and rotation again in the same frame.
    /// </summary>
    private IEnumerator FocusOpenCasinoCoroutine()
    {
        Camera.main.GetComponent<ParkCamera>().SetDestPos(new Vector2(89.780f, 80.419f));
        HandMove.enabled = true;
        yield return StartCoroutine(FocusCasino());
        LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.Casino);
    }
    
    /// <summary>
    /// Leaves Marker's active state unchanged, like FocusMall, and places it on the casino marker
    /// after one frame.
    /// </summary>
    private IEnumerator FocusCasino()
    {
        GameObject casino = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Casino).gameObject;
        
        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Casino).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.Casino);
        
        HandMove.enabled = true;
        
        yield return null;
        Marker.transform.position = casino.transform.position;

        yield return waitFor0_75SecondsInstance;
    }

    /// <summary>
    /// Same pattern as the casino step: a fixed camera destination, then FocusHelico, then the
    /// heliport bubbles are opened.
    /// </summary>
    private IEnumerator FocusOpenHelicoCoroutine()
    {
        Camera.main.GetComponent<ParkCamera>().SetDestPos(new Vector2(-31, 84));
        HandMove.enabled = true;
        yield return StartCoroutine(FocusHelico()); 
        LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.Heliport);
    }
    
    private IEnumerator FocusHelico()
    {
        GameObject heli = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Heliport).gameObject;
        
        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Heliport).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.Heliport);
        
        HandMove.enabled = true;
        
        yield return null;
        Marker.transform.position = heli.transform.position;

        yield return waitFor0_75SecondsInstance;
    }
        
    /// <summary>
    /// Activates the trading fair marker, moves the camera there and points HandMove at it, waiting
    /// 0.75 s before the step continues.
    /// </summary>
    private IEnumerator FocusFair()
    {
        GameObject fair = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TradingFair).gameObject;

        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.TradingFair).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.TradingFair);
        HandMove.enabled = true;

        yield return null;
        Marker.transform.position = fair.transform.position;

        yield return waitFor0_75SecondsInstance;
    }

    private IEnumerator Give_Pack_Tutorial_Fair()
    {
        GivePackTutorialFair();
        
        yield return null;
    }
    
    /// <summary>
    /// Runs only while Pack_Tutorial_Fair is not in the purchased list. In that case it adds 6
    /// heart currency, builds a pack of 20 Flat_MerryGoRound cards, opens it, records the purchase
    /// so a second call skips all of this, and starts the ceremony. When the pack was already
    /// granted, it dispatches the finish-open-pack event instead, so the tutorial still moves on.
    /// </summary>
    public static void GivePackTutorialFair()
    {
        if (!Shop.Instance.PurchasedPack.Contains(Pack_Tutorial_Fair))
        {
            Wallet.Instance.AddHeartCurrency(6, true);
            
            CardPack pack = new CardPack();
            pack.identificationName = Pack_Tutorial_Fair;
            
            BaseCardData card = CardDatabase.GetCardByIdentificationName(Flat_MerryGoRound);
                    
            pack.AddCard(card, 20);
                
            pack.OpenPack(true);
            Shop.Instance.AddPurchasedPack(Pack_Tutorial_Fair);
            
            CardInventory.Instance.StartOpenPackCeremony(pack);
        }
        else
        {
            CoroutineRunner.RunCoroutine(ForceNextStepFinishOpenPack());
        }
    }


    /// <summary>
    /// Two phases. First it waits until the dialog label has a child tagged MARKER_CARD and puts
    /// Marker on it. Then it waits until the park preview miniature is active.
    /// </summary>
    private IEnumerator DragAndDropMGRInFair()
    {
        // The dialog label is looked up only once. If it is missing here, the first loop keeps
        // yielding without ever finding the marker card.
        GameObject tutoText = GameObject.FindGameObjectWithTag(DIALOG_LABEL_TEXT);
        GameObject markerGameObject = null;

        while (true)
        {
            if (markerGameObject == null)
            {
                if (tutoText != null)
                {
                    // Passing true to GetComponentsInChildren includes inactive children, so the
                    // marker card is found even before it is shown.
                    markerGameObject = System.Array.Find(tutoText.GetComponentsInChildren<Transform>(true), child => child.CompareTag(MARKER_CARD))?.gameObject;
                }
            }

            if (markerGameObject != null)
            {
                Transform markerTransform = markerGameObject.transform;
                // UI positions are already in the screen space that Marker uses.
                Vector3 end = markerTransform.position;

                // The same position is assigned again after one frame, which holds Marker there
                // across that frame.
                Marker.transform.position = end;

                yield return null;
                Marker.transform.position = end;
                
                HandMove.enabled = true;
                break;
            }

            yield return null;
        }
        
        GameObject go;
        // Once the miniature is found active, pointOfInterest is set, one more frame passes, and
        // the loop condition then ends the step.
        do
        {
            go = GameObject.FindGameObjectWithTag(PARK_PREVIEW_MINIATURE);
            if (go != null && go.activeInHierarchy)
            {
                currentTuto.pointOfInterest = PARK_PREVIEW_MINIATURE;
            }

            yield return null;
        } while (go == null || !go.activeInHierarchy);
    }
    
    /// <summary>
    /// Restricts input to UI drag and on-screen input before animating the hand. It then restarts
    /// itself, so the drag hint repeats for as long as this view keeps running coroutines.
    /// </summary>
    private IEnumerator DragAndDropSnail()
    {
        InputSystem.DisableAllDispatch();
        InputSystem.OnUiDragEnable = true;
        InputSystem.OnScreenInputEnable = true;
        InputSystem.OnScreenInputOnUIEnable = true;
        InputSystem.OnDragEnable = true;
        // OnScreenInputOnUIEnable is set twice; the second assignment has no further effect.
        InputSystem.OnScreenInputOnUIEnable = true;


        DisableAllButtons();

        HandDown.enabled = true;

        float totalTime = 0.5f;
        float timeElapsed = 0;

        // Moves Marker from DragStart to DragEnd over 0.5 s, shifted right by 20% of the camera's
        // pixel width. For example, on a 1920-pixel-wide view both ends move 384 px right.
        while (timeElapsed < totalTime)
        {
            timeElapsed += Time.deltaTime;
            Marker.transform.position = Vector3.Lerp(DragStart.position + Vector3.right * (0.2f * Camera.main.pixelRect.width),
                DragEnd.position + Vector3.right * (0.2f * Camera.main.pixelRect.width), timeElapsed / totalTime);
            yield return null;
        }

        yield return waitFor0_5SecondsInstance;

        StartCoroutine(DragAndDropSnail());
    }

    /// <summary>
    /// Focuses the office and opens its marker bubbles after the 0.75 s focus wait.
    /// </summary>
    private IEnumerator FocusOpenOffice()
    {
        yield return StartCoroutine(FocusOffice());

        LandmarksIconMarkerManager.Instance.OpenIconMarkerBubbles(LandmarksIconMarkerManager.LandmarksMarker.Office);

    }
    
    private IEnumerator FocusOffice()
    {
        GameObject office = LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Office).gameObject;
        
        LandmarksIconMarkerManager.Instance.GetLandmarkIconMarker(LandmarksIconMarkerManager.LandmarksMarker.Office).UI_IconButtonPressed();
        GoToLandmark(LandmarksIconMarkerManager.LandmarksMarker.Office);
        
        HandMove.enabled = true;
        
        yield return null;
        Marker.transform.position = office.transform.position;
        yield return waitFor0_75SecondsInstance;
    }

    /// <summary>
    /// Turns on the Toggle of the object tagged with currentTuto.pointOfInterest, so that field
    /// must hold a tag whose object has a Toggle.
    /// </summary>
    private IEnumerator HeatMapSelect()
    {
        GameObject go = GameObject.FindGameObjectWithTag(currentTuto.pointOfInterest);
        Toggle toggle = go.GetComponent<Toggle>();
        toggle.isOn = true;
                
        yield return null;

    }

    #region triggers

    /// <summary>
    /// Finishes the step at once when the Pack_Tutorial_07 cards are already owned, which skips the
    /// step that hands them out.
    /// </summary>
    private IEnumerator IfNotOwnNeededCards()
    {
        if (CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07))
        {
            FinishStep();
        }

        yield return null;
    }

    /// <summary>
    /// Both branches call GivePackTutorial07. When the cards are already owned, that call only tops
    /// up soft currency, because its own ownership check skips the pack. The finish-open-pack event
    /// is then forced, since no ceremony will send it.
    /// </summary>
    private IEnumerator Give_Pack_Tutorial_07()
    {
        if (!CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07))
        {
            GivePackTutorial07();
        }
        else
        {
            GivePackTutorial07();

            CoroutineRunner.RunCoroutine(ForceNextStepFinishOpenPack());
        }

        yield return null;
    }

    /// <summary>
    /// Same as the pack 07 step. When the cards are already owned, GivePackTutorial09 does nothing
    /// and only the forced finish event moves the tutorial on.
    /// </summary>
    private IEnumerator Give_Pack_Tutorial_09()
    {
        if (!CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_09))
        {
            GivePackTutorial09();
        }
        else
        {
            GivePackTutorial09();

            CoroutineRunner.RunCoroutine(ForceNextStepFinishOpenPack());
        }

        yield return null;
    }
    
    private IEnumerator Give_Pack_Tutorial_Color()
    {
        GivePackTutorialColor();

        yield return null;
    }

    /// <summary>
    /// Dispatches FinishOpenPack one frame later rather than within the caller's frame.
    /// </summary>
    public static IEnumerator ForceNextStepFinishOpenPack()
    {
        yield return null;
        
        EventSystem.Dispatch(TutorialEvent.Tutorial, string_FinishOpenPack);
    }
    
    /// <summary>
    /// Does nothing until the card database dictionary has been built. After that it makes sure the
    /// player can afford to place a Wooden_BYO coaster before handing out the pack.
    /// </summary>
    public static void GivePackTutorial07()
    {
        if (CardDatabase.AllCardDictionary != null)
        {
            ulong priceToAdd = ((BaseCoasterData) CardDatabase.AllCardDictionary[Wooden_BYO]).placingCost;

            // When the balance is short, it adds the full placing cost, not the difference. For
            // example, a cost of 500 with a balance of 200 leaves the player with 700.
            if (Wallet.Instance.SoftCurrency < priceToAdd)
            {
                Wallet.Instance.AddSoftCurrency(priceToAdd, true);
            }

            if (!CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07))
            {
                CardPack pack = new CardPack();
                // The pack contents come from the Pack_Tutorial_07 definition through Generate,
                // unlike the fair and color packs, whose cards are added by hand.
                pack.Generate(CardPack.GetCardPackOfPackId(Pack_Tutorial_07));
                pack.OpenPack(true);
                
                CardInventory.Instance.StartOpenPackCeremony(pack);
            }
        }
    }

    /// <summary>
    /// Grants the Pack_Tutorial_09 cards only when they are not yet owned. Unlike the fair and
    /// color packs, it relies on card ownership and does not record a purchase.
    /// </summary>
    public static void GivePackTutorial09()
    {
        if (!CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_09))
        {
            CardPack pack = new CardPack();
            pack.Generate(CardPack.GetCardPackOfPackId(Pack_Tutorial_09));
            pack.OpenPack(true);
            
            CardInventory.Instance.StartOpenPackCeremony(pack);
        }
    }

    /// <summary>
    /// Builds a pack of at most two colors taken from the Pack_3_Colors definition and records it
    /// as purchased, so it is granted only once. If that definition is missing, nothing is granted
    /// or recorded, and a later call tries again.
    /// </summary>
    public static void GivePackTutorialColor()
    {
        if (!Shop.Instance.PurchasedPack.Contains(Pack_Tutorial_Color))
        {
            CardPack originPack = CardPack.GetCardPackOfPackId(Pack_3_Colors);

            if (originPack != null)
            {
                CardPack pack = new CardPack();
                pack.identificationName = Pack_Tutorial_Color;

                List<ColorData> colorDatas = CardDatabase.ColorDatabase;

                if (colorDatas != null)
                {
                    // Colors are taken in ColorDatabase order, and the loop stops once the pack
                    // holds 2 cards. If no color belongs to the origin pack, an empty pack is
                    // still opened and recorded as purchased.
                    for (int i = 0, iMax = colorDatas.Count; i < iMax && pack.GetTotalCards() < 2; i++)
                    {
                        ColorData colorData = colorDatas[i];

                        if (!CardDatabase.IsInclude(colorData, originPack))
                        {
                            continue;
                        }

                        pack.AddCard(colorData, 1);
                    }
                }

                pack.OpenPack(true);
                Shop.Instance.AddPurchasedPack(Pack_Tutorial_Color);
                
                CardInventory.Instance.StartOpenPackCeremony(pack);
            }
        }
    }

    private IEnumerator SkipOptionalStepsWhenOwnAllColors()
    {
        yield return null;
    }
    
    #endregion
    
    #region Terraform

    /// <summary>
    /// Waits until the player selects a building whose large info panel shows the color button.
    /// While waiting, the tutorial HUD is hidden whenever another dialog is open or the game is not
    /// in its normal state.
    /// </summary>
    private IEnumerator WaitSelectValidBuilding()
    {
        yield return StartCoroutine(ShowMainHUD());
        
        // Input is enabled but every button is disabled, so the player can select in the world but
        // cannot press buttons until the color button appears.
        InputSystem.EnableAllDispatch();
        DisableAllButtons();

        GameObject colorButton = GameObject.FindGameObjectWithTag(InfoPanelBig_ColorButton);

        while (colorButton == null || !colorButton.activeInHierarchy)
        {
            if (IsOtherDialogOver() || !CelebrationManager.IsInNormalGameState)
            {
                Hud.SetActive(false);
            }
            else
            {
                Hud.SetActive(true);
            }
            
            yield return null;

            // The tag is searched again only while nothing was found. Once the button exists, the
            // loop just waits for it to become active in the hierarchy.
            if (colorButton == null)
            {
                colorButton = GameObject.FindGameObjectWithTag(InfoPanelBig_ColorButton);
            }
        }
        
        Hud.SetActive(true);
        EnableAllButtons();
        
        FinishStep();
    }

    /// <summary>
    /// Locks the color panel's close button and waits for FilterColorSelected. The button stays
    /// locked when this step ends; WaitChangeColor is the step here that unlocks it again.
    /// </summary>
    private IEnumerator WaitSelectFilterColor()
    {
        GameObject close = GameObject.FindGameObjectWithTag(ColorVariationSelectionHUDView_CloseButton);
        Button closeButton = close.GetComponent<Button>();

        closeButton.interactable = false;

        InputSystem.EnableAllDispatch();

        FilterColorSelected = false;
        
        // Shows the left-pointing hand and hides the left marker, on the main pointer and on every
        // OtherMarker entry, again on each frame until the filter is chosen.
        while (!FilterColorSelected)
        {
            HandLeft.enabled = true;
            HandLeft.GetComponent<MovingFeedback>().enabled = true;
            MarkerLeft.enabled = false;

            for (int i = 0, iMax = OtherMarker.Length; i < iMax; i++)
            {
                OtherMarker[i].transform.Find(string_HandLeft).GetComponent<Image>().enabled = true;
                OtherMarker[i].transform.Find(string_HandLeft).GetComponent<MovingFeedback>().enabled = true;
                OtherMarker[i].transform.Find(string_MarkerLeft).GetComponent<Image>().enabled = false;
            }

            yield return null;
        }

        FinishStep();
    }

    /// <summary>
    /// Resets ColorChanged and waits for it to become true, keeping the close button locked until
    /// the player has picked a color.
    /// </summary>
    private IEnumerator WaitChangeColor()
    {
        GameObject close = GameObject.FindGameObjectWithTag(ColorVariationSelectionHUDView_CloseButton);
        Button closeButton = close.GetComponent<Button>();

        closeButton.interactable = false;

        InputSystem.EnableAllDispatch();

        ColorChanged = false;

        while (!ColorChanged)
        {
            yield return null;
        }

        closeButton.interactable = true;
        FinishStep();
    }

    #endregion
    
    #region AutomaticTerraform

    /// <summary>
    /// Keeps the terraform tool selection from being closed. Wait1Manip turns closing back on when
    /// it ends.
    /// </summary>
    private IEnumerator DisableTerraformCloseButton()
    {
        TerraformToolSelectionView.CanBeClosed = false;
        
        yield return null;
    }
    
    /// <summary>
    /// Resets the three camera counters and waits until any one of them reaches 1. That means a
    /// single move, rotate or zoom is enough.
    /// </summary>
    private IEnumerator Wait1Manip()
    {
        InputSystem.EnableAllDispatch();

        TerraformToolSelectionView.CanBeClosed = false;
        HandMove.enabled = true;

        needMoveCamera = 0;
        needRotateCamera = 0;
        needZoomCamera = 0;

        while (needMoveCamera < 1 && needRotateCamera < 1 && needZoomCamera < 1)
        {
            yield return null;
        }

        // Also waits until every touch or press has been released, so the next step does not start
        // in the middle of a gesture.
        while (InputSystem.HaveInput(true))
        {
            yield return null;
        }

        TerraformToolSelectionView.CanBeClosed = true;
        
        FinishStep();
    }

    #endregion

    #region CoasterBuilder

    /// <summary>
    /// Unlocks the node-removal buttons and waits for coaster edits. The step ends once
    /// coasterChangeCounter is above 1 and either the node angle or the node height counter has
    /// changed.
    /// </summary>
    private IEnumerator Wait2Manip()
    {
        InputSystem.EnableAllDispatch();
        EnableInteractableButtons(CoasterBuilderHUDView_RemoveLastNode);
        EnableInteractableButtons(CoasterBuilderHUDView_RemoveNode);
        EnableInteractableButtons(CoasterBuilderHUDView_RemoveSpecialInsertButton);
        coasterChangeCounter = 0;
        coasterChangeNodeAngle = 0;
        coasterChangeNodeHeight = 0;

        // For example, counter 2 with angle 0 and height 1 ends the loop, while counter 1 with
        // angle 3 keeps waiting.
        while (coasterChangeCounter <= 1 || (coasterChangeNodeAngle <= 0 && coasterChangeNodeHeight <= 0))
        {
            // The coaster buttons are disabled again on every frame, so other UI code cannot turn
            // them back on during this step.
            DisableCoasterButtons(true, true, true, false, false);

            yield return null;
        }

        FinishStep();
    }

    /// <summary>
    /// Waits until coasterInsertMenu becomes non-zero. While waiting, the hand points at the
    /// add-special-insert button whenever it is active and interactable.
    /// </summary>
    private IEnumerator WaitInsertMenu()
    {
        InputSystem.EnableAllDispatch();

        if (!lastNodeSelected)
        {
            // The special-insert button is unlocked only when the last node is not selected.
            EnableInteractableButtons(CoasterBuilderHUDView_AddSpecialInsertButton);
        }

        coasterInsertMenu = 0;
        Vector3 pos = MarkerDown.GetComponent<RectTransform>().localPosition; // Need to override the focus modifier...
        MarkerDown.GetComponent<MovingFeedback>().enabled = false;

        while (coasterInsertMenu == 0)
        {
            DisableCoasterButtons(true, true, false, false, false);
            GameObject go = GameObject.FindGameObjectWithTag(CoasterBuilderHUDView_AddSpecialInsertButton);

            if (go != null && go.GetComponent<Button>().interactable && go.activeInHierarchy)
            {
                HandDown.enabled = true;

                // The upward offset is added to the saved local position only while MovingFeedback
                // is off, so it is applied once. For example, a 90-unit-high button lifts
                // MarkerDown by 0.5 × 80 = 40 units.
                if (!MarkerDown.GetComponent<MovingFeedback>().enabled)
                {
                    MarkerDown.GetComponent<RectTransform>().localPosition =
                        pos + Vector3.up * 0.5f * (go.GetComponent<RectTransform>().GetHeight() - 10);
                }

                MarkerDown.GetComponent<MovingFeedback>().enabled = true;

                RectTransform rectTr = go.GetComponent<RectTransform>();
                // Moves from the button's pivot to its centre. For example, with pivot (0, 1),
                // width 200, height 80, scale 1 and canvas scale factor 2, the offset is (+200,
                // −80).
                Vector2 scrollableAreaPivotAdjustement = 0.5f * Vector2.one - rectTr.pivot;
                float scaleFactor = transform.root.GetComponent<Canvas>().scaleFactor;
                Vector3 newPosition = new Vector3(rectTr.position.x + scrollableAreaPivotAdjustement.x *
                    rectTr.GetWidth() * rectTr.localScale.x * scaleFactor,
                    rectTr.position.y + scrollableAreaPivotAdjustement.y *
                    rectTr.GetHeight() * rectTr.localScale.y * scaleFactor,
                    rectTr.position.z);
                Marker.GetComponent<RectTransform>().position = newPosition;
            }
            else
            {
                HandDown.enabled = false;
            }

            yield return null;
        }

        FinishStep();
    }

    /// <summary>
    /// Points at the next useful coaster builder control until test, validate or exit is used. The
    /// tutorial text changes to match the control being pointed at.
    /// </summary>
    private IEnumerator WaitTestCoaster()
    {
        InputSystem.EnableAllDispatch();

        EnableInteractableButtons(CoasterBuilderHUDView_TestButton);
        EnableInteractableButtons(CoasterBuilderHUDView_ValidateButton);
        coasterTestCoaster = 0;
        coasterValidateCoaster = 0;
        coasterExitCoaster = 0;
        Vector3 pos = MarkerDown.GetComponent<RectTransform>().localPosition; // Need to override the focus modifier...
        MarkerDown.GetComponent<MovingFeedback>().enabled = false;

        // The test, validate or exit counter can end this loop.
        while (coasterTestCoaster == 0 && coasterValidateCoaster == 0 && coasterExitCoaster == 0)
        {
            DisableCoasterButtons(false, false, false, false, false);
            EnableInteractableButtons(CoasterBuilderHUDView_TestButton);
            EnableInteractableButtons(CoasterBuilderHUDView_ValidateButton);
            
            GameObject go = GameObject.FindGameObjectWithTag(CoasterBuilderHUDView_ValidateButton);

            // The choice goes in this order: the validate button if it is usable; otherwise the
            // exit button, but only while the track is not closed; then the test button; and
            // finally the coaster length label when the coaster is too long.
            if (go == null || !go.GetComponent<Button>().interactable || !go.activeInHierarchy)
            {
                if (!coasterTrackIsClosed)
                {
                    go = GameObject.Find(string_ExitModeButton);
                }
            }

            if (go == null || go.name != ExitModeButton)
            {
                if (go == null || !go.GetComponent<Button>().interactable || !go.activeInHierarchy)
                {
                    go = GameObject.FindGameObjectWithTag(CoasterBuilderHUDView_TestButton);
                }

                if (go == null || !go.GetComponent<Button>().interactable || !go.activeInHierarchy)
                {
                    if (coasterTooLongCoaster)
                    {
                        go = GameObject.FindGameObjectWithTag(CoasterBuilderHUDView_CoasterLength);
                    }
                }
            }

            if (go != null && go.activeInHierarchy &&
                (go.GetComponent<Button>() == null || go.GetComponent<Button>().interactable ||
                 go.name == ExitModeButton))
            {
                GameObject tmp = go;
                // For the exit button, the pointer targets the completion text object when one
                // exists.
                if (tmp.name == ExitModeButton)
                {
                    GameObject txt = GameObject.Find(CompletionText);

                    if (txt)
                    {
                        tmp = txt;
                    }
                }

                // A target without a Button, such as the length label, gets the static MarkerDown.
                // A target with a Button gets the hand.
                if (tmp.GetComponent<Button>() == null)
                {
                    HandDown.enabled = false;
                    MarkerDown.enabled = true;
                }
                else
                {
                    HandDown.enabled = true;
                    MarkerDown.enabled = false;
                }

                // MovingFeedback is turned on only for Button targets. For a target without a
                // Button, the offset is recomputed from the saved position on every frame.
                if (!MarkerDown.GetComponent<MovingFeedback>().enabled)
                {
                    MarkerDown.GetComponent<RectTransform>().localPosition =
                        pos + Vector3.up * 0.5f * (tmp.GetComponent<RectTransform>().GetHeight() - 10);
                }

                if (tmp.GetComponent<Button>() != null) // we need the transform to update for markerdown...
                {
                    MarkerDown.GetComponent<MovingFeedback>().enabled = true;
                }

                RectTransform rectTr = tmp.GetComponent<RectTransform>();
                Vector2 scrollableAreaPivotAdjustement = 0.5f * Vector2.one - rectTr.pivot;
                float scaleFactor = transform.root.GetComponent<Canvas>().scaleFactor;
                Vector3 newPosition = new Vector3(rectTr.position.x + scrollableAreaPivotAdjustement.x *
                    rectTr.GetWidth() * rectTr.localScale.x * scaleFactor,
                    rectTr.position.y + scrollableAreaPivotAdjustement.y *
                    rectTr.GetHeight() * rectTr.localScale.y * scaleFactor,
                    rectTr.position.z);
                Marker.GetComponent<RectTransform>().position = newPosition;
            }
            else
            {
                HandDown.enabled = false;
                MarkerDown.enabled = false;
            }

            // Text is chosen by which control was picked: validate uses step + 3, exit uses step +
            // 2, the length label uses step + 1, and test or no target uses the current step.
            // Those later sequence entries must exist.
            if (go != null)
            {
                if (go.tag == CoasterBuilderHUDView_ValidateButton)
                {
                    TutorialSequenceData tuto =
                        TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 3);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                    TutoPage.text = tuto.stepRatio;
                }
                else if (go.name == ExitModeButton)
                {
                    TutorialSequenceData tuto =
                        TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 2);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                    TutoPage.text = tuto.stepRatio;
                }
                else if (go.tag == CoasterBuilderHUDView_TestButton)
                {
                    TutorialSequenceData tuto =
                        TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                    TutoPage.text = tuto.stepRatio;
                }
                else if (go.tag == CoasterBuilderHUDView_CoasterLength)
                {
                    TutorialSequenceData tuto =
                        TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 1);
                    TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                    TutoPage.text = tuto.stepRatio;
                }
            }
            else
            {
                TutorialSequenceData tuto =
                    TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step);
                TutoText.text = Localization.Instance.GetLocalizedString(tuto.text[0]);
                TutoPage.text = tuto.stepRatio;
            }

            yield return null;
        }

        // Test, validate or exit ends the loop; all buttons are then re-enabled before the step
        // finishes.
        EnableAllButtons();
        FinishStep();
    }
    
    #endregion

    #region SetupPriceTutorial

    /// <summary>
    /// Starts the price check only while the FilterCoasterInInventory sequence is not complete, so
    /// it does nothing after that sequence has been finished.
    /// </summary>
    public static void CheckPriceTuto(BaseCardData entity = null, ParkEntity parkEntity = null)
    {
        if (!TutorialManager.Instance.IsSequenceCompleted(TutorialSequenceType.FilterCoasterInInventory))
        {
            CoroutineRunner.RunCoroutine(CheckPriceTutoCoroutine(entity, parkEntity));
        }
    }

    /// <summary>
    /// After a one-frame wait, it looks through every park entity with the card's identification
    /// name. It dispatches OpenLargeInfoPanel for the first one whose ride price is not rated
    /// GoodValue.
    /// </summary>
    private static IEnumerator CheckPriceTutoCoroutine(BaseCardData entity = null, ParkEntity parkEntity = null)
    {
        yield return null;

        currentParkEntity = parkEntity;

        // When a park entity is passed in, currentParkEntity is already set and the search is
        // skipped. With no arguments, this only clears currentParkEntity.
        if (entity != null && currentParkEntity == null && ParkManager.currentPark != null)
        {
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesById(entity.identificationName);

            if (parkEntities != null && parkEntities.Count > 0)
            {
                for (int i = 0, iMax = parkEntities.Count; i < iMax; i++)
                {
                    currentParkEntity = parkEntities[i];

                    // Entities without a CollectableBrick are skipped, but currentParkEntity still
                    // ends up as the last entity looked at.
                    CollectableBrick brick = currentParkEntity.construction.GetBrick<CollectableBrick>();

                    if (brick != null)
                    {
                        int defaultPrice = brick.GetDefaultPrice();
                        int multipliedDefaultPrice = defaultPrice * 3;
                        // The division and multiplication cancel each other, so the result is
                        // CurrentPrice rounded. For example, a default of 10 gives 30, and 47 / 30
                        // × 30 rounds back to 47.
                        int currentPrice = Mathf.RoundToInt((float) brick.CurrentPrice / multipliedDefaultPrice * multipliedDefaultPrice);

                        SimulationParameters.RidePriceRatioBonusInfo priceInfo =
                            SimulationParameters.GetRidePriceBonus(brick.GetPriceDifference(currentPrice));

                        if (priceInfo.status != EntrancePriceBonusTypeEnum.GoodValue)
                        {
                            EventSystem.Dispatch(TutorialEvent.Tutorial, OpenLargeInfoPanel);
                            yield break;
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Clears currentParkEntity through the price check, then shows both the left and down hands on
    /// every frame. The partial gray blocker is applied once the loop exits.
    /// </summary>
    private IEnumerator SetupPriceTuto()
    {
        CoroutineRunner.RunCoroutine(CheckPriceTutoCoroutine());
        
        yield return null;
        
        int counter = 0;
        
        while (counter <= 0)
        {
            HandLeft.enabled = true;
            HandLeft.GetComponent<MovingFeedback>().enabled = true;
            MarkerLeft.enabled = false;
            
            HandDown.enabled = true;
            HandDown.GetComponent<MovingFeedback>().enabled = true;
            MarkerDown.enabled = false;

            // Turns on only the first child named HandDown, along with its animation.
            for (int i = 0, iMax = HandDown.transform.childCount; i < iMax; i++)
            {
                Transform childTransform = HandDown.transform.GetChild(i);

                if (childTransform.name == string_HandDown)
                {
                    childTransform.GetComponent<Image>().enabled = true;
                    childTransform.GetComponent<MovingFeedback>().enabled = true;
                    break;
                }
            }
            
            yield return null;
        }
        
        SetPartialBlocker();
        SetBlockerColor(ALPHA_GRAYED);
        
        FinishStep();
    }
    
    /// <summary>
    /// Grays the screen around the partial blocker so that only the price controls stand out.
    /// </summary>
    private IEnumerator ChangePrice()
    {
        SetPartialBlocker();
        SetBlockerColor(ALPHA_GRAYED);

        yield return null;
    }
    
    /// <summary>
    /// Dispatches the InfoPanelBig_PriceButton event and then keeps the down hand over the price
    /// button whenever that button is present.
    /// </summary>
    private IEnumerator OpenEntranceInfoPanel()
    {
        EventSystem.Dispatch(TutorialEvent.Tutorial, string_InfoPanelBig_PriceButton);
        
        SetPartialBlocker();
        SetBlockerColor(ALPHA_GRAYED);
        GameObject go = null;
        
        int counter = 0;
        
        while (counter <= 1)
        {
            go = GameObject.FindGameObjectWithTag(string_InfoPanelBig_PriceButton);
            
            if (go != null)
            {
                HandLeft.enabled = false;
                HandLeft.GetComponent<MovingFeedback>().enabled = false;
                MarkerLeft.enabled = false;
            
                HandDown.enabled = true;
                HandDown.GetComponent<MovingFeedback>().enabled = true;
                // Anchors the hand horizontally at 1 − width / (2 × screen width). That is half a
                // button width in from the right edge. For example, a 300-pixel button on a
                // 1080-pixel screen gives 0.861.
                HandDown.GetComponent<RectTransform>().anchorMin = new Vector2(1 - go.GetComponent<RectTransform>().GetWidth() / (2 * Screen.width), HandDown.GetComponent<RectTransform>().anchorMin.y);
                HandDown.GetComponent<RectTransform>().anchorMax = new Vector2(1 - go.GetComponent<RectTransform>().GetWidth() / (2 * Screen.width), HandDown.GetComponent<RectTransform>().anchorMax.y);
                HandDown.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, HandDown.GetComponent<RectTransform>().anchoredPosition.y);
                MarkerDown.enabled = false;

                for (int i = 0, iMax = HandDown.transform.childCount; i < iMax; i++)
                {
                    Transform childTransform = HandDown.transform.GetChild(i);

                    if (childTransform.name == string_HandDown)
                    {
                        childTransform.GetComponent<Image>().enabled = true;
                        childTransform.GetComponent<MovingFeedback>().enabled = true;
                        break;
                    }
                }
            }
            
            yield return null;
        }

        // Both hands and their animations are turned off before the step finishes.
        HandLeft.enabled = false;
        HandLeft.GetComponent<MovingFeedback>().enabled = false;

        HandDown.enabled = false;
        HandDown.GetComponent<MovingFeedback>().enabled = false;

        FinishStep();
    }
    
    #endregion

    #region HeatMap

    private IEnumerator SelectLastSuperNode()
    {
        // Sends the event with no payload. Whatever listens for it selects the coaster's last
        // super node.
        EventSystem.Dispatch(CoasterBuildingEvent.SelectLastSuperNode, null);
        
        yield return null;
    }
    
    private IEnumerator DeselectSuperNode()
    {
        EventSystem.Dispatch(CoasterBuildingEvent.DeselectSuperNode, null);
        
        yield return null;
    }
    
    /// <summary>
    /// Hides any cone left from an earlier step, shows the main park cone with its hand image
    /// hidden, and blocks buttons while this trigger is the current one.
    /// </summary>
    private IEnumerator HighlightMainPark()
    {
        if (cone != null)
        {
            cone.SetActive(false);
        }
        
        // Uses the first child of the tagged object as the cone that is shown and hidden.
        cone = GameObject.FindGameObjectWithTag("Inner_Cone_MainPark").transform.GetChild(0).gameObject;

        if (cone != null)
        {
            DisableAllButtons();
            cone.SetActive(true);
            // GetComponentInChildren also checks the cone itself, so the first Image found there
            // or below is the one hidden.
            Image hand = cone.GetComponentInChildren<Image>();

            if (hand)
            {
                hand.enabled = false;
            }
        
            // The highlight stays until the current tutorial moves to another trigger or is
            // cleared. The cone is then hidden and buttons come back.
            while (currentTuto != null && currentTuto.triggerId == "HighlightMainPark")
            {
                yield return null;
            }
            
            cone.SetActive(false);
            EnableAllButtons();
        }
    }
    
    /// <summary>
    /// Same as HighlightMainPark, but for the scenarios cone. It ends when the current trigger is
    /// no longer HighlightScenarios.
    /// </summary>
    private IEnumerator HighlightScenarios()
    {
        if (cone != null)
        {
            cone.SetActive(false);
        }
        
        cone = GameObject.FindGameObjectWithTag("Inner_Cone_Scenarios").transform.GetChild(0).gameObject;

        if (cone != null)
        {
            DisableAllButtons();
            cone.SetActive(true);
            Image hand = cone.GetComponentInChildren<Image>();

            if (hand)
            {
                hand.enabled = false;
            }
        
            while (currentTuto != null && currentTuto.triggerId == "HighlightScenarios")
            {
                yield return null;
            }
            
            cone.SetActive(false);
            EnableAllButtons();
        }
    }
    
    /// <summary>
    /// Shows the scenarios cone with its hand and enables input. The step ends when the trigger
    /// changes or the hub camera target moves from where it started.
    /// </summary>
    private IEnumerator PointScenarios()
    {
        if (cone != null)
        {
            cone.SetActive(false);
        }

        cone = GameObject.FindGameObjectWithTag("Inner_Cone_Scenarios").transform.GetChild(0).gameObject;

        if (cone != null)
        {
            DisableAllButtons();
            cone.SetActive(true);
            InputSystem.EnableAllDispatch();

            Vector3 startPosition =
                CameraUtils.parkHubCamera.CameraTarget.transform.localPosition;
            
            // Unity's Vector3 equality is approximate, so only a real camera move ends the wait,
            // not tiny float drift.
            while (currentTuto != null && currentTuto.triggerId == "PointScenarios" && CameraUtils.parkHubCamera.CameraTarget.transform.localPosition == startPosition)
            {
                yield return null;
            }
            
            cone.SetActive(false);
            EnableAllButtons();
            // After the camera moves, the full gray blocker covers the screen again for the
            // following step.
            ApplyFullBlocker();
            SetBlockerColor(ALPHA_GRAYED);
        }
    }
    
    #endregion
}
