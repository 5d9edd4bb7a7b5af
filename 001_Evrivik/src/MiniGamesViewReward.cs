/*
 * Shows one mini-game reward: Initialize sets the currency icon through the swapper and writes the
 * amount as plain digits, with no currency formatting.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;

using DG.Tweening;



public class MiniGamesViewReward : MonoBehaviour 
{
    [SerializeField] private CurrencyImageSwapper currencyImageSwapper;
    [SerializeField] private Text txtReward;

    public void Initialize(CurrencyTypeEnum currencyType, int amount)
    {
        currencyImageSwapper.Initialize(currencyType);
        txtReward.text = amount.ToString();
    }
}  
