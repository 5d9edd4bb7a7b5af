using UnityEngine;
using UnityEngine.Profiling;

namespace Unity.Performance
{
    /// <summary> Implementation of Data Source using Unity SDK Data sources.
    /// This implementation can be extended and customised by clients creating their own concrete data sources. </summary>
    public class DefaultDataSource : IDataSource
    {
        public float unscaledDeltaTimeSeconds => Time.unscaledDeltaTime;

        public float realtimeSinceStartup => Time.realtimeSinceStartup;

        public int frameCount => Time.frameCount;

        public uint memoryAllocated => Profiler.GetTotalAllocatedMemory();
    }

    internal class DefaultProfilerControl : IProfilerControl
    {
       public bool supported  => Profiler.supported;
        /// <summary>
        /// Reports false whenever the profiler is unsupported, whatever Profiler.enabled says.
        /// </summary>
        public bool recording => supported && Profiler.enabled;

        public void StartRecording(string filePath)
        {
            // Log file and binary logging are set before enabling, so capture goes to this file
            // from the first recorded frame.
            Profiler.logFile = filePath;
            Profiler.enableBinaryLog = true;
            Profiler.enabled = true;
        }

        public void StopRecording()
        {
            Profiler.enabled = false;
        }
    }

}
