/// <summary>
/// Event names for heart currency and attractiveness changes.
/// </summary>
public enum WalletEvents
{
	HeartCurrencyChanged,
	HeartsAdded,
	OnAttractivenessChanged
}
