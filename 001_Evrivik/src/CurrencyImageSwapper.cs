using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Requeria que o objeto tenha um componente Image antes da execução de Awake()
/// </summary>
[RequireComponent(typeof(Image))]
public class CurrencyImageSwapper : MonoBehaviour
{
    private Image currencyImage = null;

    private void Awake()
    {
        currencyImage = GetComponent<Image>();
    }

    public void Initialize(CurrencyTypeEnum currencyType)
    {
        // Throws if the dataset has no entry for the currency, because the lookup then returns
        // null.
        currencyImage.sprite = CurrencyImageDataset.GetLoadedDataSet().GetCurrencyImageData(currencyType).CurrencySprite;
    }
}
