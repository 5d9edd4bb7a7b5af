/*
 * An empty view type that adds nothing to BaseView.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class WifiWarningView : BaseView
{
    public WifiWarningView()
    {
    }
}
