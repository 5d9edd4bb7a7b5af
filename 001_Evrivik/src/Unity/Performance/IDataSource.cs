namespace Unity.Performance
{
    /// <summary>
    /// Where the performance figures (frame time, frame count, memory) are read from.
    /// </summary>
    public interface IDataSource
    {
        float unscaledDeltaTimeSeconds { get; }
        float realtimeSinceStartup { get; }
        int frameCount { get; }
        uint memoryAllocated { get; }
    }

    /// <summary>
    /// Starts and stops a profiler capture to a file.
    /// </summary>
    public interface IProfilerControl
    {
        bool supported { get; }
        bool recording { get; }
        void StartRecording(string filePath);
        void StopRecording();
    }
}
