using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tracks at most one open HUD info bubble. Opening a second one while another is recorded closes
/// the recorded bubble and clears the slot instead of storing the new one.
/// </summary>
public class MainHUDInfoBubblesView : BaseView
{
	private MainHUDBubbleButton currentMainHUDBubbleOpen;

	public MainHUDBubbleButton CurrentMainHUDBubbleOpen {
		get { return currentMainHUDBubbleOpen; }
	}

	public void SetCurrentMainHUDBubbleOpen (MainHUDBubbleButton bubble)
	{
		if (currentMainHUDBubbleOpen != null) {
			ResetCurrentMainHUDBubbleOpen (bubble);
			return;
		}
		currentMainHUDBubbleOpen = bubble;
	}

	public void ResetCurrentMainHUDBubbleOpen (MainHUDBubbleButton bubble)
	{
		if (currentMainHUDBubbleOpen != null && currentMainHUDBubbleOpen != bubble) {
			currentMainHUDBubbleOpen.BubbleButtonPressed (false);
		}
		currentMainHUDBubbleOpen = null;
	}

	public override void UpdateView (object data)
	{
		// A bool payload cancels the open bubble's operations; otherwise all child objects are
		// destroyed.
		if (currentMainHUDBubbleOpen != null && data is bool) {
			currentMainHUDBubbleOpen.CancelOperations ();
		} else if (transform.childCount > 0) {
			foreach (Transform child in transform) {
				Destroy (child.gameObject);
			}
		}
	}
}
