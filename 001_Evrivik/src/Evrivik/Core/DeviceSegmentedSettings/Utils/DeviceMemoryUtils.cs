using UnityEngine;

namespace Evrivik.Core.DeviceSegmentedSettings.Utils
{
    /// <summary>
    /// The device's memory, in the unit of the segment definitions' memory bounds (megabytes).
    /// </summary>
    public static class DeviceMemoryUtils
    {
        public static uint GetTotalMemory()
        {
            int systemMemory = SystemInfo.systemMemorySize;
            return systemMemory > 0 ? (uint)systemMemory : 0u;
        }
    }
}
