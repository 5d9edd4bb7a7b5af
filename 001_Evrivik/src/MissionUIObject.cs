/*
 * Holds serialized references to the widgets of one mission row and exposes setters that show,
 * hide and fill them. SetMissionState picks the layout and text colors from the mission state,
 * then layers double-reward, VIP and tutorial overrides on top, in that order. The pack, coin and
 * ticket setters share rewardText and rewardOldText, so whichever runs last decides their text.
 * SetMissionState turns rewardText off and those reward setters turn it back on when they show a
 * reward, so they have to run after SetMissionState for an amount to stay visible.
 */
using DG.Tweening;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mission UI object just used in the Mission Summary. Provides preview elements for all display elements.
/// </summary>
public class MissionUIObject : MonoBehaviour
{
    /// <summary>
    /// Made interactable by SetMissionState only for resolved missions; EnableMissionButton can
    /// override it afterwards.
    /// </summary>
    [SerializeField]
    private Button missionButton;
    [SerializeField]
    private Image missionImage;
    [SerializeField]
    private Text missionText;
    [SerializeField]
    private GameObject missionBadge;

    [Space]
    [SerializeField]
    private GameObject missionPrizeGameObject;
    [SerializeField]
    private GameObject missionCompleteBack;
    [SerializeField]
    private GameObject missionPrizeCompleteBack;

    [Space]
    [SerializeField]
    private GameObject missionVIPRewardBack;
    [SerializeField]
    private GameObject missionVIPIcon;

    [Space]
    [SerializeField]
    private GameObject missionRecycle;

    [SerializeField]
    private Text missionRecycleText;
    [SerializeField]
    private GameObject missionTutoIcon;

    [Space]
    [SerializeField]
    private Text missionTimer;

    [Space]
    [SerializeField]
    private Slider bar;
    [SerializeField]
    private Text barText;

    [Space]
    [SerializeField]
    private Image rewardCoin;
    [SerializeField]
    private Image rewardTicket;
    [SerializeField]
    private Image rewardPack;
    /// <summary>
    /// Shared label for pack, coin and ticket amounts; each reward setter that shows a reward
    /// overwrites it.
    /// </summary>
    [SerializeField]
    private Text rewardText;
    /// <summary>
    /// Second amount label; SetMissionState shows it only for a double reward outside the tutorial.
    /// </summary>
    [SerializeField]
    private Text rewardOldText;

    [Space]
    [SerializeField]
    private Image xpIcon;
    [SerializeField]
    private Text xpText;
    [SerializeField]
    private Text xpOldText;

    [Space]
    [SerializeField]
    private GameObject missionDoubleRewardIcon;
    [SerializeField]
    private GameObject missionDoubleRewardBack;

    [SerializeField]
    private GameObject missionDoubleRewardPrizeBack;
    [SerializeField]
    private GameObject missionDoubleRewardCompleteBack;
    [SerializeField]
    private GameObject missionDoubleRewardPrizeCompleteBack;

    /// <summary>
    /// The two colors swap roles by state: mission and timer text are dark and reward labels light
    /// while a mission is open, the reverse once resolved, and reward labels go back to light under
    /// VIP.
    /// </summary>
    [SerializeField]
    private Color textColorDark;
    [SerializeField]
    private Color textColorLight;

    public void EnableMissionButton(bool isEnabled)
    {
        missionButton.interactable = isEnabled;
    }

    public Image MissionImage { get { return missionImage; } }
    public Text MissionText
    {
        get
        {
            return missionText;
        }
    }
    public Text MissionTimer { get { return missionTimer; } }

    /// <summary>
    /// Returns the world position of the XP or coin icon for mission rewards, falling back to the
    /// screen center when isMission is false or the needed icon is unassigned; for example isXp
    /// true with xpIcon missing returns the coin position if rewardCoin is assigned.
    /// </summary>
    public Vector3 GetRewardPosition(bool isXp, bool isMission)
    {
        if (isMission)
        {
            if (isXp && xpIcon != null)
            {
                return xpIcon.transform.position;
            }
            else if (rewardCoin != null)
            {
                return rewardCoin.transform.position;
            }
        }

        return CameraUtils.ScreenCenter;
    }

    /// <summary>
    /// The slider and its label are shown or hidden together; value and text are written even while
    /// hidden, and normalizedValue maps 0..1 onto the slider's min..max.
    /// </summary>
    public void SetBarValue(bool isEnabled, float value, string valueText)
    {
        bar.gameObject.SetActive(isEnabled);
        barText.gameObject.SetActive(isEnabled);

        bar.normalizedValue = value;
        barText.text = valueText;
    }

    /// <summary>
    /// When disabled, only the pack icon is hidden; the shared reward labels keep whatever an
    /// earlier setter wrote.
    /// </summary>
    public void SetRewardPack(bool isEnabled, Sprite packIcon, int cardsNumber, int oldCardsNumber)
    {
        rewardPack.gameObject.SetActive(isEnabled);

        if (isEnabled)
        {
            rewardPack.sprite = packIcon;
            rewardText.enabled = true;
            rewardText.text = Localization.Instance.StringFormatGameCurrency(cardsNumber, false);
            rewardOldText.text = Localization.Instance.StringFormatGameCurrency(oldCardsNumber, false);
        }
    }

