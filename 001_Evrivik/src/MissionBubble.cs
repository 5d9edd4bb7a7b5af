/*
 * MissionBubble drives a HUD bubble that briefly shows popups for resolved missions and the
 * current challenge, plus longer reminders for challenge progress and double-reward weekends.
 * Static entry points find or create the single bubble held by MissionButton.Instance, then
 * instance methods start coroutines through CoroutineRunner. Each coroutine waits for blocking
 * views to close, fills and shows a popup, hides it after a fixed delay and destroys the whole
 * bubble once all four popups are hidden. The static fields LastPopup and LastResolvedPos outlive
 * each bubble and carry the last shown id and preferred slot to the next one. Position 3 always
 * means the challenge, while 0 to 2 are mission slots.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Evrivik.RCTM.Database;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;

/// <summary>
/// Bubble component whose live instance is stored in MissionButton.MissionBubble and replaced by a
/// fresh prefab copy whenever that reference is null.
/// </summary>
public class MissionBubble : MonoBehaviour
{
    #region Serialize Fields

    /// <summary>
    /// Shown on the mission popup only when the player is VIP and the mission is not a tutorial
    /// one.
    /// </summary>
    [SerializeField]
    private GameObject missionPopupVIPIcon;

    /// <summary>
    /// Mission popup. Its active state is one of the four checks that decide whether the bubble may
    /// be destroyed.
    /// </summary>
    [SerializeField]
    private Button popup;
    /// <summary>
    /// Challenge popup, shown for 4 seconds when the challenge is resolved.
    /// </summary>
    [SerializeField]
    private Button challengePopup;
    /// <summary>
    /// Challenge progress reminder, hidden in Awake and shown for up to 30 seconds.
    /// </summary>
    [SerializeField]
    private Button challengePopupProgress;
    /// <summary>
    /// Double-reward weekend reminder, shown for up to 30 seconds before handing over to the
    /// challenge reminder.
    /// </summary>
    [SerializeField]
    private Button doubleRewardPopupProgress;
    
    [SerializeField]
    private Image popupImage;
    [SerializeField]
    private Text popupText;
    [SerializeField]
    private Scrollbar popupBar;
    [SerializeField]
    private Text popupBarText;
    [SerializeField]
    private Image popupRewardCoin;
    [SerializeField]
    private Image popupRewardTicket;
    [SerializeField]
    private Image popupRewardPack;
    [SerializeField]
    private Text popupRewardText;
    [SerializeField]
    private GameObject popupDoubleRewardBack;
    [SerializeField]
    private GameObject popupDoubleRewardIcon;
    [SerializeField]
    private Image popupXpIcon;
    [SerializeField]
    private Text popupXpText;
    
    /// <summary>
    /// Copied into the icons map in Awake, keyed by sprite name. If two sprites share a name, the
    /// later one wins.
    /// </summary>
    [SerializeField]
    private Sprite[] spriteIcons;
    /// <summary>
    /// Indexes 0 to 2 are the defaults for the small, medium and large reward pack ids, unless a
    /// sprite named after the pack's icon is found.
    /// </summary>
    [SerializeField]
    private Sprite[] spritePackIcon;

    #endregion


    #region Public Static Fields

    /// <summary>
    /// Static, so it survives bubble destruction. Holds the id of the mission or challenge last
    /// shown, so OpenPopup skips showing the same id twice in a row. The progress reminders also
    /// wait an extra 4 seconds when it is set.
    /// </summary>
    public static string LastPopup;

    #endregion

    #region Private Fields

    /// <summary>
    /// Static, so only the first bubble to run Start in the process schedules the two progress
    /// reminders.
    /// </summary>
    private static bool firstTime = true;

    #endregion


    #region Public Static Fields

    /// <summary>
    /// A value of -1 means no preference. Otherwise it is the slot that ShowMissionPopup checks
    /// exclusively, with 3 meaning the challenge.
    /// </summary>
    public static int LastResolvedPos = -1;

    #endregion

    #region Private Fields
    
    /// <summary>
    /// Cached yield instructions reused by every wait in this component, so waiting does not create
    /// a new object each time.
    /// </summary>
    private WaitForSeconds waitFor4SecondsInstance = new WaitForSeconds(4.0f);
    private WaitForSeconds waitFor30SecondsInstance = new WaitForSeconds(30.0f);
    
    /// <summary>
    /// Filled in Awake and looked up by mission icon name in DelayedOpenCloseMissionPopup.
    /// </summary>
    private Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();
    #endregion

    
    #region Unity Lifecycle

    /// <summary>
    /// Hides the progress reminder until a coroutine decides to show it, and builds the
    /// name-to-sprite lookup.
    /// </summary>
    void Awake()
    {
        if(challengePopupProgress)
            challengePopupProgress.gameObject.SetActive(false);
            
        Sprite sprite;
        for (int i=0, len = spriteIcons.Length; i < len; i++)
        {
            sprite = spriteIcons[i];
            icons[sprite.name] = sprite;
        }
    }
    
    /// <summary>
    /// ShowMissionPopup runs before the reminders are scheduled. Each reminder yields a frame and
    /// then waits 4 more seconds if LastPopup is set, which lets a mission or challenge popup
    /// started here play first. The double-reward reminder is started first. If it shows, the
    /// challenge reminder sees it active and skips, and is restarted later by
    /// CloseDoubleRewardPopupProgress.
    /// </summary>
    private void Start()
    {
        ShowMissionPopup();
        if(firstTime)
        {
            CoroutineRunner.RunCoroutine(DelayedOpenCloseDoubleRewardPopupProgress());
            CoroutineRunner.RunCoroutine(DelayedOpenCloseChallengePopupProgress());
            firstTime = false;
        }
    }
    
    /// <summary>
    /// On a new bubble Unity runs OnEnable before Start, so ShowMissionPopup is called from both.
    /// The later call relies on the guards in OpenPopup.
    /// </summary>
    private void OnEnable()
    {
        ShowMissionPopup();
    }
    
    #endregion
    

    #region Public Methods

    /// <summary>
    /// Opens the mission view on the given tab. With no bubble, it adds the view directly without
    /// creating one. With a bubble, it delegates so that the bubble's popups are also hidden. It
    /// does nothing without a MissionButton or when the view is already active.
    /// </summary>
    public static void OpenMissionViewBubble(int tab)
    {
        MissionButton missionButton = MissionButton.Instance;
        if (missionButton)
        {
            if (!missionButton.MissionBubble)
            {
                if (!ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView))
                {
                    EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
                    
                    MissionView.MissionViewCommandObject commandObj = new MissionView.MissionViewCommandObject
                    {
                        type = MissionView.MissionViewCommand.Initialize,
                        selectedTab = tab
                    };
                    ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView, commandObj);
                }
            }
            else
            {
                missionButton.MissionBubble.OpenMissionView(tab);
            }
        }
    }

    /// <summary>
    /// Destroys the current bubble, if any, and removes the mission view if it is open. Each step
    /// is checked separately, so either can run alone.
    /// </summary>
    public static void CloseMissionBubble()
    {
        MissionBubble missionBubble = GetMissionBubble();
        if (missionBubble)
        {
            missionBubble.CloseBubble();
        }
        if (ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView))
        {
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView);
        }
    }
    
    /// <summary>
    /// Acts only when no bubble exists. It creates one from the prefab under BubbleGroup, and
    /// SetParent with false keeps the prefab's local layout instead of its world position.
    /// </summary>
    public static void ShowMissionPrefabPopup()
    {
        MissionBubble bubble = GetMissionBubble();
        if(!bubble)
        {
            MissionButton missionButton = MissionButton.Instance;
            if (missionButton)
            {
                if (!missionButton.MissionBubble)
                {
                    missionButton.MissionBubble = Instantiate(missionButton.MissionBubblePrefab);
                    missionButton.MissionBubble.transform.SetParent(missionButton.BubbleGroup, false);
                }
                missionButton.MissionBubble.ShowMissionPopup();
            }
        }
    }

    /// <summary>
    /// LastResolvedPos is recorded before instantiation, so the new bubble's OnEnable and Start
    /// also prefer this slot. The popup is then requested explicitly.
    /// </summary>
    public static void OpenMissionPrefabPopup(int pos)
    {
        MissionButton missionButton = MissionButton.Instance;
        if (missionButton)
        {
            LastResolvedPos = pos;
            if (!missionButton.MissionBubble)
            {
                missionButton.MissionBubble = Instantiate(missionButton.MissionBubblePrefab);
                missionButton.MissionBubble.transform.SetParent(missionButton.BubbleGroup, false);
            }
            missionButton.MissionBubble.OpenPopup(pos);
        }
    }

    /// <summary>
    /// Returns null when there is no MissionButton or it currently holds no bubble.
    /// </summary>
    public static MissionBubble GetMissionBubble()
    {
        MissionButton missionButton = MissionButton.Instance;
        if (missionButton)
        {
            return missionButton.MissionBubble;
        }
        return null;
    }

    /// <summary>
    /// Example: with LastResolvedPos 1, only mission slot 1 is checked. If that mission is not
    /// Resolved, nothing is shown even when slots 0 or 2 are. With -1, a resolved challenge takes
    /// precedence, then the first resolved mission among slots 0, 1 and 2.
    /// </summary>
    private void ShowMissionPopup()
    {
        if(LastResolvedPos != -1)
        {
            if (LastResolvedPos == 3)
            {
                if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
                {
                    OpenPopup(3);
                    return;
                }
            }
            else
            {
                Mission mission = MissionManager.Instance.GetMission(LastResolvedPos);
                if (mission != null && mission.state == MissionState.Resolved)
                {
                    OpenPopup(LastResolvedPos);
                    return;
                }
            }
        }
        else
        {
            if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
            {
                OpenPopup(3);
                return;
            }
            
            for (int j = 0; j < 3; j++)
            {
                Mission mission = MissionManager.Instance.GetMission(j);
                if (mission != null && mission.state == MissionState.Resolved)
                {
                    OpenPopup(j);
                    return;
                }
            }
        }
    }

    public bool IsMissionViewOpened()
    {
        return ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView);
    }

    /// <summary>
    /// Same four-way test that the coroutines and Close methods repeat inline before calling
    /// CloseBubble.
    /// </summary>
    public bool AreAllBubbleClosed()
    {
        return !popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf
               && !challengePopupProgress.gameObject.activeSelf && !doubleRewardPopupProgress.gameObject.activeSelf;
    }

    /// <summary>
    /// Adds the view only when it is not already active, then hides all four popups without
    /// destroying the bubble.
    /// </summary>
    public void OpenMissionView(int tab)
    {
        if (!ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView))
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            
            MissionView.MissionViewCommandObject commandObj = new MissionView.MissionViewCommandObject
            {
                type = MissionView.MissionViewCommand.Initialize,
                selectedTab = tab
            };
            ViewManager.Instance.AddView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView, commandObj);

            popup.gameObject.SetActive(false);
            challengePopup.gameObject.SetActive(false);
            challengePopupProgress.gameObject.SetActive(false);
            doubleRewardPopupProgress.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Destroys whichever bubble MissionButton references, not necessarily this instance. It clears
    /// the reference so the static helpers create a new bubble next time.
    /// </summary>
    public void CloseBubble()
    {
        MissionButton missionButton = MissionButton.Instance;
        if (missionButton && missionButton.MissionBubble)
        {
            Destroy(missionButton.MissionBubble.gameObject);
            missionButton.MissionBubble = null;
        }
    }

    /// <summary>
    /// Nothing is shown while visiting a friend's park, while the mission view or an achievement
    /// popup is open, or while a mission or challenge popup is already up. Example: LastPopup
    /// equals mission.missionId, so that mission is skipped. These guards are checked again inside
    /// the coroutines because state can change while they wait.
    /// </summary>
    public void OpenPopup(int pos)
    {
        if (Evrivik.RCTM.GameSystem.SystemManager.IsVisitingFriendPark())
            return;
        
        if(!IsMissionViewOpened() && !popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf 
            && !AchievementButtonHud.AchievementPopupIsOpened())
        {
            if (pos == 3)
            {
                if(LastPopup == null || (LastPopup != null && ChallengeManager.Instance.CurrentChallengeId != LastPopup))
                {
                    CoroutineRunner.RunCoroutine(DelayedOpenCloseChallengePopup());
                }
            }
            else
            {
                Mission mission = MissionManager.Instance.GetMission(pos);
                if (mission != null)
                {
                    if(LastPopup == null || (LastPopup != null && mission.missionId != LastPopup))
                    {
                        CoroutineRunner.RunCoroutine(DelayedOpenCloseMissionPopup(pos));
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Waits, one frame at a time, until the mission, slot and battle views are all closed.
    /// </summary>
    IEnumerator DelayedOpenCloseMissionPopup(int pos)
    {
        var viewManager = ViewManager.Instance;
        
        //wait for an active view to close
        while( viewManager.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView) 
               || viewManager.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.SlotView)
               || viewManager.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.BattleView))
        {
            yield return null;
        }

        // If this bubble was destroyed during the wait, its popup is gone, so the request is
        // handed to a new bubble through OpenMissionPrefabPopup.
        if (!popup)
        {
            OpenMissionPrefabPopup(pos);
            yield break;
        }

        // The short progress reminders give way to the mission popup.
        challengePopupProgress.gameObject.SetActive(false);
        doubleRewardPopupProgress.gameObject.SetActive(false);
        
        // Rechecks the OpenPopup conditions, since another popup may have opened while waiting.
        if (IsMissionViewOpened() || popup.gameObject.activeSelf 
            || challengePopup.gameObject.activeSelf || AchievementButtonHud.AchievementPopupIsOpened())
        {
            yield break;
        }

        Mission mission = MissionManager.Instance.GetMission(pos);
        if (mission != null)
        {
            // A card image takes precedence over a named icon, and the image is hidden when the
            // mission has neither. If the card or icon is not found, the previously set sprite
            // stays.
            popupImage.enabled = true;
            if (!string.IsNullOrEmpty(mission.missionTable.setSpecific))
            {
                BaseCardData card = CardDatabase.GetCardByIdentificationName(mission.missionTable.setSpecific);
                if (card != null)
                {
                    Sprite sprite = card.GetImage();
                    if (sprite)
                    {
                        popupImage.sprite = sprite;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(mission.missionTable.icon))
            {
                Sprite s = null;
                icons.TryGetValue(mission.missionTable.icon, out s);
                if (s != null)
                {
                    popupImage.sprite = s;
                }
            }
            else
            {
                popupImage.enabled = false;
            }

            popupText.text = mission.objective.GetDisplayName();
            popupText.enabled = true;
            
            popupBar.gameObject.SetActive(true);
            // Example: counter1 3 and objective1 10 give a bar size of 0.3. Because the division
            // is in float, an objective1 of 0 yields Infinity or NaN rather than an exception.
            popupBar.size = (float)mission.objective.counter1 / (float)mission.objective.objective1;
            popupBar.enabled = true;
            popupBarText.text = mission.objective.GetProgressText();
            popupBarText.enabled = true;

            bool isCoin = mission.GetCoin(false) > 0;
            bool isTicket = mission.GetTicket(false) > 0;
            bool isCardpack = !string.IsNullOrEmpty(mission.cardPackId);
            
            popupRewardCoin.gameObject.SetActive(isCoin);
            popupRewardTicket.gameObject.SetActive(isTicket);
            popupRewardPack.gameObject.SetActive(isCardpack);
            
            popupRewardCoin.enabled = isCoin;
            popupRewardTicket.enabled = isTicket;
            popupRewardPack.enabled = isCardpack;
            
            var l10n = Evrivik.RCTM.L10N.Localization.Instance;
            // Only one amount is shown, by priority coin, then ticket, then pack. Example: a
            // mission with 500 coins and 2 tickets shows both icons but the text reads 500.
            popupRewardText.text = isCoin ? l10n.StringFormatGameCurrency(mission.GetCoin(false))
                : (isTicket ? l10n.StringFormatGameCurrency(mission.GetTicket(false)) 
                    : (isCardpack ? l10n.StringFormatGameCurrency(mission.GetCardPackNumber(false)) : string.Empty));
            popupRewardText.enabled = (isCoin || isTicket || isCardpack);
            
            if (isCardpack)
            {
                // Default pack index from the known pack ids. Any other id keeps index 0.
                int pack = 0;
                switch(mission.cardPackId)
                {
                    case "Pack_Reward_Small": pack = 0; break;
                    case "Pack_Reward_Medium": pack = 1; break;
                    case "Pack_Reward_Large": pack = 2; break;
                }
                
                var card = Evrivik.RCTM.Cardulum.CardPack.GetCardPackOfPackId(mission.cardPackId);
                if(card != null)
                {
                    string iconName = card.packIcon;
                    if(iconName != null && iconName != string.Empty)
                    {
                        // If several sprites match the icon name, the last match sets the index.
                        for(int i =0, count = spritePackIcon.Length;i<count;i++)
                        {
                            var spr = spritePackIcon[i];
                            if(spr.name == iconName)
                                pack = i;
                        }
                    }
                }
                
                popupRewardPack.sprite = spritePackIcon[pack];
            }
            
            // The double-reward badge is shown on the weekend only for non-tutorial missions.
            var doubleRewardWeekend = DoubleReward.IsDoubleRewardWeekend() && !mission.missionTable.tuto;
            popupDoubleRewardBack.SetActive(doubleRewardWeekend);
            popupDoubleRewardIcon.SetActive(doubleRewardWeekend);
            
            var haveXP = mission.GetXp(false) > 0;
            popupXpIcon.enabled = haveXP;
            // The XP text is always written, but is hidden along with its icon when XP is 0.
            popupXpText.text = "+" + mission.GetXp(false).ToString();
            popupXpText.enabled = haveXP;

            missionPopupVIPIcon.SetActive(InAppPurchaseManager.Instance.isVIP && !mission.missionTable.tuto);
            
            // LastPopup records this mission so that OpenPopup will not repeat it. It is cleared
            // when the slot has no mission.
            LastPopup = mission.missionId;
        }
        else
        {
            LastPopup = null;
        }
        
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MissionNotif);
        
        popup.gameObject.SetActive(true);

        // After 4 seconds the popup is hidden, unless the bubble was destroyed meanwhile. The
        // bubble is destroyed once no popup remains visible.
        yield return waitFor4SecondsInstance;

        if (popup)
        {
            popup.gameObject.SetActive(false);
            if (!popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf
                && !challengePopupProgress.gameObject.activeSelf && !doubleRewardPopupProgress.gameObject.activeSelf)
            {
                CloseBubble();
            }
        }
    }

    /// <summary>
    /// Waits only for the mission view, unlike the mission coroutine, then hides the progress
    /// reminders. When another popup is open it yields one frame and gives up.
    /// </summary>
    IEnumerator DelayedOpenCloseChallengePopup()
    {
        while (ViewManager.Instance.IsActiveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MissionView))
        {
            yield return null;
        }

        challengePopupProgress.gameObject.SetActive(false);
        doubleRewardPopupProgress.gameObject.SetActive(false);
        
        if (IsMissionViewOpened() || popup.gameObject.activeSelf || challengePopup.gameObject.activeSelf 
            || AchievementButtonHud.AchievementPopupIsOpened())
        {
            yield return null;
            yield break;
        }
              
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MissionNotif);
        
        challengePopup.gameObject.SetActive(true);

        // Records the challenge id so that OpenPopup(3) does not show the same challenge again.
        LastPopup = ChallengeManager.Instance.CurrentChallengeId;

        yield return waitFor4SecondsInstance;

        if (challengePopup)
        {
            challengePopup.gameObject.SetActive(false);
            if (!popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf
                && !challengePopupProgress.gameObject.activeSelf && !doubleRewardPopupProgress.gameObject.activeSelf)
            {
                CloseBubble();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Runs only for New, InProgress or Resolved challenges, and rechecks that state after the
    /// initial frame and optional 4-second wait. The reminder appears only when no other popup is
    /// visible and MissionButton shows neither its check nor its badge. It then stays up for 30
    /// seconds.
    /// </summary>
    private IEnumerator DelayedOpenCloseChallengePopupProgress()
    {
        if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || 
            ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || 
            ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
        {
            yield return null;
            
            if (LastPopup != null)
            {
                yield return waitFor4SecondsInstance;
            }
            
            if (challengePopupProgress && !IsMissionViewOpened() && !popup.gameObject.activeSelf 
                && !challengePopup.gameObject.activeSelf && !challengePopupProgress.gameObject.activeSelf 
                && !doubleRewardPopupProgress.gameObject.activeSelf && !AchievementButtonHud.AchievementPopupIsOpened())
            {
                if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || 
                    ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || 
                    ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
                {
                    MissionButton missionButton = MissionButton.Instance;
                    if (missionButton && !missionButton.check.gameObject.activeSelf && !missionButton.badge.gameObject.activeSelf)
                    {
                        challengePopupProgress.gameObject.SetActive(true);
                        yield return waitFor30SecondsInstance;
                        CloseChallengePopupProgress();
                    }
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Does nothing unless the reminder is active. Hiding it destroys the bubble when it was the
    /// last visible popup.
    /// </summary>
    public void CloseChallengePopupProgress(bool force = false)
    {
        if (challengePopupProgress && challengePopupProgress.gameObject.activeSelf)
        {
            challengePopupProgress.gameObject.SetActive(false);
            if (!popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf
                && !challengePopupProgress.gameObject.activeSelf && !doubleRewardPopupProgress.gameObject.activeSelf)
            {
                CloseBubble();
            }
            
        }
    }
    
    /// <summary>
    /// Mirrors the challenge reminder but is gated on the double-reward weekend, which is checked
    /// both before and after the wait.
    /// </summary>
    private IEnumerator DelayedOpenCloseDoubleRewardPopupProgress()
    {
        if (DoubleReward.IsDoubleRewardWeekend())
        {
            yield return null;
            
            if (LastPopup != null)
            {
                yield return waitFor4SecondsInstance;
            }
            
            if (doubleRewardPopupProgress && !IsMissionViewOpened() && !popup.gameObject.activeSelf && 
                !challengePopup.gameObject.activeSelf && !challengePopupProgress.gameObject.activeSelf 
                && !doubleRewardPopupProgress.gameObject.activeSelf && !AchievementButtonHud.AchievementPopupIsOpened() 
                && DoubleReward.IsDoubleRewardWeekend())
            {
                MissionButton missionButton = MissionButton.Instance;
                if (missionButton && !missionButton.check.gameObject.activeSelf && !missionButton.badge.gameObject.activeSelf)
                {
                    doubleRewardPopupProgress.gameObject.SetActive(true);
                    yield return waitFor30SecondsInstance;
                    CloseDoubleRewardPopupProgress();
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Without force, hiding this reminder starts the challenge reminder so the two appear one
    /// after the other, and the bubble is not destroyed here. With force, the bubble is destroyed
    /// if nothing else is visible.
    /// </summary>
    public void CloseDoubleRewardPopupProgress(bool force = false)
    {
        if (doubleRewardPopupProgress && doubleRewardPopupProgress.gameObject.activeSelf)
        {
            doubleRewardPopupProgress.gameObject.SetActive(false);
            if (!force)
            {
                CoroutineRunner.RunCoroutine(DelayedOpenCloseChallengePopupProgress());
            }
            else if (!popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf
                && !challengePopupProgress.gameObject.activeSelf && !doubleRewardPopupProgress.gameObject.activeSelf)
            {
                CloseBubble();
            }
        }
    }

    #endregion
}
