/*
 * Lists the game modes, ParkHub through WaterPark, numbered 0 to 4.
 */
namespace Evrivik.RCTM.GameSystem
{
	public enum GameStatus
	{
		ParkHub,
		MainPark,
		Scenario,
		FriendParkVisit,
		WaterPark
	}
}