    public void SetRewardCoins(int coinsNumber, int oldCoinsNumber)
    {
        // A zero or negative amount hides the coin icon and leaves the shared labels untouched.
        bool isCollect = coinsNumber > 0;

        rewardCoin.gameObject.SetActive(isCollect);

        if (isCollect)
        {
            rewardText.enabled = true;
            rewardText.text = Localization.Instance.StringFormatGameCurrency(coinsNumber, false);
            rewardOldText.text = Localization.Instance.StringFormatGameCurrency(oldCoinsNumber, false);
        }
    }

    public void SetRewardTickets(int ticketsNumber, int oldTicketsNumber)
    {
        bool isCollect = ticketsNumber > 0;

        rewardTicket.gameObject.SetActive(isCollect);

        if (isCollect)
        {
            rewardText.enabled = true;
            rewardText.text = Localization.Instance.StringFormatGameCurrency(ticketsNumber, false);
            rewardOldText.text = Localization.Instance.StringFormatGameCurrency(oldTicketsNumber, false);
        }
    }

    public void SetRewardXP(int xpNumber, int oldXpNumber)
    {
        // XP uses its own labels, prefixed with a plus sign: 50 and 25 show "+50" and "+25".
        bool isCollect = xpNumber > 0;

        xpIcon.gameObject.SetActive(isCollect);
        xpText.enabled = isCollect;

        if (isCollect)
        {
            xpText.text = "+" + xpNumber.ToString();
            xpOldText.text = "+" + oldXpNumber.ToString();
        }
    }

    public void SetRecyleText(string text)
    {
        missionRecycleText.text = text;
    }

    public void EnableBadge(bool isEnabled)
    {
        missionBadge.SetActive(isEnabled);
    }

    public void SetMissionState(MissionState state, bool isDoubleReward, bool isVIP, bool isTuto)
    {
        // Open missions: the button is disabled, the completion backgrounds are hidden and the
        // recycle icon gives way to the tutorial icon when isTuto is set.
        if (state == MissionState.NotStarted ||
            state == MissionState.InProgress)
        {
            missionButton.interactable = false;
            missionCompleteBack.SetActive(false);
            missionPrizeCompleteBack.SetActive(false);
            missionPrizeGameObject.SetActive(true);
            missionText.color = textColorDark;
            missionTimer.color = textColorDark;
            rewardText.color = textColorLight;
            xpText.color = textColorLight;
            rewardOldText.color = textColorLight;
            xpOldText.color = textColorLight;
            missionRecycle.SetActive(!isTuto);
            missionTutoIcon.SetActive(isTuto);
        }
        else if (state == MissionState.Resolved)
        {
            // Resolved missions get the completion backgrounds and a clickable button, with the
            // text colors inverted.
            missionButton.interactable = true;
            missionCompleteBack.SetActive(true);
            missionPrizeCompleteBack.SetActive(true);
            missionPrizeGameObject.SetActive(true);
            missionText.color = textColorLight;
            missionTimer.color = textColorLight;
            rewardText.color = textColorDark;
            xpText.color = textColorDark;
            rewardOldText.color = textColorDark;
            xpOldText.color = textColorDark;
            missionRecycle.SetActive(false);
            missionTutoIcon.SetActive(false);
        }
        else
        {
            // Any other state clears the text and hides the prize and badge; the completion
            // backgrounds keep their previous state here.
            missionText.text = string.Empty;
            missionButton.interactable = false;
            missionText.color = textColorDark;
            missionTimer.color = textColorDark;
            missionRecycle.SetActive(false);
            missionPrizeGameObject.SetActive(false);
            missionBadge.SetActive(false);
        }

        // Hidden for every state; a later SetRewardPack, SetRewardCoins or SetRewardTickets call
        // shows it again.
        rewardText.enabled = false;

        missionDoubleRewardIcon.SetActive(isDoubleReward && !isTuto);
        missionDoubleRewardBack.SetActive(isDoubleReward && !isTuto);

        missionDoubleRewardPrizeBack.SetActive(isDoubleReward && !isTuto);
        // These read activeSelf of the completion backgrounds set in the state branch above, so
        // they must stay after it.
        missionDoubleRewardCompleteBack.SetActive(isDoubleReward && !isTuto && missionCompleteBack.activeSelf);
        missionDoubleRewardPrizeCompleteBack.SetActive(isDoubleReward && !isTuto && missionPrizeCompleteBack.activeSelf);

        xpOldText.gameObject.SetActive(isDoubleReward && !isTuto);
        rewardOldText.gameObject.SetActive(isDoubleReward && !isTuto);

        // The VIP override runs after the double-reward step so it can hide the prize completion
        // and double-reward prize backgrounds and reset reward labels to light even for resolved
        // missions.
        if (isVIP && !isTuto)
        {
            if (!missionVIPIcon.activeSelf)
            {
                missionVIPIcon.SetActive(true);
            }

            if (!missionVIPRewardBack.activeSelf)
            {
                missionVIPRewardBack.SetActive(true);
            }

            missionPrizeCompleteBack.SetActive(false);

            missionDoubleRewardPrizeBack.SetActive(false);
            missionDoubleRewardPrizeCompleteBack.SetActive(false);

            rewardText.color = textColorLight;
            xpText.color = textColorLight;
            rewardOldText.color = textColorLight;
            xpOldText.color = textColorLight;
        }
        else
        {
            missionVIPIcon.SetActive(false);
            missionVIPRewardBack.SetActive(false);
        }

        // The tutorial hides the timer text and disables its ColorSwapper if present; nothing in
        // this class turns either back on.
        if (isTuto)
        {
            missionTimer.enabled = false;

            var swapper = missionTimer.GetComponent<ColorSwapper>();

            if (swapper != null)
            {
                swapper.enabled = false;
            }
        }
    }
}
