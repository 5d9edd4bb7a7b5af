/*
 * HUD shown while visiting a friend's park. Each time it is enabled it reads the current peep
 * count and satisfaction from the simulation. It also reads the friend's name, picture, level, VIP
 * flag and park value from the social platforms manager. UpdateView separately takes a
 * FriendsHUDViewData to show or hide the timer bar and write the wait message with the remaining
 * time. ReturnToPark only asks the system manager to end the visit.
 */
using UnityEngine;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using UnityEngine.UI;

using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.AI;

namespace Evrivik.RCTM.Views
{
	public class FriendsHUDView : BaseView
	{
		/// <summary>
		/// Payload for UpdateView. deltaTime is the remaining wait and may be null.
		/// </summary>
		public struct FriendsHUDViewData
		{
			public bool showTimer;
			public TimeSpan? deltaTime;
		}

		[SerializeField]
		private Image friendIcon;
		[SerializeField]
		private Sprite iconStar;
		[SerializeField]
		private Sprite iconVIP;
		[SerializeField]
		private Text friendLevelText;
		[SerializeField]
		private Text friendName;
		[SerializeField]
		private Image friendFace;

		[SerializeField]
		private Button returnToPark;

		[SerializeField]
		private Sprite[] emoticonSprite;

		[SerializeField]
		private RectTransform parkValueInfoBar;
		[SerializeField]
		private RectTransform peepsInfoBar;
		[SerializeField]
		private RectTransform happinessInfoBar;

		[SerializeField]
		private Text parkValueText;
		[SerializeField]
		private Text peepsAmountText;

		[SerializeField]
		private Image peepSatisfactionIcon;
		[SerializeField]
		private Text peepSatisfactionText;

		[SerializeField]
		private GameObject timerBar;
		[SerializeField]
		private Text timerValue;

		private static readonly string WaitForNextVisitMessage = "view__visit__wait_gift";

		/// <summary>
		/// Quit the friend park.
		/// </summary>
		public void ReturnToPark()
		{
			SystemManager.Instance.RequestEndFriendParkVisit();
		}

		public void OnEnable()
		{
			InitializeFriendlyValues();	
		}
		
		/// <summary>
		/// Initializes the friendly values.
		/// </summary>
		public void InitializeFriendlyValues()
		{
			// The peep count arrives as a float and is printed with float formatting.
			float values = AI.SimulationManager.Instance.GetPeepsInThePark();
			
			peepsAmountText.text = values.ToString();	
			
			float peepSatisfaction = AI.SimulationManager.Instance.GetPeepsSatisfaction();
			
			peepSatisfactionText.text = L10N.Localization.Instance.StringFormatPercentage(peepSatisfaction);

			SocialPlatformsManager manager = SocialPlatformsManager.Instance;

			parkValueText.text = L10N.Localization.Instance.StringFormatParkValue((long)manager.FriendlyParkValue);
			friendName.text = manager.FriendlyName;

            UnityEngine.Texture2D image = manager.FriendlyPicture;
			// Without a picture the face keeps its previous sprite. Otherwise a new sprite is made
			// on every enable, covering the whole texture with a centred pivot.
			if (image != null)
			{
				var newRect = new  Rect(0, 0, image.width, image.height);
				friendFace.sprite =  Sprite.Create(image, newRect, new Vector2(0.5f, 0.5f));
			}

			friendLevelText.text = manager.FriendlyLevel.ToString();
			// VIP friends get the VIP icon and all others the star.
			if (manager.FriendlyVIP)
				friendIcon.sprite = iconVIP;
			else
				friendIcon.sprite = iconStar; 
			
	        // Satisfaction is divided by 100 before the index lookup, so 75 is passed as 0.75.
	        int spriteIndexForSatisfaction = SimulationParameters.GetPeepOverallSatisfactionIndex( peepSatisfaction / 100f);
	       
	        // An index outside emoticonSprite leaves the current icon unchanged.
	        if (spriteIndexForSatisfaction >= 0 && spriteIndexForSatisfaction < this.emoticonSprite.Length)
	        	peepSatisfactionIcon.sprite = this.emoticonSprite[spriteIndexForSatisfaction];
		}

		public override void UpdateView(object data)
		{
			if (data == null)
			{
				return;
			}
			// Data of any other type is ignored.
			if (data is FriendsHUDViewData)
			{
				FriendsHUDViewData friendsHudData = (FriendsHUDViewData)data;
				timerBar.SetActive(friendsHudData.showTimer);
				
				// With the timer hidden or no time given, the timer text keeps its previous
				// content.
				if(friendsHudData.deltaTime != null && friendsHudData.showTimer)
				{
					string message = L10N.Localization.Instance.GetLocalizedString(WaitForNextVisitMessage);
					string deltaTime = string.Empty;
					// The cast truncates, so under a whole minute gives 0: 45 seconds leaves
					// deltaTime empty and the text ends in a bare space, while 90 seconds gives 1
					// and appends the formatted time.
					if ((int)(friendsHudData.deltaTime.Value.TotalMinutes) > 0)
					{
						deltaTime = L10N.Localization.Instance.StringFormatSeconds(friendsHudData.deltaTime.Value.TotalSeconds);
					}
					
					string valueToDisplay = message + " " + deltaTime;
					timerValue.text = valueToDisplay;
				}		
			}
		}
	}
}
