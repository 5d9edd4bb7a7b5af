/*
 * A dialog view that only sets its inherited viewId to a fixed value.
 */
using Copper.Module.ViewManagerSystem;

public class GameOverDialogView : GameDialogView
{
	public GameOverDialogView()
	{
		viewId = -1299714893;
	}
}
