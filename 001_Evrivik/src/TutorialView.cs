/*
 * Shows one tutorial step at a time over the game UI and controls what the player may touch during
 * it. UpdateView stores the TutorialSequenceData it is given, calls ResetBlock and starts
 * StartStep on CoroutineRunner. Each frame, Update then keeps the marker, its arms and the partial
 * blockers on the current point-of-interest objects, and shows or hides the Hud. A step's
 * triggerId is run as a coroutine by method name through StartCoroutine(string), so every trigger
 * id that gets run must match a coroutine method on this class. Some triggers are awaited before
 * the step (RunTriggerBefore) and the rest are fired afterwards (RunTriggerAfter). The trigger
 * coroutines switch InputSystem flags and grey out tagged editor buttons, and several of them
 * repeat each frame for as long as currentTuto still carries their trigger id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using DG.Tweening;
using DBModel;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Data;

public partial class TutorialView : BaseView, IEventObserver
{
	private const string string_Left = "Left";
	private const string string_Right = "Right";
	private const string string_Down = "Down";
	private const string string_Up = "Up";

	/// <summary>
	/// Trigger ids compared against currentTuto.triggerId. Triggers are started with
	/// StartCoroutine(string), so each id that gets run must be spelled exactly like a coroutine
	/// method of this class, for example DragCoaster.
	/// </summary>
	private const string string_DragMerryGoRound = "DragMerryGoRound";
	private const string string_DragAndDropMGRInFair = "DragAndDropMGRInFair";
	private const string string_DragAndDropSnail = "DragAndDropSnail";
	private const string string_DragCoaster = "DragCoaster";
	private const string string_DragBurger = "DragBurger";
	private const string string_DragToilet	= "DragToilet";
	private const string string_DragSpecialInsert	= "DragSpecialInsert";

	private const string string_DropMerryGoRound = "DropMerryGoRound";
	private const string string_ConnectMerryGoRound = "ConnectMerryGoRound";
	private const string string_TapMerryGoRound = "TapMerryGoRound";
	private const string string_TapCards = "TapCards";
	private const string string_PropPlacement = "PropPlacement";
	private const string string_HoldProp = "HoldProp";
	private const string string_MoveCamera = "MoveCamera";
	private const string string_ZoomCamera = "ZoomCamera";
	private const string string_RotateCamera = "RotateCamera";
	private const string string_TerraformingDragCamera = "TerraformingDragCamera";

	private const string string_DropCoaster = "DropCoaster";
	private const string string_DropBurger = "DropBurger";
	private const string string_DropToilet = "DropToilet";
	private const string string_DragAddNode = "DragAddNode";
	private const string string_CloseTrack = "CloseTrack";
	private const string string_SelectNode = "SelectNode";
	private const string string_UnselectNode = "UnselectNode";
	private const string string_ChangeHeight = "ChangeHeight";
	private const string string_ChangeBanking = "ChangeBanking";
	private const string string_Wait1Manip = "Wait1Manip";
	private const string string_Wait2Manip = "Wait2Manip";
	private const string string_WaitInsertMenu = "WaitInsertMenu";
	private const string string_WaitTestCoaster = "WaitTestCoaster";

	private const string string_ChangePrice = "ChangePrice";
	private const string string_WaitSelectValidBuilding = "WaitSelectValidBuilding";
	private const string string_WaitSelectFilterColor = "WaitSelectFilterColor";
	private const string string_WaitChangeColor = "WaitChangeColor";
	private const string string_WaitSelectPhotoBooth = "WaitSelectPhotoBooth";

	[SerializeField]
	private GameObject Hud;
	[SerializeField]
	private RectTransform panel;
	[SerializeField]
	private Text TutoText;
	[SerializeField]
	private Text TutoPage;
	[SerializeField]
	private Button NextButton;
	[SerializeField]
	private Image FullBlocker;
	[SerializeField]
	private GameObject PartialBlocker;
	[SerializeField]
	private Image BlockerTop;
	[SerializeField]
	private Image BlockerDown;
	[SerializeField]
	private Image BlockerLeft;
	[SerializeField]
	private Image BlockerRight;
	[SerializeField]
	private GameObject Hole;
	[SerializeField]
	private GameObject VisualPartialBlocker;
	[SerializeField]
	private Image VisualBlockerTop;
	[SerializeField]
	private Image VisualBlockerDown;
	[SerializeField]
	private Image VisualBlockerLeft;
	[SerializeField]
	private Image VisualBlockerRight;
	[SerializeField]
	private Image VisualHole;
	[SerializeField]
	private GameObject Particle;
	[SerializeField]
	private GameObject Marker;
	[SerializeField]
	private Image MarkerTop;
	[SerializeField]
	private Image MarkerDown;
	[SerializeField]
	private Image MarkerLeft;
	[SerializeField]
	private Image MarkerRight;
	[SerializeField]
	private Image HandTop;
	[SerializeField]
	private Image HandDown;
	[SerializeField]
	private Image HandLeft;
	[SerializeField]
	private Image HandRight;
	[SerializeField]
	private GameObject[] OtherMarker;
	[SerializeField]
	private GameObject SkipButtonGroupLeft;
	[SerializeField]
	private GameObject SkipButtonGroupRight;
	[SerializeField]
	private Transform DragStart;
	[SerializeField]
	private Transform DragEnd;
	[SerializeField]
	private Transform TerraformTutoDragStart;
	[SerializeField]
	private Transform TerraformTutoDragEnd;
	[SerializeField]
	private GameObject MovingTiles;

	[SerializeField]
	private Image Bubble;
	[SerializeField]
	private VerticalLayoutGroup BubbleLayout;
	[SerializeField]
	private Image CharacterLeft;
	[SerializeField]
	private Image BubbleSpikeLeft;
	[SerializeField]
	private Image CharacterRight;
	[SerializeField]
	private Image BubbleSpikeRight;

	[SerializeField]
	private Image HandMove;
	[SerializeField]
	private Image HandZoom;
	[SerializeField]
	private Image HandRotate;

	/// <summary>
	/// The step being shown. Every non-null UpdateView call replaces it, and the trigger loops read
	/// it to learn when their step has ended.
	/// </summary>
	private TutorialSequenceData currentTuto;
	private int currentTextIdx = 0;
	/// <summary>
	/// Resolved targets of the step. Element 0 drives Marker and both partial blockers, and element
	/// i + 1 drives OtherMarker[i].
	/// </summary>
	private GameObject[] pointOfInterest;
	/// <summary>
	/// Any value above -1 makes Update call RefreshFlip every frame.
	/// </summary>
	public int forceFlip = -1;

	[SerializeField]
	private Text buttonText;
	/// <summary>
	/// While this is false on a tapToClose step, Update reopens input and schedules
	/// ExecuteRegisterInputEventsAfterTime for two seconds later.
	/// </summary>
	private bool isRegistered;

	public bool IsHudActive
	{
		get
		{
			return Hud.activeSelf;
		}
	}

	/// <summary>
	/// Local positions of the four marker arms as laid out in the prefab, captured once in Awake.
	/// The per-frame offsets in Update are applied to these fixed bases, so they don't pile up from
	/// frame to frame.
	/// </summary>
	private Vector3 markerTopPos;
	private Vector3 markerDownPos;
	private Vector3 markerLeftPos;
	private Vector3 markerRightPos;

	void Awake()
	{
		markerTopPos = MarkerTop.transform.localPosition;
		markerDownPos = MarkerDown.transform.localPosition;
		markerLeftPos = MarkerLeft.transform.localPosition;
		markerRightPos = MarkerRight.transform.localPosition;
	}

	void Update()
	{
		// Sequence 11, up to step 6, is dropped once the merry-go-round can no longer be upgraded:
		// the Hud is hidden and the view is removed.
		if (currentTuto != null && currentTuto.sequence == 11 && currentTuto.step <= 6 && !CanUpgradeMerryGoRound())
		{
			Hud.SetActive(false);
			ViewManager.Instance.RemoveView((int)ViewEnum.TutorialView);
		}

		// Tracking runs only once the first target exists; if pointOfInterest[0] is null, all
		// positioning is skipped this frame.
		if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[0] != null)
		{
			if (currentTuto.marker)
			{
				// A zero position is the "not found" value from GetPointOfInterestPosition. A
				// single named target is therefore looked up again with SetPoi on each frame until
				// it resolves.
				if (GetPointOfInterestPosition(0) == new Vector3())
				{
					string[] split = currentTuto.pointOfInterest.Split(semicolon);
					if (split.Length == 1)
					{
						SetPoi(split, 0);

						if (GetPointOfInterestPosition(0) != new Vector3() && currentTuto.partialBlockPanel)
						{
							SetPartialBlocker();

							if (currentTuto.partialBlockPanel && !currentTuto.fullBlockPanel)
							{
								NeedTap();
							}
						}
					}
				}

				// If there is still nothing to point at, a tapToClose step finishes itself.
				if (GetPointOfInterestPosition(0) == new Vector3())
				{
					if (currentTuto.tapToClose)
					{
						FinishStep();
					}
				}
				else
				{
					Marker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);

					PartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);
					VisualPartialBlocker.GetComponent<RectTransform>().position = GetPointOfInterestPosition(0);

					// OtherMarker is matched with an offset of one, so OtherMarker[0] follows
					// pointOfInterest[1], and so on.
					for (int i = 0, cnt = OtherMarker.Length; i < cnt; i++)
					{
						if (OtherMarker[i] != null)
						{
							GameObject go = OtherMarker[i];
							RectTransform rt = go.GetComponent<RectTransform>();
							rt.position = GetPointOfInterestPosition(i + 1);
						}
					}

					// Each arm is shifted by half the target size from its cached base. For a 200
					// x 80 target, Top moves 40 down, Down moves 40 up, Left moves 100 right and
					// Right moves 100 left.
					float width = GetPointOfInterestSize(0).x;
					float height = GetPointOfInterestSize(0).y;
					MarkerTop.transform.localPosition = markerTopPos - Vector3.up * (0.5f * height);
					MarkerDown.transform.localPosition = markerDownPos + Vector3.up * (0.5f * height);
					MarkerLeft.transform.localPosition = markerLeftPos + Vector3.right * (0.5f * width);
					MarkerRight.transform.localPosition = markerRightPos - Vector3.right * (0.5f * width);
				}
			}

			// Called on every frame a target exists, including non-marker steps, so the partial
			// blocker is refreshed each frame.
			SetPartialBlocker();
		}

		// Repeats on every frame until isRegistered turns true. The full blocker is dropped, all
		// buttons and input dispatch are reopened, and input events are registered two seconds
		// later.
		if (!isRegistered && currentTuto.tapToClose)
		{
			FullBlocker.gameObject.SetActive(false);
			EnableAllButtons();
			InputSystem.EnableAllDispatch();
			StartCoroutine(ExecuteRegisterInputEventsAfterTime(2f));
		}

		if (forceFlip > -1)
		{
			RefreshFlip();
		}

		// Another dialog on top hides the Hud, except at sequence 11 step 5, which keeps it
		// visible.
		if (IsOtherDialogOver())
		{
			if (currentTuto == null || currentTuto.sequence != 11 || currentTuto.step != 5)
			{
				Hud.SetActive(false);
			}
		}
		else
		{
			Hud.SetActive(true);
		}

		// The edit-mode plane animation overrides the checks above and hides the Hud even after
		// they showed it.
		if(EditModeHUDView.planeAnimation && Hud.activeSelf)
		{
			Hud.SetActive(false);
		}
	}

	/// <summary>
	/// Returns a target's on-screen size as its rect size times its own scale and its parent's
	/// scale, minus float.Epsilon. For example, a width of 200 with parent scale 0.5 and own scale
	/// 1 gives about 100. Without a usable target it returns 100 x 100.
	/// </summary>
	public Vector2 GetPointOfInterestSize(int index)
	{
		if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[index] != null)
		{
			RectTransform rt = pointOfInterest[index].GetComponent<RectTransform>();
			if (rt != null)
			{
				return new Vector2(rt.GetWidth() * rt.parent.localScale.x * rt.localScale.x - float.Epsilon, rt.GetHeight() * rt.parent.localScale.y * rt.localScale.y - float.Epsilon);
			}
		}

		return new Vector2(100f, 100f);
	}

	/// <summary>
	/// Returns the world position of a target's rect center, whatever its pivot. The pivot's
	/// distance from (0.5, 0.5) is scaled by rect size, local scale and the root Canvas scale
	/// factor. For pivot (0, 0), width 100, scale 1 and factor 2, x moves 0.5 x 100 x 1 x 2 = 100
	/// to the right. Returns the zero vector when there is no target, and callers read that as "not
	/// found".
	/// </summary>
	public Vector3 GetPointOfInterestPosition(int index)
	{
		if (pointOfInterest != null && pointOfInterest.Length > 0 && pointOfInterest[index] != null)
		{
			RectTransform rt = pointOfInterest[index].GetComponent<RectTransform>();
			if (rt != null)
			{
				Vector2 offset = 0.5f * Vector2.one - rt.pivot;

				// Expects the root of this view's hierarchy to carry a Canvas.
				float factor = transform.root.GetComponent<Canvas>().scaleFactor;

				Vector3 worldPos = new Vector3(
					rt.position.x + offset.x * rt.GetWidth() * rt.localScale.x * factor,
					rt.position.y + offset.y * rt.GetHeight() * rt.localScale.y * factor,
					rt.position.z
				);

				return worldPos;
			}
		}

		return new Vector3();
	}

	/// <summary>
	/// A null data argument keeps the current step and only refreshes the button text and the
	/// sequence 1007 filters below.
	/// </summary>
	public override void UpdateView(object data)
	{
		if (data != null)
		{
			currentTuto = (TutorialSequenceData)data;

			// The open sound plays only when a sequence begins, not on later steps.
			if(currentTuto.step == 1)
			{
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			}

			ResetBlock();

			// The coroutine is kept in startStepCoroutine and runs on CoroutineRunner, not on this
			// component.
			startStepCoroutine = StartStep();
			CoroutineRunner.RunCoroutine(startStepCoroutine);
		}

		if(currentTuto != null)
		{
			// On the last step of a sequence, the next button shows the localized got-it text.
			// Otherwise its text is left as it was.
			if(TutorialManager.GetTutorial(currentTuto.sequence, currentTuto.step + 1) == null)
			{
				buttonText.text = Localization.Instance.GetLocalizedString(generic__gotit);
			}

			// Sequence 1007 step 3 sets the entity selection view to the Service sub-category and
			// the Utilities filter.
			if (currentTuto.sequence == 1007 && currentTuto.step == 3)
			{
				ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetSubCategory, SubCategoryEnum.Service, false });
				ViewManager.Instance.UpdateView((int)ViewEnum.ParkEntitySelectionView, new object[] { ParkEntitySelectionView.SelectionViewUpdateType.SetFilter, FilterEnum.Utilities, false });
			}
		}
	}

	private IEnumerator startStepCoroutine;
	private IEnumerator refreshCoroutine;
	public static Vector3 LastDestinationPosition;
	public static ParkEntity LastTapEntity;
	public static bool IsPlacementValid;
	public static ParkEntity LastHoldEntity;
	private const int moveCamCount = 1;
	/// <summary>
	/// These counters are static, so every instance shares them and they outlive the view.
	/// </summary>
	public static int needMoveCamera;
	public static int needZoomCamera;
	public static int needRotateCamera;
	private IEnumerator terraformTutoHandMovement;
	public bool isInView;
	private readonly Type[] eventsToListen = new Type[] { typeof(LocalizationEvent) };
	/// <summary>
	/// Cached so that each wait reuses one instance instead of allocating a new WaitForSeconds.
	/// </summary>
	private readonly WaitForSeconds waitFor0_1SecondsInstance = new WaitForSeconds(0.1f);
	private readonly WaitForSeconds waitFor0_5SecondsInstance = new WaitForSeconds(0.5f);

	/// <summary>
	/// Sets the start reward, waits 0.1 seconds, then hands over to WaitAndStart.
	/// </summary>
	private IEnumerator StartStep()
	{
		// Only the first step of a sequence that has an associated Tutorial sets the reward. It
		// becomes StartBatbucksReward when GiveReward is set and that value is above zero,
		// otherwise 0. Later steps leave TutorialManager.batbucksReward untouched.
		if(currentTuto.step == 1 && AssociatedTutorials.dicAssociatedTutorials.ContainsKey(currentTuto.id))
		{
			Tutorial tuto = AssociatedTutorials.dicAssociatedTutorials[currentTuto.id];

			if(tuto.GiveReward && tuto.StartBatbucksReward > 0)
			{
				TutorialManager.batbucksReward = tuto.StartBatbucksReward;
			}
			else
			{
				TutorialManager.batbucksReward = 0;
			}
		}

		yield return waitFor0_1SecondsInstance;

		// Sequence 16 step 2 runs its terraforming hand animation on this component and keeps it
		// in terraformTutoHandMovement.
		if (currentTuto.sequence == 16 && currentTuto.step == 2)
		{
			terraformTutoHandMovement = TerraformingTutoHandMovementType2();
			StartCoroutine(terraformTutoHandMovement);
		}

		// The step is then shown once nothing holds it back (WaitAndStart clears startStepCoroutine).
		yield return WaitAndStart();
	}

	/// <summary>
	/// Abandons the tutorial only if TutorialManager has no current step or that step is this
	/// view's own. A view holding a different step leaves the manager alone.
	/// </summary>
	private void FallBack()
	{
		if (TutorialManager.Instance.currentTuto == null || currentTuto == TutorialManager.Instance.currentTuto)
		{
			EnableEverything();

			TutorialManager.currentSequence = 0;
			TutorialManager.Instance.currentTuto = null;

			TutorialManager.RefreshMainHud();

			UnregisterBackButtonAction();
		}
	}

	/// <summary>
	/// Blocks all input dispatch and turns off every ScrollRect that contains a target. Each
	/// disabled ScrollRect is added to scrollRectList, which is created on first use, so a
	/// ScrollRect containing two targets is added twice.
	/// </summary>
	public void PostRefresh()
	{
		InputSystem.DisableAllDispatch();				

		if (pointOfInterest != null)
		{
			for (int i = 0, cnt = pointOfInterest.Length; i < cnt; i++)
			{
				if (pointOfInterest[i] != null)
				{
					ScrollRect sv = pointOfInterest[i].transform.GetComponentInParent<ScrollRect>();
					if (sv != null)
					{
						sv.enabled = false;

						if (scrollRectList == null)
						{
							scrollRectList = new List<ScrollRect>();
						}

						scrollRectList.Add(sv);
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs and waits for the step's trigger only for the six ids listed. RunTriggerAfter tests the
	/// same list inverted, so any id is handled by exactly one of the two methods.
	/// </summary>
	public IEnumerator RunTriggerBefore()
	{
		if (currentTuto != null)
		{
			string triggerId = currentTuto.triggerId;

			if (triggerId != null && triggerId != string.Empty)
			{
				if (triggerId == string_ShowMainHUD || triggerId == string_OpenEntranceInfoPanel || triggerId == string_SelectLastSuperNode || triggerId == string_OpenChallengeTab || triggerId == string_FocusMerryGoRound || triggerId == string_IfNotOwnNeededCards)
				{
					// StartCoroutine can't run on an inactive GameObject, so this waits frame by
					// frame until the view is active in the hierarchy.
					while (!gameObject.activeInHierarchy)
					{
						yield return null;
					}

					// The trigger is started by method name and awaited to completion, then
					// another 0.1 seconds pass.
					yield return StartCoroutine(currentTuto.triggerId);

					yield return waitFor0_1SecondsInstance;
				}
			}
		}
	}

	public void RunTriggerAfter()
	{
		if (currentTuto != null)
		{
			string triggerId = currentTuto.triggerId;

			if (triggerId != null && triggerId != string.Empty && !(triggerId == string_ShowMainHUD || triggerId == string_OpenEntranceInfoPanel || triggerId == string_SelectLastSuperNode || triggerId == string_OpenChallengeTab || triggerId == string_FocusMerryGoRound || triggerId == string_IfNotOwnNeededCards))
			{
				// Fired and not awaited, so the trigger coroutine runs alongside the step.
				StartCoroutine(currentTuto.triggerId);
			}
		}
	}

	/// <summary>
	/// These triggers give their ids a method to resolve to and only wait one frame. TapCards first
	/// blocks input, and the mission ones first open or close the bubble.
	/// </summary>
	private IEnumerator SkipNextWhenNeeded()
	{
		yield return null;
	}

	private IEnumerator SkipNextVideoForLowDevices()
	{
		yield return null;
	}

	private IEnumerator TapCards()
	{
		InputSystem.DisableAllDispatch();

		yield return null;
	}

	private IEnumerator OpenChallengeTab()
	{
		yield return null;
	}

	private IEnumerator OpenCloseMissionBubble()
	{
		MissionBubble.OpenMissionViewBubble(0);
		yield return null;
	}

	private IEnumerator CloseMissionBubble()
	{
		MissionBubble.CloseMissionBubble();
		yield return null;
	}

	/// <summary>
	/// Turns off UI drag, screen input and drag input. It sweeps Marker once from DragStart to
	/// DragEnd, both shifted down by 5% of the camera's pixel height (54 pixels at 1080), then
	/// hands over to DragCoasterLoop.
	/// </summary>
	private IEnumerator DragCoaster()
	{
		InputSystem.OnUiDragEnable = false;
		InputSystem.OnScreenInputEnable = false;
		InputSystem.OnScreenInputOnUIEnable = false;
		InputSystem.OnDragEnable = false;

		{
			float totalTime = .5f;
			float timeElapsed = 0f;

			Vector3 currentPos = DragStart.position + Vector3.right * 0f * Camera.main.pixelRect.width + Vector3.up * -.05f * Camera.main.pixelRect.height;
			Vector3 endPos = DragEnd.position + Vector3.right * 0f * Camera.main.pixelRect.width + Vector3.up * -.05f * Camera.main.pixelRect.height;

			// Vector3.Lerp clamps t at 1, so the frame that passes totalTime leaves the marker
			// exactly on the end point.
			while (timeElapsed < totalTime)
			{
				timeElapsed += Time.deltaTime;

				Marker.transform.position = Vector3.Lerp(currentPos, endPos, timeElapsed / totalTime);

				yield return null;
			}
		}

		yield return waitFor0_5SecondsInstance;

		StartCoroutine(DragCoasterLoop());
	}

	/// <summary>
	/// Repeats the sweep without the downward shift: 0.5 seconds of motion, then 0.5 seconds of
	/// rest. After each pass it starts a new copy of itself and has no exit of its own, so it runs
	/// until coroutines on this component are stopped.
	/// </summary>
	private IEnumerator DragCoasterLoop()
	{

		{
			float totalTime = .5f;
			float timeElapsed = 0f;

			while (timeElapsed < totalTime)
			{
				timeElapsed += Time.deltaTime;

				Marker.transform.position = Vector3.Lerp(DragStart.position, DragEnd.position, timeElapsed / totalTime);

				yield return null;
			}
		}

		yield return waitFor0_5SecondsInstance;

		StartCoroutine(DragCoasterLoop());
	}
	/// <summary>
	/// Opens the entity editor HUD with only screen, drag, pinch and twist input let through, then
	/// waits a frame. It then greys out the editor buttons and turns the confirm button's Button
	/// component back on.
	/// </summary>
	private IEnumerator DropCoaster()
	{
		EnableAllButtons();
		InputSystem.DisableAllDispatch();

		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;

		EventSystem.Dispatch<GameStateEvent>(GameStateEvent.OpenParkEntityEditorHUDView);

		yield return null;

		DisableAllButtons();

		GameObject confirm = GameObject.FindGameObjectWithTag(ParkEditorHUDView_ConfirmButton);
		if (confirm)
		{
			Button b = confirm.GetComponent<Button>();
			if (b)
			{
				b.enabled = true;
			}
		}

		// Because confirm is false, the confirm button stays out of the greyed-out set, while the
		// validate, test, insert and remove-insert buttons are greyed.
		DisableCoasterButtons(false, true, true, true);
	}

	/// <summary>
	/// Same sweep as DragCoasterLoop, with the down hand shown. Each pass restarts this whole
	/// coroutine, so the input flags and DisableAllButtons are reapplied about once a second.
	/// </summary>
	private IEnumerator DragBurger()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnUiDragEnable = true;
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;

		DisableAllButtons();

		HandDown.enabled = true;

		{
			float totalTime = .5f;
			float timeElapsed = 0f;

			while (timeElapsed < totalTime)
			{
				timeElapsed += Time.deltaTime;

				Marker.transform.position = Vector3.Lerp(DragStart.position, DragEnd.position, timeElapsed / totalTime);

				yield return null;
			}
		}

		yield return waitFor0_5SecondsInstance;

		StartCoroutine(DragBurger());
	}

	/// <summary>
	/// Same sequence as DropCoaster, used for the burger step.
	/// </summary>
	private IEnumerator DropBurger()
	{
		EnableAllButtons();
		InputSystem.DisableAllDispatch();

		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;

		EventSystem.Dispatch<GameStateEvent>(GameStateEvent.OpenParkEntityEditorHUDView);

		yield return null;

		DisableAllButtons();

		GameObject confirm = GameObject.FindGameObjectWithTag(ParkEditorHUDView_ConfirmButton);
		if (confirm)
		{
			Button b = confirm.GetComponent<Button>();
			if (b)
			{
				b.enabled = true;
			}
		}

		DisableCoasterButtons(false, true, true, true);
	}

	/// <summary>
	/// Like DragBurger, but the end point sits 30% of the camera's pixel width to the right of
	/// DragEnd (576 pixels at 1920). Both points are recomputed each frame, so they follow changes
	/// in screen size.
	/// </summary>
	private IEnumerator DragToilet()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnUiDragEnable = true;
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;

		DisableAllButtons();

		HandDown.enabled = true;

		{
			float totalTime = .5f;
			float timeElapsed = 0f;

			while (timeElapsed < totalTime)
			{
				timeElapsed += Time.deltaTime;

				Vector3 currentPos = DragStart.position + Vector3.right * 0f * Camera.main.pixelRect.width;
				Vector3 endPos = DragEnd.position + Vector3.right * 0.3f * Camera.main.pixelRect.width;

				Marker.transform.position = Vector3.Lerp(currentPos, endPos, timeElapsed / totalTime);

				yield return null;
			}
		}

		yield return waitFor0_5SecondsInstance;

		StartCoroutine(DragToilet());
	}

	/// <summary>
	/// Same sequence as DropCoaster, used for the toilet step.
	/// </summary>
	private IEnumerator DropToilet()
	{
		EnableAllButtons();
		InputSystem.DisableAllDispatch();

		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;

		EventSystem.Dispatch<GameStateEvent>(GameStateEvent.OpenParkEntityEditorHUDView);

		yield return null;

		DisableAllButtons();

		GameObject confirm = GameObject.FindGameObjectWithTag(ParkEditorHUDView_ConfirmButton);
		if (confirm)
		{
			Button b = confirm.GetComponent<Button>();
			if (b)
			{
				b.enabled = true;
			}
		}

		DisableCoasterButtons(false, true, true, true);
	}

	/// <summary>
	/// Always greys out the rotate, cancel, place-more, sell and coaster exit buttons. The flags
	/// add confirm, validate together with test, the node-removal pair, special insert and
	/// remove-special-insert; only removeNode defaults to false.
	/// </summary>
	private void DisableCoasterButtons(bool confirm = true, bool validate = true, bool insert = true, bool removeInsert = true, bool removeNode = false)
	{
		if (confirm)
		{
			DisableInteractableButtons(ParkEditorHUDView_ConfirmButton);
		}

		DisableInteractableButtons(ParkEditorHUDView_RotateButton);
		DisableInteractableButtons(ParkEditorHUDView_CancelButton);
		DisableInteractableButtons(ParkEditorHUDView_PlaceMoreButton);
		DisableInteractableButtons(ParkEditorHUDView_SellButton);
		DisableInteractableButtons(CoasterBuilderHUDView_ExitButton);

		if (validate)
		{
			DisableInteractableButtons(CoasterBuilderHUDView_ValidateButton);
			DisableInteractableButtons(CoasterBuilderHUDView_TestButton);
		}

		if (removeNode)
		{
			DisableInteractableButtons(CoasterBuilderHUDView_RemoveLastNode);
			DisableInteractableButtons(CoasterBuilderHUDView_RemoveNode);
		}

		if (insert)
		{
			DisableInteractableButtons(CoasterBuilderHUDView_AddSpecialInsertButton);
		}

		if (removeInsert)
		{
			DisableInteractableButtons(CoasterBuilderHUDView_RemoveSpecialInsertButton);
		}
	}

	/// <summary>
	/// Re-enables exit, cancel, validate and test. The other buttons greyed by
	/// DisableCoasterButtons stay as they are.
	/// </summary>
	private void EnableCoasterButtons()
	{
		EnableInteractableButtons(CoasterBuilderHUDView_ExitButton);
		EnableInteractableButtons(ParkEditorHUDView_CancelButton);
		EnableInteractableButtons(CoasterBuilderHUDView_ValidateButton);
		EnableInteractableButtons(CoasterBuilderHUDView_TestButton);
	}

	/// <summary>
	/// Last object found for each tag by DisableInteractableButtons, keyed by tag; a later find for
	/// the same tag overwrites the entry.
	/// </summary>
	private Dictionary<string, GameObject> disabledGameObjects = new Dictionary<string, GameObject>();

	/// <summary>
	/// Leaves the Button component enabled but not interactable, so it shows its non-interactable
	/// state. A tagged child named Target stands in for its parent, which carries the Button.
	/// </summary>
	private void DisableInteractableButtons(string s)
	{
		GameObject go = GameObject.FindGameObjectWithTag(s);
		if (go != null)
		{
			if (go.name == "Target")
			{
				go = go.transform.parent.gameObject;
			}
			Button b = go.GetComponent<Button>();
			b.enabled = true;
			b.interactable = false;

			disabledGameObjects[s] = go; // To re-enable button that have been destroyed in validate process
		}
	}

	/// <summary>
	/// GameObject.FindGameObjectWithTag only finds active objects. When the tag search comes back
	/// empty, the object stored by DisableInteractableButtons for that tag is used instead.
	/// </summary>
	private void EnableInteractableButtons(string s)
	{
		GameObject go = GameObject.FindGameObjectWithTag(s);
		if (go == null)
		{
			disabledGameObjects.TryGetValue(s, out go);
		}

		if (go != null) // To enable buttons
		{
			if (go.name == "Target")
			{
				go = go.transform.parent.gameObject;
			}
			Button b = go.GetComponent<Button>();
			b.enabled = true;
			b.interactable = true;
		}
	}

	/// <summary>
	/// After one frame, and again on every frame from half a second on while the trigger is still
	/// DragAddNode, keeps confirm, validate, test and both insert buttons greyed. The node-removal
	/// buttons are not touched here.
	/// </summary>
	private IEnumerator DragAddNode()
	{
		yield return null;

		DisableCoasterButtons(true, true, true, true, false);

		yield return waitFor0_5SecondsInstance;
		while (currentTuto != null && currentTuto.triggerId == string_DragAddNode)
		{
			DisableCoasterButtons(true, true, true, true, false);

			yield return null;
		}
	}

	/// <summary>
	/// Blocks input and greys out every coaster button, including the node-removal pair. It then
	/// idles while the trigger id still equals the DropCoaster id.
	/// </summary>
	private IEnumerator SeeCoaster()
	{
		InputSystem.DisableAllDispatch();

		EnableAllButtons();

		DisableAllButtons();

		DisableCoasterButtons(true, true, true, true, true);

		yield return null;

		while (currentTuto != null && currentTuto.triggerId == string_DropCoaster)
		{
			yield return null;
		}
	}

	/// <summary>
	/// If the coaster under construction already has a closed spline, the TrackClosed tutorial
	/// event is sent at once and nothing is restricted. Otherwise input is reopened and the
	/// remove-last-node button enabled. Then, on each frame, confirm, validate, test and insert are
	/// greyed, while remove-special-insert and node removal are left alone.
	/// </summary>
	private IEnumerator CloseTrack()
	{
		if (coasterUnderConstruction != null && coasterUnderConstruction.SplineComp != null && coasterUnderConstruction.SplineComp.isClosed)
		{
			EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "TrackClosed");

			yield break;
		}

		EnableAllButtons();
		InputSystem.EnableAllDispatch();

		DisableAllButtons();

		EnableInteractableButtons(CoasterBuilderHUDView_RemoveLastNode);

		while (currentTuto != null && currentTuto.triggerId == string_CloseTrack)
		{
			DisableCoasterButtons(true, true, true, false, false);

			yield return null;
		}
	}

	/// <summary>
	/// Lets through only screen, drag, pinch, twist and tap input. Each frame until the trigger
	/// changes from SelectNode, it calls EnableAllButtons and DisableAllButtons, then greys the
	/// coaster buttons.
	/// </summary>
	private IEnumerator SelectNode()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;
		InputSystem.OnTapEnable = true;

		while (currentTuto != null && currentTuto.triggerId == string_SelectNode)
		{
			EnableAllButtons();
			DisableAllButtons();
			DisableCoasterButtons(true, true, true, true, false);

			yield return null;
		}
	}

	/// <summary>
	/// Same rules as SelectNode, held while the trigger is UnselectNode.
	/// </summary>
	private IEnumerator UnselectNode()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;
		InputSystem.OnTapEnable = true;

		while (currentTuto != null && currentTuto.triggerId == string_UnselectNode)
		{
			EnableAllButtons();
			DisableAllButtons();
			DisableCoasterButtons(true, true, true, true, false);

			yield return null;
		}
	}

	/// <summary>
	/// Same rules as SelectNode, held while the trigger is ChangeHeight.
	/// </summary>
	private IEnumerator ChangeHeight()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;
		InputSystem.OnTapEnable = true;

		while (currentTuto != null && currentTuto.triggerId == string_ChangeHeight)
		{
			EnableAllButtons();
			DisableAllButtons();
			DisableCoasterButtons(true, true, true, true, false);

			yield return null;
		}
	}

	/// <summary>
	/// Same rules as SelectNode, held while the trigger is ChangeBanking.
	/// </summary>
	private IEnumerator ChangeBanking()
	{
		InputSystem.DisableAllDispatch();
		InputSystem.OnScreenInputEnable = true;
		InputSystem.OnScreenInputOnUIEnable = true;
		InputSystem.OnDragEnable = true;
		InputSystem.OnPinchEnable = true;
		InputSystem.OnTwistEnable = true;
		InputSystem.OnTapEnable = true;

		while (currentTuto != null && currentTuto.triggerId == string_ChangeBanking)
		{
			EnableAllButtons();
			DisableAllButtons();
			DisableCoasterButtons(true, true, true, true, false);

			yield return null;
		}
	}
}
