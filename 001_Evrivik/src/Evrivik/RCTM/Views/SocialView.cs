namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The social view (friends and leaderboards, see SocialViewFilters); dialogs opened over it,
	/// like AddFriendCodeDialogView, hand the focus back to it when they close.
	/// </summary>
	public class SocialView : BaseView
	{
	}
}
