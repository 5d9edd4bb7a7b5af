using System;
using Copper.Utils;
using DG.Tweening;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using UnityEngine;
using UnityEngine.UI;

// this class holds the view of the mission signboard in the HUD
public class MissionButton : MonoBehaviour, IEventObserver
{
    [SerializeField] private Button hudButton; // reference to the mission button in the hud
    [SerializeField] public Image check; // the check sprite
    [SerializeField] private Transform handPointingFeedback; // the hand pointing feedback
    [SerializeField] public GameObject badge; // the number signaling completed missions
    [SerializeField] private Text badgeText; // the text of the badge signaling completed missions
    [SerializeField] public Transform BubbleGroup; // reference to the bubble group so we can enable and disable
    [SerializeField] public MissionBubble MissionBubblePrefab; // the prefab for the mission bubble
    [NonSerialized] public MissionBubble MissionBubble; // the mission bubble in game

    public static bool NeedRefresh = false;

    private bool isTutoMissionPresent = true;

    private Vector3 handOriginalPosition;

    private WaitForSeconds handFeedbackWait = new WaitForSeconds(3.0f);
    private WaitForSeconds handFeedbackDelay = new WaitForSeconds(8.0f);
    private System.Collections.IEnumerator handFeedbackCoroutine;
    private const float handFeedbackAnimTotalTime = 3.0f;
    private Sequence animSeq;

    private static MissionButton instance;

    public static MissionButton Instance
    {
        get
        {
            // Returns null while the button is inactive in the hierarchy, so callers skip the
            // button when it is hidden.
            if (instance != null && instance.gameObject.activeInHierarchy)
                return instance;
            return null;
        }
    }

    private void Awake()
    {
        instance = this;
        EventSystem.Register(this,
            new[] { typeof(GameStateEvent), typeof(TutorialEvent) });

		// keep original position for the hand that points to badge
        if (handPointingFeedback != null)
            handOriginalPosition = handPointingFeedback.localPosition;
	}

    private void Start()
    {
        RefreshDirectly(true);
        MissionBubble.ShowMissionPrefabPopup();
    }

    public void OnDestroy()
    {
        EventSystem.Unregister(this,
            new[] { typeof(GameStateEvent), typeof(TutorialEvent) });
        RemoveHandFeedback();
    }

