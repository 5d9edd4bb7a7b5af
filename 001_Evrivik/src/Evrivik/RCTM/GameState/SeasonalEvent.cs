/*
 * Two commands: EnableSeasonal is 0 and DisableSeasonal is 1.
 */
namespace Evrivik.RCTM.GameState
{
	public enum SeasonalEvent
	{
		EnableSeasonal,
		DisableSeasonal
	}
}
