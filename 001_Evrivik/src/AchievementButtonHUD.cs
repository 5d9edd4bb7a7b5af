/*
 * Shows a short achievement notification bubble on the HUD when an achievement event arrives, and
 * toggles a check mark on the achievements button. HandleEvent stores the incoming achievement in
 * lastAchievement and calls OpenPopup, which starts a coroutine that fills the bubble, plays a
 * sound, shows the bubble for four seconds and hides it again. When the popup cannot open yet,
 * lastAchievement stays set and OnEnable retries it. The running coroutine sits in a static field,
 * so at most one popup runs at a time across all instances, and other code can check this through
 * AchievementPopupIsOpened.
 */
using System.Collections;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Events;
using UnityEngine.UI;

public class AchievementButtonHud : MonoBehaviour, IEventObserver {
	
	[SerializeField]
	private UnityEngine.UI.Button hudButton;

	[SerializeField]
	private AchievementBubble achievementBubble;

    [SerializeField]
    private Image check;

    /// <summary>
    /// Static and shared by every instance, and non-null while a popup is running; it is cleared at
    /// the end of the coroutine or by ClosePopup.
    /// </summary>
    private static IEnumerator popupCoroutine = null;

    private AchievementData lastAchievement;

    /// <summary>
    /// Cached so that each popup reuses the same four-second wait object.
    /// </summary>
    WaitForSeconds waitFor4SecondsInstance = new WaitForSeconds(4f);

    void Awake()
	{
		EventSystem.Register(this, typeof(AchievementEvents));
	}

	void OnEnable()
	{

        // Replays an achievement that arrived while the popup could not open.
        if (lastAchievement != null)
        {
            OpenPopup(lastAchievement);
        }
        
    }

	void OnDestroy ()
	{
		EventSystem.Unregister(this, typeof(AchievementEvents));
	}


    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is AchievementEvents)
        {
            switch ((AchievementEvents)gameEvent)
            {
                case AchievementEvents.AchievementCheckMark:
                    if (data is bool)
                    {
                        SetAchievementCheckMark((bool)data);
                    }
                    break;
                case AchievementEvents.AchievementBubble:
                    if (data is AchievementData)
                    {
                        lastAchievement = (AchievementData)data;
                        OpenPopup(lastAchievement);
                    }
                    break;
            }
        }
    }

    #region UI Button Calls

    public void UI_OpenAchievements()
    {
        // Opening the achievements view cancels any running popup and drops the pending
        // achievement.
        ClosePopup();

        EventSystem.Dispatch<UIEvent>(UIEvent.MainHUDUIButtonPressed, null);
        ViewManager.Instance.AddView(Evrivik.RCTM.GeneratedEnums.ViewEnum.AchievementsView, null);
    }

    #endregion

    #region Popup Management

    public static bool AchievementPopupIsOpened()
    {
        return popupCoroutine != null;
    }

    private void OpenPopup(AchievementData data)
    {
        // Each early return here and below leaves lastAchievement set, so the pending popup is
        // tried again the next time this object is enabled.
        if (SystemManager.IsVisitingFriendPark())
            return;

        if (popupCoroutine != null)
        {
            //achievement popup is already opened.
            return;
        }

        MissionBubble missionBubble = MissionBubble.GetMissionBubble();

        // The popup needs this HUD active in the hierarchy, the bubble hidden and no mission
        // bubble open; otherwise nothing starts.
        if (gameObject.activeInHierarchy && achievementBubble.gameObject.activeSelf == false)
        {
            //do i have a bubble? and it is closed? (I don't want to call twice the Open/Close bubble coroutine)
            if (missionBubble == null || missionBubble.AreAllBubbleClosed())
            {
                popupCoroutine = DelayedOpenClosePopup(data);
                CoroutineRunner.RunCoroutine(popupCoroutine);
            }
        }
    }

    IEnumerator DelayedOpenClosePopup(AchievementData data)
    {
        if(achievementBubble.gameObject.activeSelf == false)
        {
            achievementBubble.SetAchievementBubbleInfo(data);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.AchievementNotif, 1);

            achievementBubble.gameObject.SetActive(true);

            yield return waitFor4SecondsInstance;

            // The bubble may have been destroyed during the wait, and Unity's null check on a
            // destroyed object skips the hide.
            if (achievementBubble)
            {
                achievementBubble.gameObject.SetActive(false);  
            }

            lastAchievement = null;
        }


        // Also reached when the bubble was already visible at the start, so the static slot is
        // released on both paths.
        popupCoroutine = null;

        yield return null;
    }

    private void ClosePopup()
    {
        if (popupCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(popupCoroutine);
            popupCoroutine = null;
        }

        lastAchievement = null;

        if (achievementBubble)
        {
            achievementBubble.gameObject.SetActive(false);        
        }
    }

    private void SetAchievementCheckMark(bool isOn)
    {
        check.gameObject.SetActive(isOn);

        // Turning the check mark off also discards a pending achievement, so OnEnable will not
        // replay it.
        if(isOn == false)
        {
            lastAchievement = null;
        }
    }
    #endregion


}
