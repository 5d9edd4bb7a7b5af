/*
 * Fills one trophy-style achievement panel. SetAchievementInfo writes the localized title and
 * objective text, the ticket reward count and a reward image, and stores the goal amount.
 * UpdateProgress and SetCompleted then render the progress text and bar against that goal,
 * formatted as percentages or currency amounts according to the data's isPercentage flag.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Views;

public class AchievementInfoTrophy : MonoBehaviour
{
    [SerializeField]
    protected Text title;
    [SerializeField]
    protected Text description;

    [SerializeField]
    protected Scrollbar progressBar;
    [SerializeField]
    protected Text progressText;
    [SerializeField]
    protected Text rewardCountText; // rewards by achievement completion
    [SerializeField]
    protected Image rewardImage; // rewards by achievement completion

    protected int valueNeeded;
    protected bool isPercentGoal;

    public void SetAchievementInfo(AchievementData data)
    {
        title.text = Localization.Instance.GetLocalizedString(data.titleLoc);
        description.text = Localization.Instance.GetLocalizedString(data.objectiveLoc);

        // Objectives with both placeholders get amount as {0} and value as {1}. Otherwise a single
        // argument is supplied: value if it is non-zero, else amount. For example, value 0 and
        // amount 50 puts 50 into {0}.
        if (description.text.Contains("{0}") && description.text.Contains("{1}"))
        {
            description.text = string.Format(
                description.text,
                Localization.Instance.StringFormatGameCurrency(data.amount),
                Localization.Instance.StringFormatGameCurrency(data.value)
                );
        }
        else
        {
            int a = data.value != 0 ? data.value : data.amount;
            description.text = string.Format(description.text, Localization.Instance.StringFormatGameCurrency(a));
        }

        if (rewardCountText != null)
        {
            rewardCountText.text = data.ticketReward.ToString();
        }

        // The goal used for progress is always amount, even when value filled the description.
        valueNeeded = data.amount;

        // A card unlocked by this achievement takes priority for the image. Otherwise the pack's
        // icon is loaded from Resources, and if nothing loads, the image keeps its existing
        // sprite.
        BaseCardData card = CardInventory.Instance.GetCardOfAchievementUnlock(data.assetName);
        if (card != null)
        {
            Sprite sprite = card.GetImage();
            if (sprite)
            {
                rewardImage.sprite = sprite;
            }
        }
        else
        {
            CardPack cardPack = CardPack.GetCardPackOfPackId(data.packID);
            if (cardPack != null)
            {
                Sprite sprite = Resources.Load<Sprite>(cardPack.packIcon);
                if (sprite != null)
                {
                    rewardImage.sprite = sprite;
                }
            }
        }

        isPercentGoal = data.isPercentage;
    }

    public void UpdateProgress(int amount)
    {
        if (isPercentGoal)
        {
            progressText.text = string.Format("{0} / {1}", Localization.Instance.StringFormatIntPercentage(amount), Localization.Instance.StringFormatIntPercentage(valueNeeded));
        }
        else
        {
            progressText.text = string.Format("{0} / {1}", Localization.Instance.StringFormatGameCurrency(amount), Localization.Instance.StringFormatGameCurrency(valueNeeded));
        }

        // A zero goal still updates the text but leaves the bar untouched, avoiding a division by
        // zero.
        if (valueNeeded == 0)
        {
            return;
        }
        // For example, 30 of a 120 goal gives a size of 0.25.
        progressBar.size = (float)amount / (float)valueNeeded;
    }

    public void SetCompleted()
    {
        string amountNeeded = string.Empty;
        if (isPercentGoal)
        {
            amountNeeded = Localization.Instance.StringFormatIntPercentage(valueNeeded);
        }
        else
        {
            amountNeeded = Localization.Instance.StringFormatGameCurrency(valueNeeded);
        }
        // Completion shows the goal on both sides, for example "120 / 120", whatever the last
        // progress amount was.
        progressText.text = string.Format("{0} / {1}", amountNeeded, amountNeeded);

        progressBar.size = 1;
    }
}
