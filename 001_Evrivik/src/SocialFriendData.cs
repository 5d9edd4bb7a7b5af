/*
 * Fills in one row of the social list from data the caller supplies: name, level, park value, VIP
 * styling, profile picture and, for leaderboard rows, the rank badge. SetIsLeaderboardData makes
 * the row either a friend row or a leaderboard row. It destroys the section the other kind uses,
 * so a row's kind cannot be switched back.
 */
using UnityEngine;
using UnityEngine.UI;

using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Player;

public class SocialFriendData : MonoBehaviour
{
    [Header("Global Data")]
    [SerializeField] private Text nameText = null;
    [SerializeField] private Text levelNumberText = null;
    [SerializeField] private Text parkValueText = null;
    [SerializeField] private Image profileImage = null;
    [SerializeField] private Button socialFriendButton = null;
    [SerializeField] private GameObject vipHeader = null;
    [SerializeField] private GameObject vipIcon = null;

    [Header("Rank Data")]
    [SerializeField] private Text rankText = null;
    [SerializeField] private Image[] rankImages = null;
    [SerializeField] private GameObject rankGameObject = null;

    [Header("Friend Data")]
    [SerializeField] private GameObject giftFriendGameObject = null;
    [SerializeField] private GameObject friendData = null;

    /// <summary>
    /// Only stored for the caller to read back through Filter. Nothing in this component acts on
    /// it.
    /// </summary>
    private SocialViewFilters filter = SocialViewFilters.FacebookFriends;
    private bool isLeaderboard = false;

    /// <summary>
    /// BURN colours VIP names and BLUE colours everyone else's.
    /// </summary>
    static readonly Color BLUE = new Color(0.016f, 0.357f, 0.447f);
    static readonly Color BURN = new Color(0.267f, 0.004f, 0.004f);

    
    public Button SocialFriendButton
    {
        get { return socialFriendButton;}
    }

    public SocialViewFilters Filter
    {
        get { return filter;}
    }

    #region Data Setters

    //-- GENERAL SET DATA FUNCTIONS --
    public void SetFriendBasicInfo(string name, string level, bool VIP, string parkValue)
    {
        nameText.text = name;
        levelNumberText.text = level;
        parkValueText.text = parkValue;

        // The name colour changes only when both VIP objects are assigned. Otherwise the name
        // keeps whatever colour it had.
        if (vipHeader && vipIcon)
        {
            if (VIP)
            {
                vipHeader.SetActive(true);
                vipIcon.SetActive(true);
                nameText.color = BURN;
            }
            else
            {
                vipHeader.SetActive(false);
                vipIcon.SetActive(false);
                nameText.color = BLUE;
            }
        }
    }

    public void SetFriendName(string name)
    {
        nameText.text = name;
    }

    public void SetFilter(SocialViewFilters filter)
    {
        this.filter = filter;
    }

    public void DisplayGiftIcon(bool enable)
    {
        // Once a leaderboard row has destroyed this object, Unity's null check makes this call do
        // nothing.
        if (giftFriendGameObject != null)
        {
            giftFriendGameObject.SetActive (enable);
        }
    }

    //--- Rank Data ---
    public void SetIsLeaderboardData(bool isLeaderboard, int rank)
    {
        this.isLeaderboard = isLeaderboard;

        if (!isLeaderboard) //--- FRIENDS ---
        {
            // Destroying the rank object, instead of hiding it, rules out turning this row into a
            // leaderboard row later.
            if (rankGameObject != null) { Destroy(rankGameObject); }

            if (friendData != null) { friendData.SetActive(true); }
        }

        else //--- LEADERBOARD ---
        {
            if (friendData != null) { friendData.SetActive(false); }
            if (giftFriendGameObject != null) { Destroy(giftFriendGameObject); }

            if (rankGameObject != null) { rankGameObject.SetActive(true); }

            if (rankText != null) { rankText.text = rank.ToString(); }

            // Ranks start at 1. Rank 1 shows image 0, and a rank above rankImages.Length hides
            // every image.
            int colorIndex = rank - 1;
            for(int i = 0, imax = rankImages.Length; i < imax; i++)
            {
                rankImages[i].gameObject.SetActive(i == colorIndex);
            }
        }
    }
    #endregion Data Setters

    #region Profile Picture Functionality
    //-- LOAD PROFILE PICTURE --
    public void SetProfilePictureSprite(Sprite sprite)
    {
        // A null sprite leaves the current picture in place.
        if (sprite == null) { return; }
        if (profileImage != null)
        {
            // Setting a sprite shows the friend section again only for friend rows.
            profileImage.sprite = sprite;
            // Leaderboard rows keep the friend-only section hidden.
            if (friendData != null && !isLeaderboard) { friendData.SetActive(true); }
        }
    }
    #endregion Profile Picture Functionality
}
