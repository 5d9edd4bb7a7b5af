/*
 * Maps each currency type to a sprite through a ScriptableObject that is loaded from Resources on
 * first use and cached in a static field. Lookups scan the list in order and return the first
 * entry whose type matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GeneratedEnums;

public class CurrencyImageDataset : ScriptableObject
{
    private static readonly string CURRENCY_IMAGE_DATASET_PATH = "DataSets/CurrencyImageDataSet";
    private static CurrencyImageDataset loadedDataSet;

    [SerializeField]
    private List<CurrencyImageData> currencyImageDataList = new List<CurrencyImageData>();
	
    public static CurrencyImageDataset GetLoadedDataSet()
    {
        if (loadedDataSet == null)
        {
            CurrencyImageDataset dataset = Resources.Load<CurrencyImageDataset>(CURRENCY_IMAGE_DATASET_PATH);
            // An instantiated copy is cached, so changes made at runtime do not touch the asset
            // loaded from Resources.
            loadedDataSet = Instantiate<CurrencyImageDataset>(dataset);
        }
        return loadedDataSet;
    }

    #region Get Objects

    /// <summary>
    /// With duplicate entries for one type, only the earliest in the list is ever returned.
    /// </summary>
    public CurrencyImageData GetCurrencyImageData(CurrencyTypeEnum currencyType)
    {
        for(int i = 0; i < currencyImageDataList.Count; i++)
        {
            if(currencyImageDataList[i].CurrencyType == currencyType)
            {
                return currencyImageDataList[i];
            }
        }
        DebugTools.LogError("[CurrencyImageDataset] - No CurrencyImageData for currencyType " + currencyType);
        // After logging the error, callers get null, so they must check the result before reading
        // its sprite.
        return null;
    }

    #endregion
}

[Serializable]
public class CurrencyImageData
{
    public CurrencyTypeEnum CurrencyType;
    public Sprite CurrencySprite;
}
