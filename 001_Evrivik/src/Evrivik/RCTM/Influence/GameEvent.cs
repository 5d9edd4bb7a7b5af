/*
 * Defines the influence system's single event id, which is 0, and a struct that carries the
 * affected park entity.
 */
namespace Evrivik.RCTM.Influence
{
    public struct InfluenceSystemEventCommandStruct
    {
        public ParkEntity parkEntity;
    }

    public enum InfluenceSystemEvent
    {
        EntityConnectionToEntranceChangedStatus = 0,
    }
}
