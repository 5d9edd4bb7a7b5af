using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Coverage
{
	/// <summary>
	/// Which path tiles each service and attraction of the park covers. Every covering entity keeps
	/// the blocks of its range; the path tiles among them are kept by type, tile and covering
	/// entities. Coverage of a type is the share of walkable path tiles it covers.
	/// </summary>
	public class CoverageSystem
	{
		public enum CoverageType
		{
			None,
			Janitor,
			SecurityGuard,
			Infobooth,
			Maintenance,
			Collector,
			GiftTreeProp,
			Entertainer,
			Bathroom,
			Restos,
			FoodCourt,
			Shops,
			JuniorRides,
			FamilyRides,
			AllFlatRidesAndCoasters
		}

		private static CoverageSystem instance;

		public static CoverageSystem Instance()
		{
			if (instance == null)
			{
				instance = new CoverageSystem();
			}
			return instance;
		}

		public static void Destroy()
		{
			instance = null;
		}

		/// <summary>
		/// Set while UpdateParkEntityCoverage runs.
		/// </summary>
		public bool isCoverageUpdating;

		// Type -> path tile -> entities covering it.
		private readonly Dictionary<CoverageType, Dictionary<Point, List<ParkEntity>>> pathTilesByType = new Dictionary<CoverageType, Dictionary<Point, List<ParkEntity>>>();
		// Type -> entity -> every block of its range (paths or not), so that terraforming can update.
		private readonly Dictionary<CoverageType, Dictionary<ParkEntity, HashSet<Point>>> rangeByType = new Dictionary<CoverageType, Dictionary<ParkEntity, HashSet<Point>>>();
		// Path tiles covered by thrill flat rides and coasters.
		private readonly Dictionary<Point, List<ParkEntity>> thrillAndCoasterTiles = new Dictionary<Point, List<ParkEntity>>();
		private readonly Dictionary<ParkEntity, HashSet<Point>> thrillAndCoasterRanges = new Dictionary<ParkEntity, HashSet<Point>>();
		// Share of covered tiles, computed on demand and dropped by SetCoverageDirty.
		private readonly Dictionary<CoverageType, float> coverageCache = new Dictionary<CoverageType, float>();
		private float thrillAndCoasterCache = -1f;
		private int loveBirdShopCount;

		private CoverageSystem()
		{
			foreach (CoverageType type in Enum.GetValues(typeof(CoverageType)))
			{
				pathTilesByType[type] = new Dictionary<Point, List<ParkEntity>>();
				rangeByType[type] = new Dictionary<ParkEntity, HashSet<Point>>();
			}
		}

		public Dictionary<Point, List<ParkEntity>> JanitorByPathTile
		{
			get { return pathTilesByType[CoverageType.Janitor]; }
		}

		public Dictionary<Point, List<ParkEntity>> EntertainerByPathTile
		{
			get { return pathTilesByType[CoverageType.Entertainer]; }
		}

		/// <summary>
		/// The entity covers these blocks for the type; its earlier blocks for the type stay covered.
		/// </summary>
		public void AddCoverageForType(CoverageType type, List<WorldBlock> blocks, ParkEntity parkEntity)
		{
			if (type == CoverageType.None || blocks == null || parkEntity == null)
			{
				return;
			}
			AddCoverage(pathTilesByType[type], rangeByType[type], blocks, parkEntity);
			SetCoverageDirty();
		}

		/// <summary>
		/// The entity no longer covers these blocks for the type.
		/// </summary>
		public void RemoveCoverageForType(CoverageType type, List<WorldBlock> blocks, ParkEntity parkEntity)
		{
			if (type == CoverageType.None || blocks == null || parkEntity == null)
			{
				return;
			}
			HashSet<Point> range;
			rangeByType[type].TryGetValue(parkEntity, out range);
			for (int i = 0, count = blocks.Count; i < count; i++)
			{
				if (blocks[i] == null)
				{
					continue;
				}
				Point index = blocks[i].index;
				if (range != null)
				{
					range.Remove(index);
				}
				RemoveFromTile(pathTilesByType[type], index, parkEntity);
			}
			if (range != null && range.Count == 0)
			{
				rangeByType[type].Remove(parkEntity);
			}
			SetCoverageDirty();
		}

		/// <summary>
		/// Removes all the coverage the entity gives, of every type.
		/// </summary>
		public void RemoveParkEntityCoverage(ParkEntity parkEntity)
		{
			foreach (CoverageType type in Enum.GetValues(typeof(CoverageType)))
			{
				RemoveEntity(pathTilesByType[type], rangeByType[type], parkEntity);
			}
			RemoveEntity(thrillAndCoasterTiles, thrillAndCoasterRanges, parkEntity);
			SetCoverageDirty();
		}

		public bool IsWorldBlockCoveredForType(CoverageType type, Point index)
		{
			List<ParkEntity> entities;
			return pathTilesByType[type].TryGetValue(index, out entities) && entities.Count > 0;
		}

		/// <summary>
		/// Share (0 to 1) of the walkable path tiles that the type covers.
		/// </summary>
		public float GetCoverageForType(CoverageType type)
		{
			float coverage;
			if (!coverageCache.TryGetValue(type, out coverage))
			{
				coverage = Math.Max(0f, ComputeCoverage(pathTilesByType[type]));
				coverageCache[type] = coverage;
			}
			return coverage;
		}

		/// <summary>
		/// Share (0 to 1) of the walkable path tiles that the type covers, or -1 when the park has no
		/// walkable path.
		/// </summary>
		public float GetWorldCoverageForType(CoverageType type)
		{
			return ComputeCoverage(pathTilesByType[type]);
		}

		/// <summary>
		/// Share (0 to 1) of the walkable path tiles covered by thrill flat rides and coasters.
		/// </summary>
		public float GetThrillAndCoasterCoverage()
		{
			if (thrillAndCoasterCache < 0f)
			{
				thrillAndCoasterCache = Math.Max(0f, ComputeCoverage(thrillAndCoasterTiles));
			}
			return thrillAndCoasterCache;
		}

		public void SetCoverageDirty()
		{
			coverageCache.Clear();
			thrillAndCoasterCache = -1f;
		}

		/// <summary>
		/// New paths get the coverage of every entity whose range holds them; removed paths lose all.
		/// </summary>
		public void UpdateCoverageOnTerraforming(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths)
		{
			if (removedPaths != null)
			{
				for (int i = 0, count = removedPaths.Count; i < count; i++)
				{
					Point index = removedPaths[i].index;
					foreach (Dictionary<Point, List<ParkEntity>> tiles in pathTilesByType.Values)
					{
						tiles.Remove(index);
					}
					thrillAndCoasterTiles.Remove(index);
				}
			}
			if (addedPaths != null)
			{
				for (int i = 0, count = addedPaths.Count; i < count; i++)
				{
					Point index = addedPaths[i].index;
					foreach (CoverageType type in Enum.GetValues(typeof(CoverageType)))
					{
						AddTileFromRanges(pathTilesByType[type], rangeByType[type], index);
					}
					AddTileFromRanges(thrillAndCoasterTiles, thrillAndCoasterRanges, index);
				}
			}
			SetCoverageDirty();
		}

		/// <summary>
		/// Coverage of an attraction (ride, coaster, shop, restaurant, bathroom): its old coverage is
		/// dropped, and while it is connected to the entrance it covers the blocks of its range at its
		/// current position (its own range, else how far peeps know the park).
		/// </summary>
		public IEnumerator UpdateParkEntityCoverage(ParkEntity parkEntity, Point? beforeEditGridPosition, ParkConstants.RotationAngleMultiplier beforeEditRotation, Action callback)
		{
			isCoverageUpdating = true;
			RemoveParkEntityCoverage(parkEntity);
			yield return null;

			BaseParkEntityData data = parkEntity.parkEntityData as BaseParkEntityData;
			World world = ParkManager.currentParkManager != null ? ParkManager.currentParkManager.GetWorld() : null;
			if (data != null && world != null && parkEntity.ConnectedToEntrance)
			{
				int range = SimulationParameters.GetPeepParkKnowledge();
				int ownRange;
				if (data is InfluenceablePEData && ((InfluenceablePEData)data).Range(parkEntity.Level, out ownRange))
				{
					range = ownRange;
				}
				else if (data is RestoData && ((RestoData)data).Range(parkEntity.Level, out ownRange))
				{
					range = ownRange;
				}
				List<WorldBlock> blocks = world.GetWorldBlocks(parkEntity.PositionInGrid, parkEntity.GetCurrentSizing(), range);

				if (data is RestoData)
				{
					AddCoverage(pathTilesByType[CoverageType.Restos], rangeByType[CoverageType.Restos], blocks, parkEntity);
				}
				else if (data is BathroomData)
				{
					AddCoverage(pathTilesByType[CoverageType.Bathroom], rangeByType[CoverageType.Bathroom], blocks, parkEntity);
				}
				else if (data is ShopData)
				{
					AddCoverage(pathTilesByType[CoverageType.Shops], rangeByType[CoverageType.Shops], blocks, parkEntity);
				}
				else if (data.cardFamily == CardFamilyEnum.Flat || data.cardFamily == CardFamilyEnum.BYO)
				{
					AddCoverage(pathTilesByType[CoverageType.AllFlatRidesAndCoasters], rangeByType[CoverageType.AllFlatRidesAndCoasters], blocks, parkEntity);
					if (data.cardFamily == CardFamilyEnum.BYO || data.filter == FilterEnum.Thrill)
					{
						AddCoverage(thrillAndCoasterTiles, thrillAndCoasterRanges, blocks, parkEntity);
					}
					else if (data.filter == FilterEnum.Junior)
					{
						AddCoverage(pathTilesByType[CoverageType.JuniorRides], rangeByType[CoverageType.JuniorRides], blocks, parkEntity);
					}
					else if (data.filter == FilterEnum.Family)
					{
						AddCoverage(pathTilesByType[CoverageType.FamilyRides], rangeByType[CoverageType.FamilyRides], blocks, parkEntity);
					}
				}
			}
			SetCoverageDirty();
			isCoverageUpdating = false;
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// The path tiles that other entities of the same service cover (the type this entity gives,
		/// None when it gives none).
		/// </summary>
		public List<Point> GetPathTilesCoveredByServiceExceptParkEntityOwnCoverage(ParkEntity parkEntity, out CoverageType coverageType)
		{
			coverageType = CoverageType.None;
			foreach (KeyValuePair<CoverageType, Dictionary<ParkEntity, HashSet<Point>>> pair in rangeByType)
			{
				if (pair.Key != CoverageType.None && pair.Value.ContainsKey(parkEntity))
				{
					coverageType = pair.Key;
					break;
				}
			}
			List<Point> result = new List<Point>();
			if (coverageType == CoverageType.None)
			{
				return result;
			}
			foreach (KeyValuePair<Point, List<ParkEntity>> tile in pathTilesByType[coverageType])
			{
				List<ParkEntity> entities = tile.Value;
				if (entities.Count > 1 || (entities.Count == 1 && entities[0] != parkEntity))
				{
					result.Add(tile.Key);
				}
			}
			return result;
		}

		public void AddToLoveBirdShopCount()
		{
			loveBirdShopCount++;
		}

		public void RemoveFromLoveBirdShopCount()
		{
			if (loveBirdShopCount > 0)
			{
				loveBirdShopCount--;
			}
		}

		public int GetLoveBirdShopCount()
		{
			return loveBirdShopCount;
		}

		/// <summary>
		/// Forgets all coverage (a new park is loaded).
		/// </summary>
		public void ResetAll()
		{
			foreach (CoverageType type in Enum.GetValues(typeof(CoverageType)))
			{
				pathTilesByType[type].Clear();
				rangeByType[type].Clear();
			}
			thrillAndCoasterTiles.Clear();
			thrillAndCoasterRanges.Clear();
			loveBirdShopCount = 0;
			isCoverageUpdating = false;
			SetCoverageDirty();
		}

		private static void AddCoverage(Dictionary<Point, List<ParkEntity>> tiles, Dictionary<ParkEntity, HashSet<Point>> ranges, List<WorldBlock> blocks, ParkEntity parkEntity)
		{
			HashSet<Point> range;
			if (!ranges.TryGetValue(parkEntity, out range))
			{
				range = new HashSet<Point>();
				ranges[parkEntity] = range;
			}
			for (int i = 0, count = blocks.Count; i < count; i++)
			{
				WorldBlock block = blocks[i];
				if (block == null)
				{
					continue;
				}
				range.Add(block.index);
				if (block.IsUsingPathTexture())
				{
					List<ParkEntity> entities;
					if (!tiles.TryGetValue(block.index, out entities))
					{
						entities = new List<ParkEntity>();
						tiles[block.index] = entities;
					}
					if (!entities.Contains(parkEntity))
					{
						entities.Add(parkEntity);
					}
				}
			}
		}

		private static void RemoveFromTile(Dictionary<Point, List<ParkEntity>> tiles, Point index, ParkEntity parkEntity)
		{
			List<ParkEntity> entities;
			if (tiles.TryGetValue(index, out entities))
			{
				entities.Remove(parkEntity);
				if (entities.Count == 0)
				{
					tiles.Remove(index);
				}
			}
		}

		private static void RemoveEntity(Dictionary<Point, List<ParkEntity>> tiles, Dictionary<ParkEntity, HashSet<Point>> ranges, ParkEntity parkEntity)
		{
			HashSet<Point> range;
			if (ranges.TryGetValue(parkEntity, out range))
			{
				foreach (Point index in range)
				{
					RemoveFromTile(tiles, index, parkEntity);
				}
				ranges.Remove(parkEntity);
			}
		}

		private static void AddTileFromRanges(Dictionary<Point, List<ParkEntity>> tiles, Dictionary<ParkEntity, HashSet<Point>> ranges, Point index)
		{
			foreach (KeyValuePair<ParkEntity, HashSet<Point>> pair in ranges)
			{
				if (pair.Value.Contains(index))
				{
					List<ParkEntity> entities;
					if (!tiles.TryGetValue(index, out entities))
					{
						entities = new List<ParkEntity>();
						tiles[index] = entities;
					}
					if (!entities.Contains(pair.Key))
					{
						entities.Add(pair.Key);
					}
				}
			}
		}

		/// <summary>
		/// Covered share of the walkable path tiles, -1 with no walkable path.
		/// </summary>
		private static float ComputeCoverage(Dictionary<Point, List<ParkEntity>> tiles)
		{
			World world = ParkManager.currentParkManager != null ? ParkManager.currentParkManager.GetWorld() : null;
			if (world == null)
			{
				return -1f;
			}
			List<WorldBlock> paths = world.GetPathFindingBlocksAsList();
			if (paths == null || paths.Count == 0)
			{
				return -1f;
			}
			int covered = 0;
			for (int i = 0, count = paths.Count; i < count; i++)
			{
				List<ParkEntity> entities;
				if (tiles.TryGetValue(paths[i].index, out entities) && entities.Count > 0)
				{
					covered++;
				}
			}
			return covered / (float)paths.Count;
		}
	}
}
