/*
 * Backs a debug park settings panel as a BaseView. Its inspector-assigned controls cover the
 * object counts, the grid and tile size, zoom limits, shadows, instant simulation, forced LOD and
 * loading a park.
 */
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Player;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Views;

/// <summary>
/// Debug Park Settings Menu UI View
/// </summary>
public class ParkSettingsView : BaseView
{
    [SerializeField] private InputField totalObjectsText;
    /// <summary>
    /// This holds a prefab asset reference, not an instance placed in the scene.
    /// </summary>
    [SerializeField] private GameObject objectCountInputPrefab;
    /// <summary>
    /// One declaration covers two inspector fields: the list size count object and the list
    /// viewport object.
    /// </summary>
    [SerializeField] private GameObject listObjectSizeCount, listObjectViewport;

    [SerializeField] private InputField gridSizeInputField, tileSizeInputField, zoomOutInputField, zoomInInputField;
    [SerializeField] private Toggle shadowsSetting;
    [SerializeField] private Toggle keepObjectCounts;
    [SerializeField] private Button loadParkButton;
    [SerializeField] private Toggle instantSimSetting;
    [SerializeField] private Toggle forceLODSetting;
    /// <summary>
    /// This is not serialized, so the inspector never assigns it.
    /// </summary>
    private UserSettingsData userSettings;


    public void GridSizeInputChange()
    {

    }

    public override void UpdateView(object data)
    {
         
    }

    public void UI_GeneratePark()
    {

    }

    public void UI_LoadPark()
    {

    }

    public void UI_ChangePlayerLevel()
    {

    }

    private static readonly string ExpirationSubscription_VIP = "ExpirationSubscription_VIP";
    private static readonly string ExpirationSubscription_VIP_599 = "ExpirationSubscription_VIP_599";
    private static readonly string ReceiptSubscription_VIP = "ReceiptSubscription_VIP";
    private static readonly string ReceiptSubscription_VIP_599 = "ReceiptSubscription_VIP_599";
    private static readonly string VIPPopupKey = "VIPPopup";

}
