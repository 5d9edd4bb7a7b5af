/*
 * Toggles a Button between a working state and a disabled-looking state without making it
 * non-interactable. Awake saves the original onClick event, color and transition, and builds a
 * second click event that shows a localized error message. SwitchButtonEffect swaps onClick
 * between the two events. Unless shouldOnlyUseMessage is set, it also swaps in a color block
 * tinted for that state. Awake must run before SwitchButtonEffect.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.L10N;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[DisallowMultipleComponent]
public class ShowTextOnButtonClick : MonoBehaviour
{
	private Button buttonToAffect;
	private Button.ButtonClickedEvent originalClickEvent;
	private Button.ButtonClickedEvent disabledClickEvent;
	private Color originalColor;
	private Selectable.Transition originalTransitionType;
	private ColorBlock? colorsForDisabledState = null;
	private ColorBlock? colorsForNormalState = null;

	[SerializeField]
	private Color disabledColor;

	[SerializeField]
	private string message;

	[SerializeField]
	private bool shouldOnlyUseMessage;

	public string Message
	{
		get { return message; }
		set { message = value; }
	}

	public Button ButtonToAffect
	{
		get { return buttonToAffect; }
	}

	public void Awake()
	{
		buttonToAffect = gameObject.GetComponent<Button>();
		// Keeps a reference to the event object itself, so listeners added to it before or after
		// are still there when it is restored.
		originalClickEvent = buttonToAffect.onClick;
		disabledClickEvent = new Button.ButtonClickedEvent();
		disabledClickEvent.AddListener(ShowMessage);
		originalColor = buttonToAffect.image.color;
		originalTransitionType = buttonToAffect.transition;
	}

	public void SwitchButtonEffect(bool enableButton)
	{
		if (enableButton)
		{
			if (!shouldOnlyUseMessage)
			{
				// Each color block is built on first use from the button's colors at that moment,
				// then cached and reused on later switches.
				if (!colorsForNormalState.HasValue)
				{
					ColorBlock colors = buttonToAffect.colors;
					colors.normalColor = originalColor;
					colors.highlightedColor = originalColor;
					colors.pressedColor = originalColor;
					colorsForNormalState = colors;
				}

				buttonToAffect.colors = colorsForNormalState.Value;

				// Disabling forces ColorTint so the disabled colors show; this branch restores any
				// other original transition.
				if (originalTransitionType != Selectable.Transition.ColorTint)
				{
					buttonToAffect.transition = originalTransitionType;
				}
			}

			buttonToAffect.onClick = originalClickEvent;
		}
		else
		{
			if (!shouldOnlyUseMessage)
			{
				if (originalTransitionType != Selectable.Transition.ColorTint)
				{
					buttonToAffect.transition = Selectable.Transition.ColorTint;
				}

				if (!colorsForDisabledState.HasValue)
				{
					ColorBlock colors = buttonToAffect.colors;
					colors.normalColor = disabledColor;
					colors.highlightedColor = disabledColor;
					colors.pressedColor = disabledColor;
					colorsForDisabledState = colors;
				}

				buttonToAffect.colors = colorsForDisabledState.Value;
			}

			buttonToAffect.onClick = disabledClickEvent;
		}
	}
	
	private void ShowMessage()
	{
		ViewManager viewManager = ViewManager.Instance;
		// Skips adding the error view if one is already showing, so repeated taps do not stack
		// messages.
		if (!viewManager.IsActiveView((System.IComparable)Evrivik.RCTM.GeneratedEnums.ViewEnum.ErrorMessageView))
		{
			viewManager.AddView((System.IComparable)Evrivik.RCTM.GeneratedEnums.ViewEnum.ErrorMessageView, Localization.Instance.GetLocalizedString(message));
		}
	}
}
