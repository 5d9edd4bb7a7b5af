/*
 * Holds the spawn tuning values that PeepSpawner reads. Field initialisers run first, then the
 * constructor replaces most of them with the main park's PeepGeneration data. Only maxPeepsInPark
 * and basePeepsSimulationAmount keep their defaults of 500 and 100, and debugPeepCountModifier is
 * reset to 0.
 */
using Evrivik.RCTM.Social;
using System;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;

namespace Evrivik.RCTM.Engine.Spawner
{
	[System.Serializable]
	public class SpawnSettings
	{
		public const int DEFAULT_MAX_VISIBLE_PEEPS = 500;
		public int debugPeepCountModifier = 0;
		public float basePeepsGenerationRate = 50f;
		public float generationRatio = 2f;
		public float notInRideFactor = 2f;
		public float maxPeepGenerationRate = 1000f;
		public int maxVisiblePeeps = DEFAULT_MAX_VISIBLE_PEEPS;
		public int maxPeepsInPark = DEFAULT_MAX_VISIBLE_PEEPS;
		public float basePeepsSimulationAmount = 100f;
		public float presimPeepsThreshold = 100f;

		public SpawnSettings()
		{
			// The main-park record is loaded even when a different park is played; PeepSpawner
			// halves its own visible cap in friend parks instead.
			PeepGenerationData peepGenerationData = GameDataManager.GetInstanceFromDatabase<PeepGenerationData>("PeepGeneration", GameStatus.MainPark);

			basePeepsGenerationRate = peepGenerationData.basePeepGeneration;
			generationRatio = peepGenerationData.generationRatio;
			maxPeepGenerationRate = peepGenerationData.maxPeepGeneration;
			maxVisiblePeeps = peepGenerationData.maxVisiblePeeps;
			notInRideFactor = peepGenerationData.notInRideFactor;
			presimPeepsThreshold = peepGenerationData.presimPeepsThreshold;

			debugPeepCountModifier = 0;
		}
	}
}
