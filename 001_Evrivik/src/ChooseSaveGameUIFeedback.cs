using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Views;

/// <summary>
/// Components for feedback for a Save game selection. 
/// </summary>
public class ChooseSaveGameUIFeedback : MonoBehaviour
{
	/// <summary>
	/// Level in the savegame.
	/// </summary>
	[SerializeField] private Text savegameLevelText = null;

	/// <summary>
	/// Park value in the savegame.
	/// </summary>
	[SerializeField] private Text savegameParkValueText = null;

	/// <summary>
	/// Coins in the savegame.
	/// </summary>
	[SerializeField] private Text savegameCoinsText = null;

	/// <summary>
	/// Tickets in the savegame.
	/// </summary>
	[SerializeField] private Text savegameTicketsText = null;

	/// <summary>
	/// Create a new park or continue? 
	/// </summary>
	[SerializeField] private Text savegameTitleType = null;

	/// <summary>
	/// Last played text.
	/// </summary>
	[SerializeField] private Text savegameLastPlayed = null;

	/// <summary>
	/// PlayFab ID text, hidden when the feedback is set.
	/// </summary>
	[SerializeField] private Text savegamePlayfabID = null;

	/// <summary>
	/// The four stat Text fields must be assigned, or this throws. Only the PlayFab ID text is
	/// optional.
	/// </summary>
	public void SetTextFeedback(ChooseSaveGameData data)
	{
		savegameLevelText.text = data.savegameLevelText;
		savegameParkValueText.text = data.savegameParkValueText;
		savegameCoinsText.text = data.savegameCoinsText;
		savegameTicketsText.text = data.savegameTicketsText;

		if (savegamePlayfabID != null)
		{
			// Only the Text component is disabled; its GameObject stays active.
			savegamePlayfabID.enabled = false;
		}
	}

	/// <summary>
	/// Set the title of the view, can be used if eldest or newest selected
	/// </summary>
	/// <param name="title"> The title to set to. </param>
	public void SetTitleText(string title)
	{
		// A null or empty title keeps whatever text is already shown rather than blanking it.
		if (title != null && title.Length > 0)
		{
			savegameTitleType.text = title;
		}
	}

	/// <summary>
	/// Set the last played date
	/// </summary>
	/// <param name="title"> The text to set to. </param>
	public void SetLastPlayedText(string title)
	{
		// A null or empty value leaves the previous last-played text in place.
		if (title != null && title.Length > 0)
		{
			savegameLastPlayed.text = title;
		}
	}
}
