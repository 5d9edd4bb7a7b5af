/*
 * Displays medals cumulatively for an achievement: bronze alone, bronze and silver, or all three
 * for gold. SetActiveMedal turns on each lower medal together with the chosen one, and ResetMedals
 * hides all three.
 */
using Evrivik.RCTM.Achievements;
using UnityEngine.UI;

public class AchievementInfoMedal : AchievementInfoTrophy {

    [UnityEngine.SerializeField]
    Image bronzeMedal;
    [UnityEngine.SerializeField]
    Image silverMedal;
    [UnityEngine.SerializeField]
    Image goldMedal;

    /// <summary>
    /// A medal type other than these three leaves the images as they were.
    /// </summary>
    public void SetActiveMedal(AchievementMedalType type)
    {
        if(type == AchievementMedalType.Bronze)
        {
            bronzeMedal.enabled = true;
            silverMedal.enabled = false;
            goldMedal.enabled = false;
        }
        else if(type == AchievementMedalType.Silver)
        {
            bronzeMedal.enabled = true;
            silverMedal.enabled = true;
            goldMedal.enabled = false;
        }
        else if (type == AchievementMedalType.Gold)
        {
            SetAllMedals();
        }
    }

    public void SetAllMedals()
    {
        bronzeMedal.enabled = true;
        silverMedal.enabled = true;
        goldMedal.enabled = true;
    }

    public void ResetMedals()
    {
        bronzeMedal.enabled = false;
        silverMedal.enabled = false;
        goldMedal.enabled = false;
    }
}
