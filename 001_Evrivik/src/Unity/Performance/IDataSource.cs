namespace Unity.Performance
{
    /// <summary>
    /// Where the performance figures are read from (DefaultDataSource); the game reads none through the interface.
    /// </summary>
    public interface IDataSource
    {
    }

    /// <summary>
    /// A profiler capture control (DefaultProfilerControl); the game calls none through the interface.
    /// </summary>
    public interface IProfilerControl
    {
    }
}
