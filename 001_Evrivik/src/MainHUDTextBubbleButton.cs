	/*
	 * Adds to the base bubble button press: when the resulting bubble has a TextUIBubble, its
	 * message shows the localized string for messageId.
	 */
	using UnityEngine;
	using UnityEngine.UI;
	using Evrivik.RCTM.GeneratedEnums;
	using Evrivik.RCTM.GameSystem;
	using Evrivik.RCTM.L10N;
	
	public class MainHUDTextBubbleButton : MainHUDBubbleButton 
	{
		[SerializeField] protected string messageId;
		
		public override void BubbleButtonPressed(bool fromUI)
		{
			base.BubbleButtonPressed(fromUI);

			// Without a bubble instance or a TextUIBubble component, the press ends without
			// changing any text.
			if (bubbleInstance != null)
			{
				var textUIBubble = bubbleInstance.GetComponent<TextUIBubble>();
				
				if (textUIBubble != null)
				{
					textUIBubble.message.text = Localization.Instance.GetLocalizedString(messageId);
				}
			}
		}
	}
