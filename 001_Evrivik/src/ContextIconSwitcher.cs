/*
 * Picks the Image's sprite once at Start from the current game mode. The water park sprite comes
 * first, then the scenario sprite, otherwise the default. A null scenario or default sprite leaves
 * the current sprite in place.
 */
using Evrivik.RCTM.GameSystem;
using UnityEngine;
using UnityEngine.UI;

public class ContextIconSwitcher : MonoBehaviour
{
    [SerializeField]
    private Image image = null;
    [SerializeField]
    private Sprite defaultSprite = null;
    [SerializeField]
    private Sprite wpSprite = null;
    [SerializeField]
    private Sprite scenarioSprite = null;

    void Start()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }

        // If neither the field nor this object provides an Image, nothing happens.
        if (image != null)
        {
            if (SystemManager.IsPlayingWaterPark())
            {
                image.sprite = wpSprite;
            }
            else if (scenarioSprite != null && SystemManager.IsPlayingScenario())
            {
                image.sprite = scenarioSprite;
            }
            else if (defaultSprite != null)
            {
                image.sprite = defaultSprite;
            }
        }
    }
}
