	/*
	 * Keeps three texts showing the kids, teens and adults counts that the current park's peep
	 * spawner reports, filled on Awake and refreshed about once a second.
	 */
	using UnityEngine;
	using UnityEngine.UI;
	using Evrivik.RCTM.Cardulum;
	
	public class NumberPeepsUIBubble : BasicUIBubble
	{
		[SerializeField] private Text kidsAmountValue;
		[SerializeField] private Text teensAmountValue;
		[SerializeField] private Text adultsAmountValue;
		
		private float updateTime;

		public void Awake()
		{
			UpdateValues();
		}
	
		public void Update()
		{
			updateTime += Time.deltaTime;
			
			if(updateTime >= 1f)
			{
				UpdateValues();
				// Resetting to zero drops any time past one second, so refreshes come slightly
				// later than every second.
				updateTime = 0f;
			}
		}
		
		private void UpdateValues()
		{
			// With no park or spawner, the texts keep whatever they showed before.
			if ((ParkManager.currentPark != null) && (ParkManager.currentPark.PeepSpawner != null))
			{
				int kidsAmount, teensAmount, adultsAmount;
				ParkManager.currentPark.PeepSpawner.GetAmountOfPeepsDistribution(out kidsAmount, out teensAmount, out adultsAmount);
				kidsAmountValue.text = kidsAmount.ToString();
				teensAmountValue.text = teensAmount.ToString();
				adultsAmountValue.text = adultsAmount.ToString();
			}
		}
	}
