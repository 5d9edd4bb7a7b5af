	/*
	 * Fills a park-value breakdown when the bubble is initialized. Items placed, items stored in
	 * the box and card upgrades are always shown. Park expansions are shown only outside
	 * scenarios, and scenario medals and water park value only in the main park. Values come from
	 * the simulation, card inventory, park manager and social player info singletons, and
	 * Localization formats each as game currency. Rows that don't apply are switched off: scenario
	 * play hides itemsToHideFromScenario, and any other non-main park hides
	 * itemsToHideFromWaterPark. The total is written last in every mode.
	 */
	using UnityEngine;
	using UnityEngine.UI;
	using Evrivik.RCTM.AI;
	using Evrivik.RCTM.Cardulum;
	using Evrivik.RCTM.GameSystem;
	using Evrivik.RCTM.Social;
	using Evrivik.RCTM.L10N;
	
	public class ParkValueUIBubble : BasicUIBubble
	{
		[SerializeField] private Text itemsPlacedValue;
		[SerializeField] private Text itemsStoredValue;
		[SerializeField] private Text cardUpgradesValue;
		[SerializeField] private Text parkExpansionsValue;
		[SerializeField] private Text scenarioMedalsValue;
		[SerializeField] private Text waterParkValue;
		[SerializeField] private Text totalValue;
		
		[Space]
		[SerializeField] private GameObject[] itemsToHideFromScenario;
		[SerializeField] private GameObject[] itemsToHideFromWaterPark;
		
		public override void Initialize()
		{
			var localization = Localization.Instance;
			var simManager = SimulationManager.Instance;
			
			var itemsPlacedText = simManager.ParkValueFromItemsPlaced;
			itemsPlacedValue.text = localization.StringFormatGameCurrency(itemsPlacedText, false);
			
			var cardInventory = CardInventory.Instance;
			
			var itemsStoredText = cardInventory.totalPlacingCostInTheBox;
			itemsStoredValue.text = localization.StringFormatGameCurrency(itemsStoredText, false);
			
			var cardUpgrades = cardInventory.UpgradedCardsTotalValue;
			cardUpgradesValue.text = localization.StringFormatGameCurrency(cardUpgrades, false);
			
			if (!SystemManager.IsPlayingScenario())
			{
				var parkExpansions = ParkManager.currentParkManager.GetParkExpansionsValue();
				parkExpansionsValue.text = localization.StringFormatGameCurrency(parkExpansions, false);
				
				if (SystemManager.IsPlayingMainPark())
				{
					var medals = simManager.ScenarioMedalsParkValue;
					// A medals value of exactly 1 is shown as 0, so 1 reads as 0 while 2 reads as
					// 2. The total below follows the same rule.
					scenarioMedalsValue.text = localization.StringFormatGameCurrency(medals == 1 ? 0 : medals, false);
				
					var waterPark = SocialPlatformsManager.Instance.PlayerBasicInfo.WaterParkValue;
					waterParkValue.text = localization.StringFormatGameCurrency(waterPark, false);
				}
				else if (itemsToHideFromWaterPark != null && itemsToHideFromWaterPark.Length > 0)
				{
					foreach (var item in itemsToHideFromWaterPark)
					{
						item.SetActive(false);
					}
				}
			}
			else if (itemsToHideFromScenario != null && itemsToHideFromScenario.Length > 0)
			{
				foreach (var item in itemsToHideFromScenario)
				{
					item.SetActive(false);
				}
			}
			
			var parkValue = simManager.ParkValue;
			totalValue.text = localization.StringFormatGameCurrency(parkValue == 1 ? 0 : parkValue, false);
		}
	}
