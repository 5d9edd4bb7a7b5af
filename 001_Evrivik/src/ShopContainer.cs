/*
 * Pairs a shop pack with the list where its purchase button is created on demand:
 * InitializeShopButton instantiates the button prefab into shopListContent, shrinks it on screens
 * narrower than 16:9, wires it to the pack and view, and leaves it inactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopContainer
{
    public ShopPack shopPack;
    public Evrivik.RCTM.Views.ShopView shopView;
    public GameObject shopButtonPrefab;
    public Transform shopListContent;
    public ShopButton shopButton;

    private float ratio;
    private const float MinimumButtonScale = 0.9f;
    private static readonly string UNDERSCORE = "_";

    public void InitializeShopButton()
    {
        GameObject g = Object.Instantiate(shopButtonPrefab);
        g.transform.SetParent(shopListContent, false);

        if (Evrivik.RCTM.Utils.DeviceSpecificUtils.IsRatioSmallerThan16x09(out this.ratio))
        {
            g.transform.localScale = new Vector3(MinimumButtonScale, MinimumButtonScale, MinimumButtonScale);
        }
        g.name = shopButtonPrefab.name + UNDERSCORE + shopPack.identificationtName;
        shopButton = g.GetComponent<ShopButton>();
        // The button receives a new ShopPack built from this container's pack, not the same
        // reference.
        shopButton.shopPack = new ShopPack(shopPack);
        shopButton.shopView = shopView;
        shopButton.Refresh(false);
        Button btn = shopButton.GetComponent<Button>();
        btn.onClick.AddListener(shopButton.ConfirmPurchaseUI);

        // Still hidden when this returns; ShopPromo calls ConfirmPurchaseUI on the button
        // directly.
        g.SetActive(false);
    }
}
