/*
 * Holds the three images of one card slot and exposes them read-only, so LevelBubble can set each
 * slot's sprites, materials and visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUnlockedItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Image secondIcon;
    [SerializeField] private Image coasterMarkers;

    public Image Icon
    {
        get { return this.icon; }
    }

    public Image SecondIcon
    {
        get { return this.secondIcon; }
    }

    public Image CoasterMarkers
    {
        get { return this.coasterMarkers; }
    }
}
