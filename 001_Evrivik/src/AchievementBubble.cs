/*
 * Fills an achievement notification bubble from one AchievementData record: the localized title,
 * the ticket reward count, a progress line and an icon. The icon comes from the card the
 * achievement unlocks when there is one, and otherwise from the icon of the card pack named by
 * packID.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;

public class AchievementBubble : MonoBehaviour
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Text rewardCountText;
    [SerializeField]
    private Text progressText;

    public void SetAchievementBubbleInfo(Evrivik.RCTM.Achievements.AchievementData data)
    {
        title.text = Localization.Instance.GetLocalizedString(data.titleLoc);
        rewardCountText.text = data.ticketReward.ToString();

        string target = string.Empty;

        if (data.isPercentage)
        {
            target = Localization.Instance.StringFormatIntPercentage(data.amount);    
        }
        else
        {
            target = Localization.Instance.StringFormatGameCurrency(data.amount, false);
        }

        // Both sides of the slash get the same formatted goal amount, so the line reads as a
        // reached goal.
        progressText.text = string.Format("{0} / {1}", target, target);

        // A card unlocked by the achievement takes priority, and the pack icon is looked up only
        // when no card is found. If neither gives a sprite, the image keeps the sprite it already
        // had.
        BaseCardData cardReward = CardInventory.Instance.GetCardOfAchievementUnlock(data.assetName);
        if (cardReward != null)
        {
            Sprite icon = cardReward.GetImage();
            if(icon)
            {
                image.sprite = icon;
            }
        }
        else
        {
            CardPack cardPack = CardPack.GetCardPackOfPackId(data.packID);
            if (cardPack != null)
            {
                Sprite icon = Resources.Load<Sprite>(cardPack.packIcon);

                if (icon != null)
                {
                    image.sprite = icon;
                }
            }
        }
    }
}
