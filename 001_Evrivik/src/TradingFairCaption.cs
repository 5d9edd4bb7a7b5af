/*
 * Fills a trading fair caption on Awake from landmark data looked up by the rarity set in the
 * inspector. It shows the amounts given and created, and the heart cost when that text is
 * assigned. The input and output images are tinted so that the output is one rarity tier above the
 * input. If no data is found for the rarity, nothing is changed.
 */
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;
using UnityEngine.UI;

public class TradingFairCaption : MonoBehaviour
{
    [SerializeField]
    private CardRarityEnum rarity;
    [SerializeField]
    private Text inputText;
    [SerializeField]
    private Image inputImage;
    [SerializeField]
    private Text heartText;
    [SerializeField]
    private Text outputText;
    [SerializeField]
    private Image outputImage;
    [SerializeField]
    private Text description;

    private readonly Color CommonColor = new Color(0.03f, 0.30f, 0.85f);
    private readonly Color RareColor = new Color(0.94f, 0.45f, 0.04f);
    private readonly Color EpicColor = new Color(0.58f, 0.10f, 0.60f);
    private readonly Color LegendaryColor = new Color(1f, 0.77f, 0f);
    private readonly Color SpecialColor = new Color(0.19f, 0.80f, 1f);

    private void Awake()
    {
        var tradingFairData = Evrivik.RCTM.Database.LandmarkDatabase.GetTradingFairData(rarity);
        if(tradingFairData != null)
        {
            // Unlike the other fields, inputText and outputText are used without a null check, so
            // they must be assigned whenever data exists.
            inputText.text = tradingFairData.amountGiven.ToString();
            outputText.text = tradingFairData.amountCreated.ToString();

            if(heartText != null)
            {
                heartText.text = tradingFairData.heartCost.ToString();
            }

            if(inputImage != null && outputImage != null)
            {
                // The tint follows rarityInput from the data, not the serialized rarity field. Any
                // input rarity other than the four listed leaves both image colours unchanged.
                switch(tradingFairData.rarityInput)
                {
                    case CardRarityEnum.Common:
                        inputImage.color = CommonColor;
                        outputImage.color = RareColor;
                        break;
                    case CardRarityEnum.Rare:
                        inputImage.color = RareColor;
                        outputImage.color = EpicColor;
                        break;
                    case CardRarityEnum.Epic:
                        inputImage.color = EpicColor;
                        outputImage.color = LegendaryColor;
                        break;
                    case CardRarityEnum.Legendary:
                        inputImage.color = LegendaryColor;
                        outputImage.color = SpecialColor;
                        break;
                    default:
                        break;
                }
            }

            if(description != null)
            {
                // The description shows the enum name of the serialized rarity, not a localized
                // label.
                description.text = rarity.ToString();
            }
        }
    }
}
