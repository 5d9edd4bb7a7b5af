/*
 * Displays one casino wheel slot. InitializeSlot sets the amount text, icon and new banner from a
 * reward type and value, and SetSlotVisibility switches between the lit and unlit looks by alpha
 * alone. The exposed images, button and ceremony target let other code drive highlight effects and
 * aim reward effects at the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;

public class CasinoSlot : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private Text amountText;
    [Space]
    [SerializeField] private Image slotBackgroundImage;
    [SerializeField] private Image lightOnImage;
    [SerializeField] private Image slotOffBackgroundImage;
    [SerializeField] private Image lightOffImage;
    [Space]
    [SerializeField] private Image cardIcon;
    [SerializeField] private GameObject newBanner;
    [Space]
    [SerializeField] private Button button;
    [Space]
    [SerializeField] private Transform ceremonyTarget;
    /// <summary>
    /// World position of the ceremony target transform.
    /// </summary>
    public Vector3 CeremonyTargetPosition { get { return ceremonyTarget.position; } }

    public Button CardButton { get { return button; } }
    public Image LightOffImage { get { return lightOffImage; } }
    public Image LightOnImage { get { return lightOnImage; } }
    public Image SlotOffBackgroundImage { get { return slotOffBackgroundImage; } }
    public Image ImageIcon { get { return image; } }
    public Image CardIcon { get { return cardIcon; } }

    /// <summary>
    /// Hides the new banner first, so only card rewards can turn it on. The type switch runs only
    /// when amountText is assigned; the sprite is always set on image at the end, even for types
    /// that hide that image.
    /// </summary>
    public void InitializeSlot(CasinoRewardEnum type, float amount, Sprite sprite)
    {
        if (newBanner != null)
        {
            newBanner.SetActive(false);
        }

        if (amountText != null)
        {
            switch (type)
            {
                case CasinoRewardEnum.Coins:
                    // Coins go through the park value formatter, with the amount truncated to
                    // long.
                    amountText.text = Localization.Instance.StringFormatParkValue((long)amount);
                    break;
                case CasinoRewardEnum.Ticket:
                case CasinoRewardEnum.Heart:
                    amountText.text = amount.ToString();
                    break;
                case CasinoRewardEnum.Card:
                case CasinoRewardEnum.NewCard:
                    // A single card shows no count but gets the new banner; an amount of 3 shows
                    // x3 and no banner.
                    amountText.gameObject.SetActive(amount > 1);
                    if (amount > 1)
                    {
                        amountText.text = "x" + amount;
                    }

                    if (newBanner != null)
                    {
                        newBanner.SetActive(amount <= 1);
                    }

                    // Card rewards show the sprite on cardIcon instead of the main image.
                    if (image != null)
                    {
                        image.gameObject.SetActive(false);
                    }

                    if (cardIcon != null)
                    {
                        cardIcon.sprite = sprite;
                        cardIcon.gameObject.SetActive(true);
                    }
                    break;
                case CasinoRewardEnum.CardPack:
                case CasinoRewardEnum.CardPackSpecial:
                    // Packs show no count at all.
                    amountText.gameObject.SetActive(false);
                    if(image != null)
                    {
                        image.gameObject.SetActive(false);
                    }

                    if(cardIcon != null)
                    {
                        cardIcon.sprite = sprite;
                        cardIcon.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    public void SetAmountText(int amount)
    {
        if (amountText != null)
        {
            amountText.text = amount.ToString();
        }
    }

    public void SetSlotOnImageColor(Color color)
    {
        if (slotBackgroundImage != null)
        {
            slotBackgroundImage.color = color;
        }
    }

    public void SetImageSprite(Sprite sprite)
    {
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    /// <summary>
    /// Only alpha changes, so each image keeps its color: on shows the lit image and hides both off
    /// images, and off does the reverse.
    /// </summary>
    public void SetSlotVisibility(bool isOn)
    {
        Color color;

        if (lightOnImage != null)
        {
            color = lightOnImage.color;
            color.a = isOn ? 1 : 0;
            lightOnImage.color = color;
        }

        if (lightOffImage != null)
        {
            color = lightOffImage.color;
            color.a = !isOn ? 1 : 0;
            lightOffImage.color = color;
        }

        if (slotOffBackgroundImage != null)
        {
            color = slotOffBackgroundImage.color;
            color.a = !isOn ? 1 : 0;
            slotOffBackgroundImage.color = color;
        }
    }

}
