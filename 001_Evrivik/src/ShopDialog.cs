/// <summary>
/// The purchase confirmation of a shop article: a game dialog that knows the shop button it
/// confirms.
/// </summary>
public class ShopDialog : GameDialog
{
	public ShopButton shopButton;

	private bool hidePrice;

	public ShopDialog(string message, ShopButton shopButton) : base(message)
	{
		this.shopButton = shopButton;
	}

	/// <summary>
	/// True shows the dialog without cost and currency icons.
	/// </summary>
	public bool shouldHidePrice
	{
		get { return hidePrice; }
		set
		{
			hidePrice = value;
			if (value)
			{
				cost = null;
				coinIconEnabled = false;
				ticketIconEnabled = false;
			}
		}
	}
}
