/*
 * Two boolean options; a default-constructed instance leaves both of them false.
 */
namespace Evrivik.RCTM.GameState
{
	public struct CheckParkEntitiesConnectionsEventParameter
	{
		public bool forceRecalculatePath;
		public bool updateCombinedGroundMesh;
	}
}