	// handling events 
    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Once the tutorial mission is gone, tutorial events are ignored even if they still
        // arrive.
        if (gameEvent is TutorialEvent && isTutoMissionPresent)
        {
			TutorialEvent tutorialEvent = (TutorialEvent)gameEvent;
			switch (tutorialEvent) {
				case TutorialEvent.TutorialViewOpened:
				  // always remove the hand feedback when the visible view is the tutorial view
				  RemoveHandFeedback();
				  break;
				case TutorialEvent.TutorialViewClosed :
				  CoroutineRunner.RunCoroutine(DelayRefreshRedBadge());
				  break;
			}
        }
    }

    private void OnEnable()
    {
        MissionBubble.ShowMissionPrefabPopup();
        // The refresh is put off to LateUpdate so it runs once per frame, after any other code
        // that set NeedRefresh.
        NeedRefresh = true;
    }

    public void LateUpdate()
    {
        // While visiting a friend's park, pending refreshes wait until the player's own park is
        // back.
        if (SystemManager.IsVisitingFriendPark())
            return;

        if (NeedRefresh)
        {
            NeedRefresh = false;
            RefreshDirectly();
        }
    }

    private void RefreshDirectly(bool force = false)
    {
        var availableMission = 0;

		// The badge starts hidden on every refresh, so it is shown only when this pass counts at
		// least one notification and the mission view is not open.
		badge.SetActive(false);

		// iterate through missions and count the ones with a new badge
        for (var i = 0; i < 3; i++)
        {
            var mission = MissionManager.Instance.GetMission(i);
            if (mission != null && mission.hasNewBadge)
                availableMission++;
        }

        // if a new challenge is available then count it as 1+ to directly signal it to the user
        if(ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
		{
			++availableMission;
		}

		// this checks for seasonal notifications
		SeasonalManager seasonalManager = SeasonalManager.Instance;
		// A seasonal reward bracket that is reached but not claimed, or a pending seasonal flag,
		// adds exactly one to the count, however many brackets are waiting.
		if (seasonalManager.GetSeasonalClaimedBracket() < seasonalManager.CurrentBoostBracket 
		    || seasonalManager.ShouldShowSeasonalRedBadge) {
			++availableMission;
		}

        if (availableMission > 0) // if at least one notification is counted then show the badge
        {
			// when the bubble is closed then we show the badge
            if (MissionBubble == null || !MissionBubble.IsMissionViewOpened())
            {
                badgeText.text = availableMission.ToString();
				badge.SetActive(true);
                
                // close the bubbles
                if(MissionBubble != null)
                    MissionBubble.CloseChallengePopupProgress(force: true);
                if(MissionBubble != null)
                    MissionBubble.CloseDoubleRewardPopupProgress(force: true);
            }
        }

        RefreshRedBadge();
    }

    private System.Collections.IEnumerator DelayRefreshRedBadge()
    {
        // Waits one frame after the tutorial view closes before checking the mark and the hand.
        yield return null;

        RefreshRedBadge();
    }

    public void RefreshRedBadge()
    {
        // Stops when the check image or its object has been destroyed, since Unity's overloaded
        // boolean test is false for destroyed objects.
        if (!check || !check.gameObject)
            return;

        var missionManager = MissionManager.Instance;

        var availableMission = 0;
        for (var i = 0; i < 3; i++)
        {
            var mission = missionManager.GetMission(i);
            if (mission != null && mission.state == MissionState.Resolved)
                availableMission++;
        }

        // Asks the mission manager only while a tutorial mission is still thought present.
        if (isTutoMissionPresent)
            isTutoMissionPresent = missionManager.IsTutoMissionPresent();

        // Once no tutorial mission is left the flag stays false and the hand is destroyed for
        // good, so it never comes back even if a later refresh finds a resolved mission.
        if (!isTutoMissionPresent && handPointingFeedback != null)
        {
            Destroy(handPointingFeedback.gameObject);
            handPointingFeedback = null;

            // also unregister from tutorial events (it will cause NRE if not done)
            EventSystem.Unregister(this, new[] { typeof(TutorialEvent) });
        }

        // if there is at least one mission resolved OR the challenge has been resolved then we display the notification mark
        if (availableMission > 0 || ChallengeManager.Instance.CurrentChallengeState ==
            ChallengeManager.ChallengeState.Resolved)
        {
			check.gameObject.SetActive(true);
            check.enabled = true;
			
			// close the bubbles
		  if(MissionBubble != null)
			 MissionBubble.CloseChallengePopupProgress(force: true);
		  if(MissionBubble != null)
			 MissionBubble.CloseDoubleRewardPopupProgress(force: true);

            // The null check on the coroutine keeps repeated refreshes from starting a second hand
            // loop while one is already pending or running.
            if (handFeedbackCoroutine == null
                && isTutoMissionPresent
                && !Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.TUTORIAL_VIEW)
                && missionManager.IsTutoMissionPresentAndCompleted())
            {
                handFeedbackCoroutine = ShowHandFeedbackForCompletedMission();
                CoroutineRunner.RunCoroutine(handFeedbackCoroutine);
            }
        }
        else
        {
            check.gameObject.SetActive(false);
            check.enabled = false;
            RemoveHandFeedback();
        }
    }

    public void OpenCloseBubble()
    {
        MissionBubble.OpenMissionViewBubble(0);
    }

    private void RemoveHandFeedback()
    {
        // The sequence is killed only while it is still running; a sequence that has finished
        // needs no kill.
        if (animSeq != null && !animSeq.IsComplete())
            animSeq.Kill();

        if (handFeedbackCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(handFeedbackCoroutine);
            handFeedbackCoroutine = null;
        }

        if (handPointingFeedback != null && handPointingFeedback.gameObject.activeSelf)
            handPointingFeedback.gameObject.SetActive(false);
    }

    private System.Collections.IEnumerator ShowHandFeedbackForCompletedMission()
    {
        if (handPointingFeedback == null)
            yield break;

        yield return handFeedbackDelay;

        if (handPointingFeedback == null)
            yield break;

        const Ease easeType = Ease.Linear;

        int loopsPerAnim = 3;
        // Three loops of there-and-back fill the 3 s total: 3 / (2 * 3) = 0.5 s per leg, so each
        // loop takes 1 s.
        float animDuration = handFeedbackAnimTotalTime / (2 * loopsPerAnim);
        var handAlternatePosition = new Vector3(handOriginalPosition.x + 100,
            handOriginalPosition.y, handOriginalPosition.z);

        // Each cycle shows the moving hand for 3 s, then hides it for 3 s, until
        // RemoveHandFeedback stops the coroutine or the hand is destroyed.
        while (true)
        {
            handPointingFeedback.gameObject.SetActive(true);

            animSeq = DOTween.Sequence();
            var seqTweener =
                handPointingFeedback.DOLocalMove(handAlternatePosition, animDuration).SetEase(easeType);
            animSeq.Append(seqTweener);
            seqTweener =
                handPointingFeedback.DOLocalMove(handOriginalPosition, animDuration).SetEase(easeType);
            animSeq.Append(seqTweener);
            animSeq.SetLoops(loopsPerAnim);
            yield return handFeedbackWait;

            // The hand can be destroyed by RefreshRedBadge during any wait, so it is checked again
            // after every yield before it is touched.
            if (handPointingFeedback == null)
                yield break;

            animSeq.Kill();
            handPointingFeedback.gameObject.SetActive(false);

            // wait 3.0 secs
            yield return handFeedbackWait;
            if (handPointingFeedback == null)
                yield break;
        }
    }
}
