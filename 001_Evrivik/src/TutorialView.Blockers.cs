/*
 * Drives the tutorial overlay for one step at a time. Refresh is a coroutine that first waits
 * until no other dialog covers the screen and every point of interest named by the current step is
 * found and active. It then resets the overlay and chooses how the step is finished: by a listed
 * player action, by the Next button, or by a tap on a hole cut around the target. Reset,
 * RefreshFlip, SetPoi and SetPartialBlocker are its building blocks. The shared currentTuto,
 * currentTextIdx, pointOfInterest and OtherMarker fields carry state between them. SetBlockerColor
 * separates the input-catching blockers from their visible twins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Evrivik.RCTM.Events;
using System.Collections.Generic;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;


//Terraforming elements

public partial class TutorialView : BaseView,  IEventObserver
{
    /// <summary>
    /// Shows the first child of the object tagged Inner_Cone_Scenario_1 and keeps it visible, frame
    /// by frame, for as long as the current step's triggerId stays PointScenario1. It then hides
    /// the cone and turns buttons back on. The loop ends as soon as currentTuto becomes null or
    /// moves to another step.
    /// </summary>
    private IEnumerator PointScenario1()
    {
        // Hides any cone left from an earlier call, because cone is overwritten just below.
        if (cone != null)
            cone.SetActive(false);

        // The cone is the first child of the tagged object, not the tagged object itself, so that
        // child is what gets shown and hidden.
        cone = GameObject.FindGameObjectWithTag("Inner_Cone_Scenario_1").transform.GetChild(0).gameObject;
        if (cone != null)
        {
            // After DisableAllButtons, input dispatch is re-enabled and the Button on the
            // NewBubble path is switched back on by itself. While the cone is shown, that bubble
            // is the one button this method turns on.
            this.DisableAllButtons();
            cone.SetActive(true);
            InputSystem.EnableAllDispatch();
            GameObject excl = GameObject.Find("/ViewCanvas/LandmarkView/ParkHubView(Clone)/ParkHubScenarioIconMarkersParent/ScenarioMapIconMarker(Clone)/NewBubble");
            if (excl != null)
            {
                Button button = excl.GetComponent<Button>();
                if (button != null)
                    button.enabled = true;
            }
          
            while (this.currentTuto != null && this.currentTuto.triggerId == "PointScenario1")
            {
                yield return null;
            }
            // The cone is hidden and buttons restored only after the wait loop above has ended.
            cone.SetActive(false);

            this.EnableAllButtons();
        }
    }
    


    /// <summary>
    /// Returns the overlay to its neutral state and then puts the full blocker over the screen.
    /// </summary>
    public void ResetBlock()
    {
        Reset();
        this.ApplyFullBlocker();
    }

    /// <summary>
    /// SetBlockerColor must follow Reset, because Reset sets every blocker back to ALPHA_TOTAL and
    /// would undo the grayed colour.
    /// </summary>
    public void ResetBlockGrayed()
    {
        Reset();
        this.ApplyFullBlocker();
        this.SetBlockerColor(ALPHA_GRAYED);
    }

    /// <summary>
    /// Puts every overlay element back into its hidden or default state and places the panel from
    /// the current step's layout values. Refresh calls this before building each step and on every
    /// frame it waits.
    /// </summary>
    private void Reset()
    {
        // With no panel, nothing at all is reset. Not even the texts or blockers further down are
        // touched.
        if (!this.panel)
            return;

        if (this.panel)
        {
            if (this.currentTuto != null)
            {
                // anchorMin and anchorMax get the same point, so the panel is pinned at one spot
                // rather than stretched. anchoredPosition then offsets it from that spot.
                this.panel.anchorMin = new Vector2(this.currentTuto.panelAnchorHorizontal, this.currentTuto.panelAnchorVertical);
                this.panel.anchorMax = new Vector2(this.currentTuto.panelAnchorHorizontal, this.currentTuto.panelAnchorVertical);
                this.panel.pivot = new Vector2(this.currentTuto.panelPivotHorizontal, this.currentTuto.panelPivotVertical);
                this.panel.anchoredPosition = new Vector2(this.currentTuto.panelPositionHorizontal, this.currentTuto.panelPositionVertical);
                // A panelWidth of zero or less leaves the panel at its current width.
                if (this.currentTuto.panelWidth > 0)
                    this.panel.SetWidth(this.currentTuto.panelWidth);
            }

            VerticalLayoutGroup layout = this.panel.GetComponent<VerticalLayoutGroup>();
            // Sets the left padding back to 0. This undoes the -150 that RefreshFlip applies in
            // its flipped branch.
            layout.padding = new RectOffset(0, layout.padding.right, layout.padding.top, layout.padding.bottom);

            // Horizontal anchor 0 aligns the children lower-left, anchor 1 aligns them
            // lower-right, and any other value, such as 0.5 or no current step, centres them.
            if (this.currentTuto != null && this.currentTuto.panelAnchorHorizontal == 0)
            {
                layout.childAlignment = TextAnchor.LowerLeft;
            }
            else if (this.currentTuto != null && this.currentTuto.panelAnchorHorizontal == 1)
            {
                layout.childAlignment = TextAnchor.LowerRight;
            }
            else
            {
                layout.childAlignment = TextAnchor.LowerCenter;
            }
        }

        this.TutoText.enabled = false;
        this.TutoPage.enabled = false;

        this.NextButton.gameObject.SetActive(false);

        this.FullBlocker.gameObject.SetActive(false);

        this.PartialBlocker.SetActive(false);
        // SetBlockerColor with ALPHA_TOTAL also sets the visual blockers and the full blocker, so
        // any grayed tint from the last step is cleared.
        this.SetBlockerColor(TutorialView.ALPHA_TOTAL);

        this.VisualPartialBlocker.SetActive(false);

        // The marker objects stay active and only their components are turned off. Refresh later
        // re-enables just the component, and with it the MovingFeedback, for the one direction it
        // needs.
        this.MarkerTop.gameObject.SetActive(true);
        this.MarkerDown.gameObject.SetActive(true);
        this.MarkerLeft.gameObject.SetActive(true);
        this.MarkerRight.gameObject.SetActive(true);
        this.MarkerTop.enabled = false;
        this.MarkerDown.enabled = false;
        this.MarkerLeft.enabled = false;
        this.MarkerRight.enabled = false;
        this.MarkerTop.GetComponent<MovingFeedback>().enabled = false;
        this.MarkerDown.GetComponent<MovingFeedback>().enabled = false;
        this.MarkerLeft.GetComponent<MovingFeedback>().enabled = false;
        this.MarkerRight.GetComponent<MovingFeedback>().enabled = false;

        // The hands follow the same pattern as the markers: the objects stay active, and the
        // components and their MovingFeedback are off.
        this.HandTop.gameObject.SetActive(true);
        this.HandDown.gameObject.SetActive(true);
        this.HandLeft.gameObject.SetActive(true);
        this.HandRight.gameObject.SetActive(true);
        this.HandTop.enabled = false;
        this.HandDown.enabled = false;
        this.HandLeft.enabled = false;
        this.HandRight.enabled = false;
        this.HandTop.GetComponent<MovingFeedback>().enabled = false;
        this.HandDown.GetComponent<MovingFeedback>().enabled = false;
        this.HandLeft.GetComponent<MovingFeedback>().enabled = false;
        this.HandRight.GetComponent<MovingFeedback>().enabled = false;

        this.MovingTiles.SetActive(false);

        this.Bubble.enabled = false;
        // The padding 229 left and 59 right is the same non-flipped layout that RefreshFlip sets
        // in its else branch.
        this.BubbleLayout.padding = new RectOffset(229, 59, this.BubbleLayout.padding.top, this.BubbleLayout.padding.bottom);
        this.CharacterLeft.enabled = false;
        this.BubbleSpikeLeft.enabled = false;
        this.CharacterRight.enabled = false;
        this.BubbleSpikeRight.enabled = false;

        // Both skip groups start off. RefreshFlip turns on at most one of them, on the side away
        // from the character.
        this.SkipButtonGroupLeft.SetActive(false);
        this.SkipButtonGroupRight.SetActive(false);

        this.HandMove.enabled = false;
        this.HandZoom.enabled = false;
        this.HandRotate.enabled = false;
    }

    /// <summary>
    /// Only the visual layer and FullBlocker take the given colour. The input-catching BlockerTop,
    /// BlockerDown, BlockerLeft, BlockerRight and the Hole image always get ALPHA_TOTAL, whatever
    /// colour is passed in.
    /// </summary>
    private void SetBlockerColor(Color color)
    {
        this.BlockerTop.color = TutorialView.ALPHA_TOTAL;
        this.BlockerDown.color = TutorialView.ALPHA_TOTAL;
        this.BlockerLeft.color = TutorialView.ALPHA_TOTAL;
        this.BlockerRight.color = TutorialView.ALPHA_TOTAL;
        this.Hole.GetComponent<Image>().color = TutorialView.ALPHA_TOTAL;

        this.VisualBlockerTop.color = color;
        this.VisualBlockerDown.color = color;
        this.VisualBlockerLeft.color = color;
        this.VisualBlockerRight.color = color;
        this.VisualHole.color = color;

        this.FullBlocker.color = color;
    }

    /// <summary>
    /// True when currentTextIdx points inside the step's text array at a non-empty entry. For
    /// example, with three texts, index 2 checks text[2], and index 3 returns false.
    /// </summary>
    private bool CanRunRefresh()
    {
        if (this.currentTuto.text.Length > this.currentTextIdx)
        {
            string text = this.currentTuto.text[this.currentTextIdx];
            if (text != null && text != string.Empty)
                return true;
        }

        return false;
    }
    /// <summary>
    /// forceFlip works in three ways. A value of 1 always flips. A value of -1 uses the step's flip
    /// flag. Any other value keeps the non-flipped layout. It does nothing when there is no panel
    /// or no current step.
    /// </summary>
    private void RefreshFlip()
    {
        if (!this.panel)
            return;

        if (this.currentTuto != null)
        {
            if (this.forceFlip == 1 || (this.forceFlip == -1 && this.currentTuto.flip))
            {
                if (this.panel)
                {
                    this.Bubble.enabled = true;
                    // The flipped layout mirrors the default one. The bubble padding becomes 59
                    // left and 229 right, and the right-hand character and spike are shown.
                    this.BubbleLayout.padding = new RectOffset(59, 229, this.BubbleLayout.padding.top, this.BubbleLayout.padding.bottom);
                    this.CharacterLeft.enabled = false;
                    this.BubbleSpikeLeft.enabled = false;
                    this.CharacterRight.enabled = true;
                    this.BubbleSpikeRight.enabled = true;

                    // A skip group is shown only for steps that can be skipped and do not close on
                    // tap. Otherwise both groups stay off, as Reset left them.
                    if (this.currentTuto.canSkip && !this.currentTuto.tapToClose)
                    {
                        this.SkipButtonGroupLeft.SetActive(true);
                        this.SkipButtonGroupRight.SetActive(false);
                    }

                    VerticalLayoutGroup layout = this.panel.GetComponent<VerticalLayoutGroup>();
                    // The flipped layout pulls the panel content 150 units to the left. Reset and
                    // the non-flipped branch put the left padding back to 0.
                    layout.padding = new RectOffset(-150, layout.padding.right, layout.padding.top, layout.padding.bottom);
                }
            }
            else
            {
                if (this.panel)
                {
                    this.Bubble.enabled = true;
                    this.BubbleLayout.padding = new RectOffset(229, 59, this.BubbleLayout.padding.top, this.BubbleLayout.padding.bottom);
                    this.CharacterLeft.enabled = true;
                    this.BubbleSpikeLeft.enabled = true;
                    this.CharacterRight.enabled = false;
                    this.BubbleSpikeRight.enabled = false;

                    if (this.currentTuto.canSkip && !this.currentTuto.tapToClose)
                    {
                        this.SkipButtonGroupLeft.SetActive(false);
                        this.SkipButtonGroupRight.SetActive(true);
                    }

                    VerticalLayoutGroup layout = this.panel.GetComponent<VerticalLayoutGroup>();
                    layout.padding = new RectOffset(0, layout.padding.right, layout.padding.top, layout.padding.bottom);
                }
            }
        }
    }

    /// <summary>
    /// Resolves entry i of the split point-of-interest list into pointOfInterest[i], using the
    /// first rule that matches. An entry starting with string_parentheses is looked up by its name
    /// without the surrounding parentheses. An entry containing the tilde is walked as a path. An
    /// entry starting with a slash is passed whole to GameObject.Find. Anything else is treated as
    /// a tag.
    /// </summary>
    private void SetPoi(string[] poi, int i)
    {
        if (poi[i].StartsWith(string_parentheses))
        {
            this.pointOfInterest[i] = GameObject.Find(poi[i].TrimStart(open_parentheses).TrimEnd(close_parentheses));
        }
        else if (poi[i].Contains(string_tilde))
        {
            this.pointOfInterest[i] = null;
            // Tilde path: each segment split on the slash is a child name, optionally followed by
            // the tilde and a 1-based index. For example, Row, the tilde and 2 picks the second
            // child named Row. Empty segments, such as the one before a leading slash, are
            // skipped.
            string[] path = poi[i].Split(slash);
            int len = path.Length;
            for (int j = 0; j < len; j++)
            {
                if (path[j] == string.Empty)
                    continue;

                string[] pathElement = path[j].Split(tilde);
                string name = pathElement[0];
                int count = 1;
                if (pathElement.Length > 1)
                    count = int.Parse(pathElement[1]);

                if (this.pointOfInterest[i] == null)
                {
                    // The first non-empty segment is looked up as a root object by prefixing the
                    // slash.
                    this.pointOfInterest[i] = GameObject.Find(slash + name);
                }
                else
                {
                    // k counts the children with a matching name until it reaches the wanted
                    // index. If fewer children match, pointOfInterest[i] stays on the parent found
                    // so far.
                    int k = 0;
                    int len2 = this.pointOfInterest[i].transform.childCount;
                    for (int l = 0; l < len2; l++)
                    {
                        if (this.pointOfInterest[i].transform.GetChild(l).name == name)
                        {
                            k++;
                            if (k == count)
                            {
                                this.pointOfInterest[i] = this.pointOfInterest[i].transform.GetChild(l).gameObject;
                                break;
                            }
                        }
                    }
                }
            }
        }
        else if (poi[i].StartsWith(string_slash))
        {
            this.pointOfInterest[i] = GameObject.Find(poi[i]);
        }
        else
        {
            // A null result here, or from any branch, makes Refresh keep retrying on later frames.
            this.pointOfInterest[i] = GameObject.FindGameObjectWithTag(poi[i]);
        }
    }

    /// <summary>
    /// Builds the overlay for currentTuto and currentTextIdx, possibly over many frames. It stops
    /// and calls FallBack whenever the view or its panel has been destroyed. It clears
    /// refreshCoroutine only when it reaches its end, so the early exits through FallBack leave
    /// that field set.
    /// </summary>
    private IEnumerator Refresh()
    {
        // Unity's overloaded equality treats a destroyed object as null, so this catches a view
        // torn down while the coroutine was pending.
        if (!this || !this.panel || !this.gameObject)
        {
            this.FallBack();
            yield break;
        }

        bool otherDialogOver = false;

        if (this.currentTuto != null)
        {
            // For the GameStart, BrokenRide and OnEnoughTicketForPack triggers, the step waits
            // until no other dialog is over the view and the OverlayEverything object exists.
            if (this.currentTuto.sequenceTrigger == string_GameStart || this.currentTuto.sequenceTrigger == string_BrokenRide || this.currentTuto.sequenceTrigger == string_OnEnoughTicketForPack)
            {
                GameObject overlayEverything = null;

                otherDialogOver = this.IsOtherDialogOver();
                overlayEverything = GameObject.Find(OverlayEverything);
                while (otherDialogOver || overlayEverything == null)
                {
                    if (otherDialogOver || overlayEverything == null)
                    {
                        if (!this || !this.panel || !this.gameObject)
                        {
                            this.FallBack();
                            yield break;
                        }

                        // While waiting, the overlay is reset and buttons and input are released,
                        // so the player can deal with whatever is on screen. The check runs again
                        // next frame.
                        this.Reset();
                        this.FullBlocker.gameObject.SetActive(false);
                        this.EnableAllButtons();
                        InputSystem.EnableAllDispatch();

                        yield return null;
                    }

                    otherDialogOver = this.IsOtherDialogOver();
                    overlayEverything = GameObject.Find(OverlayEverything);
                }
            }
        }

        // Each target named in the semicolon-separated pointOfInterest is resolved in order. The
        // loop waits per target until the target exists, is active both itself and in its
        // hierarchy, and no other dialog is over it.
        if (this.currentTuto.pointOfInterest != null && this.currentTuto.pointOfInterest != string.Empty)
        {
            string[] poi = this.currentTuto.pointOfInterest.Split(semicolon);
            // The array is rebuilt for every refresh, so targets from an earlier step never carry
            // over.
            this.pointOfInterest = new GameObject[poi.Length];
            for (int i = 0, len = poi.Length; i < len; i++)
            {
                // otherDialogOver keeps its value from the waiting phase above. It is only updated
                // here once the inner loop runs SetPoi.
                while (this.pointOfInterest[i] == null || !this.pointOfInterest[i].activeSelf || !this.pointOfInterest[i].activeInHierarchy || otherDialogOver)
                {
                    this.SetPoi(poi, i);
                    otherDialogOver = this.IsOtherDialogOver();
            
                    if (this.pointOfInterest[i] == null || !this.pointOfInterest[i].activeSelf || !this.pointOfInterest[i].activeInHierarchy || otherDialogOver)
                    {
                        if (!this || !this.panel || !this.gameObject)
                        {
                            this.FallBack();
                            yield break;
                        }

                        this.Reset();

                        if (this.panel)
                        {
                            this.FullBlocker.gameObject.SetActive(false);
                            this.EnableAllButtons();
                            InputSystem.EnableAllDispatch();
                        }

                        yield return null;
                    }
                }
            }
        }

        // The overlay is reset once all targets are ready, so the step is built from a clean
        // state.
        this.Reset();

       
        // On the DragCoaster step, the full blocker is turned on and the text panel is hidden. The
        // panel stays hidden until some other code shows it again.
        if (this.currentTuto.triggerId == string_DragCoaster)
        {
            this.FullBlocker.gameObject.SetActive(true);
            this.panel.gameObject.SetActive(false);
        }

        this.RefreshFlip();
        this.ApplyFullBlocker();

        bool needFullBlocker = false;

        // The step's text entries are localisation keys, and the current one is looked up in
        // Localization.
        this.TutoText.text = Localization.Instance.GetLocalizedString(this.currentTuto.text[this.currentTextIdx]);
        this.TutoText.enabled = true;

        this.TutoPage.text = this.currentTuto.stepRatio;
        this.TutoPage.enabled = true;

        bool haveAction = false;
        bool actionShown = false;

        // A following text exists only if the next entry is present and non-empty. For example,
        // with texts A, B and an empty entry at index 1, there is no next text.
        bool hasNextText = this.currentTuto.text.Length > this.currentTextIdx + 1 && !string.IsNullOrEmpty(this.currentTuto.text[this.currentTextIdx + 1]);
        if (!hasNextText)
        {
            // On the last text, these triggers finish the step through a player action, so neither
            // the Next button nor a tap is set up for them.
            switch (this.currentTuto.triggerId)
            {
                case string_DragMerryGoRound:
                case string_DragAndDropMGRInFair:
                case string_DragAndDropSnail:
                case string_DragCoaster:
                case string_DragBurger:
                case string_DragToilet:
                case string_DragSpecialInsert:
                case string_DropMerryGoRound:
                case string_ConnectMerryGoRound:
                case string_TapMerryGoRound:
                case string_TapCards:
                // terraforming elements
                case string_PropPlacement:
                case string_HoldProp:
                case string_MoveCamera:
                case string_ZoomCamera:
                case string_RotateCamera:
                case string_TerraformingDragCamera:
                case string_DropCoaster:
                case string_DropBurger:
                case string_DropToilet:
                case string_DragAddNode:
                case string_CloseTrack:
                case string_SelectNode:
                case string_UnselectNode:
                case string_ChangeHeight:
                case string_ChangeBanking:
                case string_Wait1Manip:
                case string_Wait2Manip:
                case string_WaitInsertMenu:
                case string_WaitTestCoaster:
                case string_ChangePrice:
                case string_WaitSelectValidBuilding:
                case string_WaitSelectFilterColor:
                case string_WaitChangeColor:
                case string_WaitSelectPhotoBooth: 
                case "PointScenarios":
                case "PointScenario1":
                    haveAction = true;
                    actionShown = true;
                    break;
            }
        }

        // When more text follows, the step blocks the whole screen and waits for the Next button.
        if (hasNextText && !haveAction)
        {
            this.ApplyFullBlocker();
            needFullBlocker = true;
            this.NextButton.gameObject.SetActive(true);
            haveAction = true;
            actionShown = true;
        }

        // Grayed steps, and steps that show a marker with a partial blocker on a target, tint the
        // visual blockers.
        if (this.currentTuto.grayedBlockPanel)
        {
            this.SetBlockerColor(TutorialView.ALPHA_GRAYED);
            actionShown = true;
        }
        else if (this.currentTuto.marker && this.currentTuto.partialBlockPanel && !string.IsNullOrEmpty(this.currentTuto.pointOfInterest))
        {
            this.SetBlockerColor(TutorialView.ALPHA_GRAYED);
            actionShown = true;
        }

        if (this.currentTuto.pointOfInterest != null && this.currentTuto.pointOfInterest != string.Empty && this.pointOfInterest != null)
        {
            // Marker clones from the previous refresh are destroyed. The new array has one slot
            // per extra target; for example, three targets make two clones.
            for (int i = 0, len = this.OtherMarker.Length; i < len; i++)
                UnityEngine.Object.Destroy(this.OtherMarker[i]);
            this.OtherMarker = new GameObject[this.pointOfInterest.Length - 1];

            for (int i = 0, len = this.pointOfInterest.Length; i < len; i++)
            {
                // The target's size is also used to push the arrow or hand out to the target's
                // edge.
                float width = this.GetPointOfInterestSize(i).x;
                float height = this.GetPointOfInterestSize(i).y;
                if (this.currentTuto.marker)
                {
                    if (i == 0)
                    {
                        // The main Marker sits on the first target. Clones for the other targets
                        // copy it and are placed at their own targets.
                        this.Marker.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(i);
                    }
                    switch(this.currentTuto.markerAngle)
                    {
                        // For every target after the first, a clone of Marker is parented beside
                        // it with unit scale and stored in OtherMarker[i - 1]. This happens for
                        // every markerAngle.
                        case string_Left:
                            if (i > 0)
                            {
                                GameObject clone = UnityEngine.Object.Instantiate(this.Marker);
                                clone.transform.SetParent(this.Marker.transform.parent);
                                clone.GetComponent<RectTransform>().localScale = Vector3.one;

                                clone.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(i);

                                this.OtherMarker[i - 1] = clone;
                            }
                            else
                            {
                                // A partial blocker without a full blocker shows the animated
                                // hand. Any other combination shows the plain arrow marker.
                                if (this.currentTuto.partialBlockPanel && !this.currentTuto.fullBlockPanel)
                                {
                                    this.HandLeft.enabled = true;
                                    this.HandLeft.GetComponent<MovingFeedback>().enabled = true;
                                }
                                else
                                {
                                    this.MarkerLeft.enabled = true;
                                }
                                RectTransform rect = this.MarkerLeft.GetComponent<RectTransform>();
                                // The arrow is moved by half the target's size along its axis. For
                                // example, a target 200 wide puts MarkerLeft at markerLeftPos plus
                                // 100 on x.
                                rect.localPosition = this.markerLeftPos + Vector3.right * 0.5f * width;
                            }
                            break;
                        case string_Right:
                            if (i > 0)
                            {
                                GameObject clone = UnityEngine.Object.Instantiate(this.Marker);
                                clone.transform.SetParent(this.Marker.transform.parent);
                                clone.GetComponent<RectTransform>().localScale = Vector3.one;

                                clone.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(i);
                    
                                this.OtherMarker[i - 1] = clone;
                            }
                            else
                            {
                                if (this.currentTuto.partialBlockPanel && !this.currentTuto.fullBlockPanel)
                                {
                                    this.HandRight.enabled = true;
                                    this.HandRight.GetComponent<MovingFeedback>().enabled = true;
                                }
                                else
                                {
                                    this.MarkerRight.enabled = true;
                                }
                                RectTransform rect = this.MarkerRight.GetComponent<RectTransform>();
                                rect.localPosition = this.markerRightPos - Vector3.right * 0.5f * width;
                            }
                            break;
                        case string_Down:
                            if (i > 0)
                            {
                                GameObject clone = UnityEngine.Object.Instantiate(this.Marker);
                                clone.transform.SetParent(this.Marker.transform.parent);
                                clone.GetComponent<RectTransform>().localScale = Vector3.one;

                                clone.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(i);
                    
                                this.OtherMarker[i - 1] = clone;
                            }
                            else
                            {
                                if (this.currentTuto.partialBlockPanel && !this.currentTuto.fullBlockPanel)
                                {
                                    this.HandDown.enabled = true;
                                    this.HandDown.GetComponent<MovingFeedback>().enabled = true;
                                }
                                else
                                {
                                    this.MarkerDown.enabled = true;
                                }
                                RectTransform rect = this.MarkerDown.GetComponent<RectTransform>();
                                rect.localPosition = this.markerDownPos + Vector3.up * 0.5f * height;
                            }
                            break;
                        default:
                            if (i > 0)
                            {
                                GameObject clone = UnityEngine.Object.Instantiate(this.Marker);
                                clone.transform.SetParent(this.Marker.transform.parent);
                                clone.GetComponent<RectTransform>().localScale = Vector3.one;

                                clone.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(i);
                    
                                this.OtherMarker[i - 1] = clone;
                            }
                            else
                            {
                                if (this.currentTuto.partialBlockPanel && !this.currentTuto.fullBlockPanel)
                                {
                                    this.HandTop.enabled = true;
                                    this.HandTop.GetComponent<MovingFeedback>().enabled = true;
                                }
                                else
                                {
                                    this.MarkerTop.enabled = true;
                                }
                                RectTransform rect = this.MarkerTop.GetComponent<RectTransform>();
                                // The default case covers any markerAngle other than Left, Right
                                // or Down, and uses the top arrow and hand.
                                rect.localPosition = this.markerTopPos - Vector3.up * 0.5f * height;
                            }
                            break;
                    }

                    actionShown = true;
                }
            }

            // If a marker was shown but nothing finishes the step yet, a hole is cut around the
            // target. A partial-only blocker then hands the step to NeedTap.
            if (!haveAction && actionShown)
            {
                this.SetPartialBlocker();

                if (this.currentTuto.partialBlockPanel && !this.currentTuto.fullBlockPanel)
                {
                    haveAction = true;
                    this.NeedTap();
                }
            }
        }

        // With no action set up at all, the fallback is the full blocker and the Next button.
        if (!haveAction)
        {
            this.ApplyFullBlocker();
            needFullBlocker = true;
            this.NextButton.gameObject.SetActive(true);
            haveAction = true;
            actionShown = true;

            if (this.currentTuto.fullBlockPanel)
            {
                // A full-block step that also has a target still gets a hole cut around the
                // target. The full blocker is then set to ALPHA_TOTAL instead of its current
                // colour.
                if (this.currentTuto.partialBlockPanel || !string.IsNullOrEmpty(this.currentTuto.pointOfInterest))
                {
                    this.SetPartialBlocker();
                    this.FullBlocker.color = TutorialView.ALPHA_TOTAL;
                }
            }
        }

        if (!actionShown)
        {
            this.SetBlockerColor(TutorialView.ALPHA_GRAYED);
            actionShown = true;
        }

        // needFullBlocker is true only on the Next-button paths. On every other path, the full
        // blocker turned on earlier, including by ApplyFullBlocker and the DragCoaster branch, is
        // switched off here.
        if (!needFullBlocker)
        {
            this.FullBlocker.gameObject.SetActive(false);
        }


        // Clearing the handle marks that no refresh is in progress.
        this.refreshCoroutine = null;
    }

    /// <summary>
    /// Cuts a hole around the first target and adds holes under each extra marker clone. The input
    /// layer matches each target exactly, and the visual layer is 1.5 times larger. It runs only
    /// for partial-block steps, or full-block steps that name a target.
    /// </summary>
    private void SetPartialBlocker()
    {
        if (this.currentTuto.partialBlockPanel || (this.currentTuto.fullBlockPanel && !string.IsNullOrEmpty(this.currentTuto.pointOfInterest)))
        {
            float width = this.GetPointOfInterestSize(0).x;
            float height = this.GetPointOfInterestSize(0).y;

            float halfWidth = 0.5f * width;
            float halfHeight = 0.5f * height;

            // Both blocker groups are centred on the first target, so the four blocker rects are
            // placed relative to it.
            this.PartialBlocker.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(0);
            this.PartialBlocker.SetActive(true);

            RectTransform rect = this.BlockerTop.GetComponent<RectTransform>();
            // Each blocker is pushed out by 5000 plus half the target's size. For a 200 by 100
            // target, the top blocker goes to y = 5050 and the left one to x = -5100.
            rect.localPosition = new Vector3(0, 5000+halfHeight, 0);

            rect = this.BlockerDown.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(0, -5000-halfHeight+float.Epsilon, 0);

            rect = this.BlockerLeft.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(-5000-halfWidth, 0, 0);
            // The left and right blockers take the target's height, so they fill only the band
            // beside the hole.
            rect.SetHeight(height);

            rect = this.BlockerRight.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(5000+halfWidth, 0, 0);
            rect.SetHeight(height);

            // The input Hole is sized exactly to the target.
            rect = this.Hole.GetComponent<RectTransform>();
            rect.anchoredPosition = Vector3.zero;
            rect.SetWidth(width);
            rect.SetHeight(height);

            // The visual layer is 1.5 times the target size. A 200 by 100 target gives a 300 by
            // 150 visual hole, and the top visual blocker moves to y = 5075.
            width = width * 1.5f;
            height = height * 1.5f;
            
            this.VisualPartialBlocker.GetComponent<RectTransform>().position = this.GetPointOfInterestPosition(0);
            this.VisualPartialBlocker.SetActive(true);

            rect = this.VisualBlockerTop.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(0, 5000+0.5f*height, 0);

            rect = this.VisualBlockerDown.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(0, -5000-0.5f*height+float.Epsilon, 0);

            rect = this.VisualBlockerLeft.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(-5000-0.5f*width, 0, 0);
            rect.SetHeight(height);

            rect = this.VisualBlockerRight.GetComponent<RectTransform>();
            rect.localPosition = new Vector3(5000+0.5f*width, 0, 0);
            rect.SetHeight(height);

            rect = this.VisualHole.GetComponent<RectTransform>();
            rect.anchoredPosition = Vector3.zero;
            rect.SetWidth(width);
            rect.SetHeight(height);

            // Extra marker clones get their own Hole and VisualHole children. These are looked up
            // by name, so each clone gets them once and they are resized on every call.
            for (int i = 0, len = this.OtherMarker.Length; i < len; i++)
            {
                GameObject marker = this.OtherMarker[i];
                if (marker == null)
                    continue;
                
                Transform parentHole = marker.transform.Find("Hole");
                if (parentHole == null)
                {
                    GameObject clone = UnityEngine.Object.Instantiate(this.Hole, marker.transform, true);
                    clone.name = "Hole";
                    parentHole = clone.transform;
                }
                
                if (parentHole != null)
                {
                    // Clone i belongs to target i + 1, because target 0 uses the main hole.
                    width = this.GetPointOfInterestSize(i + 1).x;
                    height = this.GetPointOfInterestSize(i + 1).y;

                    rect = parentHole.GetComponent<RectTransform>();
                    rect.anchoredPosition = Vector3.zero;
                    rect.SetWidth(width);
                    rect.SetHeight(height);
                }
                
                Transform visualParentHole = marker.transform.Find("VisualHole");
                if (visualParentHole == null)
                {
                    GameObject clone = UnityEngine.Object.Instantiate(this.VisualHole.gameObject, marker.transform, true);
                    clone.name = "VisualHole";
                    visualParentHole = clone.transform;
                }
                
                if (visualParentHole != null)
                {
                    width = this.GetPointOfInterestSize(i + 1).x;
                    height = this.GetPointOfInterestSize(i + 1).y;
                    width = width * 1.5f;
                    height = height * 1.5f;
                
                    rect = visualParentHole.GetComponent<RectTransform>();
                    rect.anchoredPosition = Vector3.zero;
                    rect.SetWidth(width);
                    rect.SetHeight(height);
                }
            }

            // Steps without a marker also turn on the full blocker with the ALPHA_TOTAL colour.
            if (!this.currentTuto.marker)
            {
                this.FullBlocker.gameObject.SetActive(true);
                this.FullBlocker.color = TutorialView.ALPHA_TOTAL;
            }
        }
    }
}
