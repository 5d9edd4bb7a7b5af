/*
 * Shows a short text banner that closes itself. ShowGameWarningMessage adds the view under a fixed
 * id with a message struct, and UpdateView takes either that struct or a plain string and sets the
 * text and colour. On Start, a coroutine plays a sound, waits two seconds, fades the text and
 * background to transparent, then removes the view.
 */
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class GameWarningMessageView : BaseView
{
	public struct GameWarningMessageObject
	{
		public string message;

		public bool isWarning;
	}

	[SerializeField]
	private Image backImage;

	[SerializeField]
	private Text warningText;

	[SerializeField]
	private Color warningColor;

	[SerializeField]
	private Color defaultColor;

	/// <summary>
	/// Static, so all instances share one pending close: each Start stops the stored one before
	/// storing its own, and CloseMessage clears it when it finishes.
	/// </summary>
	private static IEnumerator closeMessageCoroutine = null;

	private static string lastWarning;

	public void Start()
	{
		if (closeMessageCoroutine != null)
		{
			StopCoroutine(closeMessageCoroutine);
		}
		closeMessageCoroutine = CloseMessage();
		StartCoroutine(closeMessageCoroutine);
	}

	private void OnDisable()
	{
		// Only while this banner is the one open under its id: a newer one opened under the same id
		// before this one's object went must stay.
		if (ViewManager.Instance.GetActiveView<GameWarningMessageView>(viewID) == this)
		{
			ViewManager.Instance.RemoveView(viewID);
		}
	}

	public override void UpdateView(object data)
	{
		if (data == null)
		{
			return;
		}
		if (data is string)
		{
			string text = (string)data;
			if (warningText != null)
			{
				warningText.text = text;
			}
		}
		else if (data is GameWarningMessageObject)
		{
			GameWarningMessageObject gameWarningMessageObject = (GameWarningMessageObject)data;
			if (warningText != null)
			{
				warningText.text = gameWarningMessageObject.message;
				// The colour chosen here also decides which sound CloseMessage plays.
				warningText.color = (gameWarningMessageObject.isWarning ? warningColor : defaultColor);
			}
		}
	}

	private IEnumerator CloseMessage()
	{
		// The default colour plays Lift; any other colour, or a missing text component, plays
		// Negation.
		if (warningText != null && warningText.color == defaultColor)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift);
		}
		else
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Negation);
		}
		if (warningText != null && warningText.text != lastWarning)
		{
			lastWarning = warningText.text;
		}
		yield return new WaitForSeconds(2f);
		if (warningText != null)
		{
			// t adds up frame time until it reaches one second, so at 60 fps the fade lasts about
			// 60 frames. Color.Lerp clamps the ratio if the last step passes 1.
			float t = 0f;
			float end = 1f;
			Color colorStart = warningText.color;
			Color colorEnd = new Color(colorStart.r, colorStart.g, colorStart.b, 0f);
			Color backImageStart = backImage.color;
			Color backImageEnd = new Color(backImageStart.r, backImageStart.g, backImageStart.b, 0f);
			while (t < end)
			{
				t += Time.deltaTime;
				warningText.color = Color.Lerp(colorStart, colorEnd, t / end);
				backImage.color = Color.Lerp(backImageStart, backImageEnd, t / end);
				yield return null;
			}
		}
		// When there is no text component, this is reached right after the wait and the fade is
		// skipped.
		ViewManager.Instance.RemoveView(viewID);
		closeMessageCoroutine = null;
		lastWarning = null;
	}

	public override void TransitionIn(ViewTransitionComplete onInComplete)
	{
		base.TransitionIn(onInComplete);
	}

	public static void ShowGameWarningMessage(string message, bool showInRed = false)
	{
		GameWarningMessageObject gameWarningMessageObject = new GameWarningMessageObject
		{
			message = message,
			isWarning = showInRed
		};
		ViewManager.Instance.AddView(-1367863870, gameWarningMessageObject);
	}
}
