/*
 * Mirrors the GameStatus names but starts at None, so ParkHub is 1 here and 0 there.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum GameContextEnum
	{
		None,
		ParkHub,
		MainPark,
		Scenarios,
		WaterPark
	}
}
