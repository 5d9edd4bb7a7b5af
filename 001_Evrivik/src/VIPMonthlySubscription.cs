/*
 * Subscription offer view. Awake fills the localized details text and hides the purchase button
 * until UpdateView receives a GameDialog, which supplies an optional cost and shows the button.
 * ConfirmPurchase removes this view and the base dialog view, then runs the dialog's accept
 * callback with its data. SeeFullTermsOfUse opens a fixed terms page.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.L10N;

public class VIPMonthlySubscription : Evrivik.RCTM.Views.BaseView
{
	[SerializeField] private Text subscriptionDetailsText = null;

	[SerializeField] private GameObject purchaseButton = null;
	[SerializeField] private Text cost = null;
	
	private static readonly string SUBSCRIPTION_DETAILS_ID = "view__settings__vip_term__text3__Google";
	private static readonly string SUBSCRIPTION_DETAILS_URL = "https://play.google.com/intl/en-us_us/about/play-terms.html";

	private GameDialog dialog = null;
	
	public void Awake()
    {
    	if (subscriptionDetailsText != null)
		{
			subscriptionDetailsText.text = Localization.Instance.GetLocalizedString(SUBSCRIPTION_DETAILS_ID);
		}

		purchaseButton.SetActive(false);
    }

	public override void UpdateView(object data)
	{
		// Any other data type is ignored, leaving the button hidden and any earlier dialog in
		// place.
		if (data is GameDialog)
		{
			dialog = (GameDialog)data;
			
			if(cost != null)
			{
				// A null cost hides the label instead of showing empty text.
				if (dialog.cost != null)
				{
					cost.text = dialog.cost;
					cost.gameObject.SetActive(true);
				}
				else
				{
					cost.gameObject.SetActive(false);
				}
			}

			purchaseButton.SetActive(true);
		}
	}
	
	public void CloseDialog()
	{
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.VipMonthlySubscriptionView);
	}
	
	public void ConfirmPurchase()
	{
		CloseDialog();
		
		Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView(Evrivik.RCTM.GeneratedEnums.ViewEnum.BaseDialogView);
		// The callback runs only after both views are removed, and it is skipped if no dialog was
		// ever supplied.
		if(dialog != null && dialog.acceptButtonCallback != null)
		{
			dialog.acceptButtonCallback(dialog.acceptButtonCallbackData);
		}
	}
	
	public void SeeFullTermsOfUse()
	{
		Application.OpenURL(SUBSCRIPTION_DETAILS_URL);
	}
}
