/*
 * Drives a HUD button that reflects the marketing campaign state: which icon is active, the time
 * from GetNextMarketingCampaignTime, and the localized visitor boost text. Start reads the bonus
 * data and applies the current state. While enabled, the component listens for campaign and
 * language events, and Update refreshes the countdown once per second.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.UI;
using UnityEngine;
using UnityEngine.UI;

public class MarketingCampaignButton : MonoBehaviour, IEventObserver
{
	#region Fields

	[ SerializeField ]
	private Button marketingButton;

	[ SerializeField ]
	private GameObject campaignOn;

	[ SerializeField ]
	private Image[] campaignImages; // 0 None, 1 Free, 2 Paid

	[ SerializeField ]
	private Text peepBoost;

	[ SerializeField ]
	private Text timer;

	private MarketingBonusData marketingData;
	/// <summary>
	/// Set once the countdown crosses the red warning threshold so the color and panel change
	/// happen only once; OnMarketingCampaignStateChanged clears it.
	/// </summary>
	private bool isWarningOn = false;

	/// <summary>
	/// Time.time of the next countdown refresh, limiting text updates to one per second.
	/// </summary>
	private float nextTime = 0f;

	private readonly Color RedWarningColor = new Color(255f/ 255f, 70f / 255f, 70f / 255f, 255f / 255f);
	#endregion // Fields

	#region Unity and Events

	private void Start()
	{
		marketingData = SimulationParameters.GetMarketingBonusValue();
		OnMarketingCampaignStateChanged( MarketingCampaignsManager.Instance.CurrentMarketingState );
    }

	private void OnEnable()
	{
		EventSystem.Register( this,
							 typeof( CampaignBoostEvents ),
							 typeof( LocalizationEvent ) );
	}

	private void OnDisable()
	{
		EventSystem.Unregister( this,
							   typeof( CampaignBoostEvents ),
							   typeof( LocalizationEvent ) );
	}

	public void HandleEvent(System.IComparable gameEvent, object data)
	{
		if ( gameEvent is CampaignBoostEvents )
		{
			switch ( (CampaignBoostEvents)gameEvent )
			{
				case CampaignBoostEvents.OnMarketingCampaignStateChanged:
					// The event payload must be a MarketingCampaignState; any other payload type
					// throws on this cast.
					MarketingCampaignState state = (MarketingCampaignState) data;
					OnMarketingCampaignStateChanged( state );
					break;
				case CampaignBoostEvents.OnCloseMarketingCampaignFeedBack:
					OnCloseMarketingCampaignFeedBack();
					break;
			}
		}
		else if ( gameEvent is LocalizationEvent )
		{
			switch ( (LocalizationEvent)gameEvent )
			{
				case LocalizationEvent.LanguageChanged:
					UpdatePeepBoostTextLoc();
					break;
			}
		}
	}

	private void Update()
	{
		if (Evrivik.RCTM.GameSystem.SystemManager.IsVisitingFriendPark())
			return;

		if ( MarketingCampaignsManager.Instance.CurrentMarketingState != MarketingCampaignState.None )
		{

			if ( Time.time >= nextTime )
			{
				// update time
				if ( timer != null )
				{

					System.TimeSpan? nextCampaign = MarketingCampaignsManager.Instance.GetNextMarketingCampaignTime();

					if ( nextCampaign.HasValue )
					{
						// Once the remaining time reaches zero, the text is left unchanged.
						if ( nextCampaign.Value.TotalMinutes > 0d )
						{
							timer.text = Localization.Instance.StringFormatSeconds( nextCampaign.Value.TotalSeconds, false );

							if ( !isWarningOn )
							{
								// Example: with redWarning at 5, the first refresh at or below
								// five minutes turns the timer red and opens the campaign panel.
								if ( nextCampaign.Value.TotalMinutes <= marketingData.redWarning )
								{
									isWarningOn = true;
									timer.color = RedWarningColor;

									if ( !campaignOn.activeSelf )
									{
										campaignOn.SetActive( true );
									}
								}
							}
						}
					}
					// Advanced only when a timer is assigned, so without one the check repeats
					// every frame.
					nextTime = Time.time + 1f;
				}
			}
		}
	}

	#endregion //UnityFunctions

	#region Public methods

	public void UI_OpenMarketingCampaigns()
	{
		EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed, null);

		if ( MarketingCampaignsManager.Instance.CurrentMarketingState == MarketingCampaignState.None )
		{

			ViewManager.Instance.AddView( Evrivik.RCTM.GeneratedEnums.ViewEnum.MarketingCampaignView );
		}
		else
		{
			// With a campaign running, the button toggles the detail panel instead of opening the
			// view.
			campaignOn.SetActive( !campaignOn.activeSelf );

		}
	}

	#endregion //PublicMethods

	#region Private methods

	private void OnMarketingCampaignStateChanged( MarketingCampaignState state )
	{
		if ( state != MarketingCampaignState.None )
		{
			UpdatePeepBoostTextLoc();
			// White clears any red warning color left from the previous state.
			timer.color = Color.white;

		}

		campaignImages[ 0 ].gameObject.SetActive( state == MarketingCampaignState.None );
		campaignImages[ 1 ].gameObject.SetActive( state == MarketingCampaignState.Free );
		campaignImages[ 2 ].gameObject.SetActive( state == MarketingCampaignState.Paid );

		isWarningOn = false;

		campaignOn.SetActive(  state != MarketingCampaignState.None );
	}

	private void OnCloseMarketingCampaignFeedBack()
	{
		if ( campaignOn.activeSelf )
		{
			campaignOn.SetActive( false );
		}
	}

	private void UpdatePeepBoostTextLoc()
	{
		float pepsBoost = MarketingCampaignsManager.Instance.GetCurrentPeepsBoost();
		// The localized pattern receives the boost as a percentage, so 0.25 is passed as 25.
		peepBoost.text = string.Format( Localization.Instance.GetLocalizedString( MarketingCampaignsManager.MarketingPeepsBonusToken ), pepsBoost * 100f );
	}

    #endregion
}
