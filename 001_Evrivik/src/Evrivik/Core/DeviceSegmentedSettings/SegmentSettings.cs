/*
 * Declares four closed, non-generic subclasses of SerializableDictionary. Each is keyed by string,
 * holds bool, int, float or string values, and is marked System.Serializable.
 */
using UnityEngine;

namespace Evrivik.Core.DeviceSegmentedSettings
{
    [System.Serializable]
    public class BoolPropertiesDictionary : SerializableDictionary<string, bool>
    {
    }

    [System.Serializable]
    public class IntPropertiesDictionary : SerializableDictionary<string, int>
    {
    }

    [System.Serializable]
    public class FloatPropertiesDictionary : SerializableDictionary<string, float>
    {
    }

    [System.Serializable]
    public class StringPropertiesDictionary : SerializableDictionary<string, string>
    {
    }
}
