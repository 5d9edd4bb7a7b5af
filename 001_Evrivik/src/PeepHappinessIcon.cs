/*
 * Maps a peep's satisfaction value to one of the configured sprites through the simulation's
 * satisfaction index, and returns that index.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.AI;

[RequireComponent(typeof(Image))]
public class PeepHappinessIcon : MonoBehaviour
{
    [SerializeField] private Sprite[] listOfHappinessIcons;

    private Image happinessIcon;

    protected void Awake()
    {
        happinessIcon = gameObject.GetComponent<Image>();
    }

    public int SetHappinessIcon(float peepSatisfactionValue)
    {
        int happinessIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(peepSatisfactionValue);

        // An index outside the sprite array leaves the current sprite unchanged, but the index is
        // still returned to the caller.
        if (happinessIndex >= 0 && happinessIndex < listOfHappinessIcons.Length)
        {
            happinessIcon.sprite = listOfHappinessIcons[happinessIndex];
        }

        return happinessIndex;
    }
}
