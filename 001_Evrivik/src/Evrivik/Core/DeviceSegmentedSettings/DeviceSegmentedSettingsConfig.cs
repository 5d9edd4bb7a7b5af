/*
 * Defines device segments (memory range, maximum Android and iOS versions, supported GPU sets),
 * plus a default settings block and per-segment settings that hold named bool, int, float and
 * string properties. SegmentedSettingsConfig is a ScriptableObject asset holding all three, and it
 * can be written to or read back from JSON as a whole through JsonUtility. SegmentSettings lookups
 * never throw on a missing key: they log an error and return the type's fallback value.
 */
using Evrivik.RCTM.Debugging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.Core.DeviceSegmentedSettings
{
	/// <summary>
	/// Marked Serializable so Unity can store it in the config asset's list and JsonUtility can
	/// include it in the JSON.
	/// </summary>
	[Serializable]
	public class SegmentDefinition
	{
		[SerializeField] private string       name;
		[SerializeField] private uint         minMemory;
		[SerializeField] private uint         maxMemory;
		/// <summary>
		/// The version and GPU fields default to the Any member when the asset sets no value.
		/// </summary>
		[SerializeField] private AndroidAPIVersion maxAndroidVersion = AndroidAPIVersion.Any;
		[SerializeField] private iOSVersion        maxIOSVersion = iOSVersion.Any;
		
		[SerializeField] private AndroidGPUVersion supportedAndroidGPUs = AndroidGPUVersion.Any;
		[SerializeField] private iOSGPUVersion     supportedIOSGPUs = iOSGPUVersion.Any;

        public string Name => name;
		public AndroidAPIVersion AndroidVersion => maxAndroidVersion;
		public iOSVersion IOSVersion => maxIOSVersion;
		public uint MinMemory => minMemory;
		public uint MaxMemory => maxMemory;
		public AndroidGPUVersion SupportedAndroidGPUs => supportedAndroidGPUs;
		public iOSGPUVersion SupportedIOSGPUs => supportedIOSGPUs;
	}

	public class SegmentedSettingsConfig : ScriptableObject
	{
		[SerializeField] private List<SegmentDefinition> segmentDefinitions;
		[SerializeField] private SegmentSettings         defaultSettings;
		[SerializeField] private List<SegmentSettings>   segmentSettings;

		public IEnumerable<SegmentDefinition> SegmentDefinitions => segmentDefinitions;
		public SegmentSettings   DefaultSettings    => defaultSettings;
		public IEnumerable<SegmentSettings> DefinitionSettings => segmentSettings;

		/// <summary>
		/// JsonUtility serializes the private SerializeField fields, so the definitions, the
		/// default settings and the segment settings all appear in the output.
		/// </summary>
		public string ToJSON()
		{
			return JsonUtility.ToJson(this);
		}

		/// <summary>
		/// Overwrites this existing instance rather than creating a new one, because
		/// JsonUtility.FromJson cannot build a ScriptableObject; fields absent from the JSON keep
		/// their current values.
		/// </summary>
		public void FromJSON(string JSON)
		{
			JsonUtility.FromJsonOverwrite(JSON, this);
		}
	}

	[Serializable]
	public class SegmentSettings
	{
        [SerializeField] private string                 segmentName;
        [SerializeField] private BoolPropertiesDictionary boolProperties;
        [SerializeField] private IntPropertiesDictionary  intProperties;
        [SerializeField] private FloatPropertiesDictionary floatProperties;
        [SerializeField] private StringPropertiesDictionary stringProperties;

        public string SegmentName => segmentName;

        public BoolPropertiesDictionary      BoolProperties     => boolProperties;
        public IntPropertiesDictionary       IntProperties      => intProperties;
        public FloatPropertiesDictionary     FloatProperties    => floatProperties;
        public StringPropertiesDictionary    StringProperties   => stringProperties;
        
		/// <summary>
		/// The lookup checks with ContainsKey before using the indexer, so an unknown ID logs an
		/// error and yields false instead of throwing KeyNotFoundException.
		/// </summary>
		public bool      GetBoolProperty(string    propertyID)
		{
			if (BoolProperties.ContainsKey(propertyID))
			{
				return BoolProperties[propertyID];
			}

			DebugTools.LogError("[SegmentSettings] - Failed to find property with ID: {0}, returning false", propertyID);
			return false;
		}

		/// <summary>
		/// Same lookup pattern, with 0 as the fallback for a missing ID.
		/// </summary>
		public int GetIntProperty(string propertyID)
		{
			if (IntProperties.ContainsKey(propertyID))
			{
				return IntProperties[propertyID];
			}

			DebugTools.LogError("[SegmentSettings] - Failed to find property with ID: {0}, returning 0", propertyID);
			return 0;
		}

		public float GetFloatProperty(string propertyID)
		{
			if (FloatProperties.ContainsKey(propertyID))
			{
				return FloatProperties[propertyID];
			}

			DebugTools.LogError("[SegmentSettings] - Failed to find property with ID: {0}, returning 0.0f", propertyID);
			return 0.0f;
		}

		/// <summary>
		/// Same lookup pattern, with string.Empty as the fallback.
		/// </summary>
		public string GetStringProperty(string propertyID)
		{
			if (StringProperties.ContainsKey(propertyID))
			{
				return StringProperties[propertyID];
			}

			DebugTools.LogError("[SegmentSettings] - Failed to find property with ID: {0}, returning empty string", propertyID);
			return string.Empty;
		}
	}
}
