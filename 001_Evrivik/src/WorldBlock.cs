/*
 * Models one park grid cell as a pathfinding node. It tracks the cell's grass or path texture, its
 * occupying park entity, its fence and path type, its lock and editability, and which entities are
 * in sight. Each block keeps references to its eight neighbours and to a ParkTile that renders it;
 * both are set once after construction, and every neighbour, visual or garbage call needs them.
 * Texture and fence changes rebuild bit masks from neighbour state and push them to the ParkTile.
 * They also redraw one ring of neighbours, because those masks read this block. Walkability needs
 * path texture, no entity and node status Open.
 */
using Evrivik.RCTM.Core;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Scenario;
using System.Collections.Generic;
using UnityEngine;
using static ParkConstants;

public class WorldBlock : Evrivik.RCTM.Core.AI.GridNode
{
	/// <summary>
	/// Neighbour slots run clockwise from top-left, so odd indices are orthogonal and even ones
	/// diagonal. Loops that start at TOP_NEIGHBOUR with step 2 visit top, right, bottom and left.
	/// </summary>
	public const int TOP_LEFT_NEIGHBOUR = 0;
	public const int TOP_NEIGHBOUR = 1;
	public const int TOP_RIGHT_NEIGHBOUR = 2;
	public const int RIGHT_NEIGHBOUR = 3;
	public const int BOTTOM_RIGHT_NEIGHBOUR = 4;
	public const int BOTTOM_NEIGHBOUR = 5;
	public const int BOTTOM_LEFT_NEIGHBOUR = 6;
	public const int LEFT_NEIGHBOUR = 7;
	public const int NUMBER_OF_NEIGHBOURS = 8;
	/// <summary>
	/// Centre column used by the entrance checks, set to half the level width.
	/// </summary>
	private int middleTile;

	private WorldBlock[] neighbours;
	private ParkTile parkTile;
	private bool connectedToEntrance = false;

	/// <summary>
	/// Per-tile editing state. Locked tiles ignore most mutators, and non-editable tiles, such as
	/// entrance tiles, reject SetEntity and grass placement.
	/// </summary>
	private struct TileInformation
	{
		public ParkEntity parkEntity;
		public bool isLocked;
		public TileTextureType tileTextureType;
		public bool isUserEditable;
		public int fenceTypeID;
		public int pathTypeID;
	}

	private TileInformation tileInfo;

	/// <summary>
	/// Entities grouped by card type, each list holding an entity at most once.
	/// </summary>
	public Dictionary<CardTypeEnum, List<ParkEntity>> entitiesInSightByType = new Dictionary<CardTypeEnum, List<ParkEntity>>();

	public WorldBlock(Point position, Point dimension, Point index) : base(position, dimension, index) 
	{
		tileInfo.parkEntity = null;
		tileInfo.tileTextureType = TileTextureType.Grass;
		tileInfo.isUserEditable = true;
		tileInfo.isLocked = false;
		tileInfo.fenceTypeID = Fence.NO_FENCE;
		tileInfo.pathTypeID = 1;
		if(middleTile == 0)
        {
			middleTile = ScenarioManager.Instance.GetLevelWidth() / 2;
		}
		// Entrance tiles become open, non-editable path. ForceAsPath passes updateUVs false
		// because parkTile and neighbours are not assigned yet, and a redraw would dereference
		// them.
		if (this.IsParkEntranceTile())
			ForceAsPath();
	}

	public bool ConnectedToEntrance
	{
		get
        {
			return this.connectedToEntrance;
        }
		set
        {
			this.connectedToEntrance = value;
        }

	}

	public ParkEntity ParkEntity { get { return this.tileInfo.parkEntity; } }

	public RotationAngleMultiplier ParkTileOrientation { get { return this.parkTile.Orientation; } }

	public TileTypeForPathProp ParkTileTypeForPathProp { get { return this.parkTile.TileTypeForPathProp; } }

	/// <summary>
	/// Locked or non-editable tiles keep their entity. The texture is written directly, bypassing
	/// SetTileTextureType, so pathTypeID and the visuals are not refreshed here. The node becomes
	/// Blocked, so the tile stops being walkable.
	/// </summary>
	public void SetEntity(ParkEntity parkEntity)
	{
		if (!this.IsUserEditable())
			return;

		this.tileInfo.parkEntity = parkEntity;
		if (parkEntity.parkEntityData is BaseParkEntityData data && data.HasPathTextureBase())
		{
			this.tileInfo.tileTextureType = TileTextureType.Path;
		}
		else
		{
			this.tileInfo.tileTextureType = TileTextureType.Grass;
		}

		this.status = Evrivik.RCTM.Core.AI.Node.NodeStatus.Blocked;
	}

	public bool IsUserEditable()
    {
		return tileInfo.isUserEditable && !tileInfo.isLocked;
	}

	/// <summary>
	/// Only orthogonal neighbours are checked, in the order top, left, right, bottom; null slots
	/// mark the grid edge.
	/// </summary>
	public List<WorldBlock> GetWalkableNeighbours()
    {
		List<WorldBlock> walkableNeighbours = new List<WorldBlock>();
		if (this.neighbours[TOP_NEIGHBOUR] != null && this.neighbours[TOP_NEIGHBOUR].IsWalkablePath())
			walkableNeighbours.Add(this.neighbours[TOP_NEIGHBOUR]);
		if (this.neighbours[LEFT_NEIGHBOUR] != null && this.neighbours[LEFT_NEIGHBOUR].IsWalkablePath())
			walkableNeighbours.Add(this.neighbours[LEFT_NEIGHBOUR]);
		if (this.neighbours[RIGHT_NEIGHBOUR] != null && this.neighbours[RIGHT_NEIGHBOUR].IsWalkablePath())
			walkableNeighbours.Add(this.neighbours[RIGHT_NEIGHBOUR]);
		if (this.neighbours[BOTTOM_NEIGHBOUR] != null && this.neighbours[BOTTOM_NEIGHBOUR].IsWalkablePath())
			walkableNeighbours.Add(this.neighbours[BOTTOM_NEIGHBOUR]);
		return walkableNeighbours;
    }

	/// <summary>
	/// Works only once: a second call returns false and keeps the first array. The array reference
	/// is stored and must have NUMBER_OF_NEIGHBOURS slots indexed by the constants above.
	/// </summary>
	public bool SetNeighbours(WorldBlock[] neighbours)
	{
		if (this.neighbours != null)
			return false;

		this.neighbours = neighbours;
		return true;
	}

	/// <summary>
	/// Checks top, right, bottom, left in that order.
	/// </summary>
	public WorldBlock GetFirstWalkableNeighbour()
    {
		for (int i = TOP_NEIGHBOUR; i < 8; i+=2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].IsWalkablePath())
				return this.neighbours[i];
		}

		return null;
    }

	/// <summary>
	/// Uses the same order, but the neighbour must also have been flagged ConnectedToEntrance.
	/// </summary>
	public WorldBlock GetFirstWalkableNeighbourConnected()
    {
		for (int i = TOP_NEIGHBOUR; i < 8; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].IsWalkablePath()
				&& this.neighbours[i].ConnectedToEntrance)
				return this.neighbours[i];
		}

		return null;
	}

	public WorldBlock GetFirstEmptyNeighbour(bool includeDiagonal = true)
	{

		// With diagonals the scan covers indices 1 through 7 one by one; without them it covers
		// only the four orthogonal slots.
		int stepCount = includeDiagonal ? 1 : 2;

		for (int i = TOP_NEIGHBOUR; i < 8; i += stepCount)
		{
			if (this.neighbours[i] != null && this.neighbours[i].ParkEntity == null)
				return this.neighbours[i];
		}

		return null;
	}

	/// <summary>
	/// Works only once, like SetNeighbours; all visual and garbage calls depend on this reference.
	/// </summary>
	public bool SetParkTileReference(ParkTile parkTile)
	{
		if (this.parkTile != null)
			return false;

		this.parkTile = parkTile;
		return true;
	}

	/// <summary>
	/// Builds an 8-bit mask from index 0 in bit 7 down to index 7 in bit 0, or returns -1 on
	/// non-path tiles. The shift follows each of the first seven checks, so the last check is added
	/// unshifted; e.g. if only top (1) and left (7) connect, the result is 64 + 1 = 65.
	/// </summary>
	public int CalculatePathPattern()
	{
		if (!IsUsingPathTexture())
			return -1;

		int curTile = 0;
		for (int i = 0; i < this.neighbours.Length - 1; i++)
		{
			if (this.ShouldConnectPath(i))
				curTile++;

			curTile <<= 1;
		}

		if (this.ShouldConnectPath(this.neighbours.Length - 1))
			curTile++;

		return curTile;
	}

	public WorldBlock GetWorldBlockAtConnection(string name)
    {
		return (WorldBlock)GetNeighborAtConnection(name);
	}

	public TileTextureType GetTileTextureType()
	{
		return tileInfo.tileTextureType;
	}

	/// <summary>
	/// Locked tiles stay untouched. An unchanged texture returns early, except that a path may be
	/// re-applied with a different path type. Grass always resets the path type to 1. With
	/// updateUVs, this tile and then all eight neighbours are redrawn, since their path masks read
	/// this tile's texture.
	/// </summary>
	public void SetTileTextureType(TileTextureType tileTextureType, bool updateUVs = true, int pathTypeID = 1)
    {
		if (this.tileInfo.isLocked)
			return;

		if ((tileTextureType != TileTextureType.Path && this.tileInfo.tileTextureType == tileTextureType) ||
			(tileTextureType == TileTextureType.Path && this.tileInfo.tileTextureType == tileTextureType && tileInfo.pathTypeID == pathTypeID))
			return;

		this.tileInfo.tileTextureType = tileTextureType;

		if (tileTextureType == TileTextureType.Grass)
			SetPathTypeID(1);
		else
			SetPathTypeID(pathTypeID);

		if (updateUVs)
        {
			UpdateParkTile();
			UpdateNeighbours();
		}
    }

	/// <summary>
	/// Texture types other than grass and path draw nothing here.
	/// </summary>
	public void UpdateParkTile(bool updateNeighbours = false)
    {
		if (tileInfo.isLocked)
			return;

		if (tileInfo.tileTextureType == TileTextureType.Grass)
			parkTile.ApplyGrassUV();
		else if (tileInfo.tileTextureType == TileTextureType.Path)
			parkTile.ApplyPathUV(CalculatePathPattern(), this.ParkEntity, this.GetPathID());


		if (updateNeighbours)
			UpdateNeighbours();
	}
	
	/// <summary>
	/// Neighbours redraw without touching their own neighbours, so the update stops after one ring.
	/// </summary>
	private void UpdateNeighbours()
    {
		for (int i = 0; i < neighbours.Length; i++)
		{
			if (neighbours[i] != null)
				neighbours[i].UpdateParkTile();
		}
	}

	public bool HasParkEntity() { return this.tileInfo.parkEntity != null; }

	public bool IsUsingPathTexture() { return this.tileInfo.tileTextureType == TileTextureType.Path; }

	public bool IsUsingGrassTexture() { return this.tileInfo.tileTextureType == TileTextureType.Grass; }

	/// <summary>
	/// SetEntity, SetAsGrass and SetAsUnderbuildingPath all set Blocked, so they make the tile
	/// unwalkable.
	/// </summary>
	public bool IsWalkablePath() { return this.tileInfo.tileTextureType == TileTextureType.Path && !this.HasParkEntity() && status == NodeStatus.Open; }

	/// <summary>
	/// An existing path that is Blocked, e.g. one set by SetAsUnderbuildingPath, is not reopened.
	/// </summary>
	public void SetAsPath(int pathTypeID = 1)
    {
		if (this.tileInfo.isLocked)
			return;

		if (this.tileInfo.tileTextureType == TileTextureType.Path && status == NodeStatus.Blocked)
			return;

		status = NodeStatus.Open;
		this.SetTileTextureType(TileTextureType.Path, true, pathTypeID);
	}

	private void ForceAsPath()
    {
		if (this.tileInfo.isLocked)
			return;

		status = NodeStatus.Open;
		this.SetTileTextureType(TileTextureType.Path, false);
		tileInfo.isUserEditable = false;
	}

	public void SetAsUnderbuildingPath()
    {
		// The status changes even on a locked tile, where the following texture change is ignored;
		// SetAsGrass behaves the same way.
		this.status = NodeStatus.Blocked;
		this.SetTileTextureType(TileTextureType.Path);
	}

	public void SetAsGrass()
    {
		this.status = NodeStatus.Blocked;
		this.SetTileTextureType(TileTextureType.Grass);
	}

	/// <summary>
	/// Clears only the entity and the texture; status, path type, fence and visuals are left as
	/// they are.
	/// </summary>
	public void Reset()
    {
		this.tileInfo.parkEntity = null;
		this.tileInfo.tileTextureType = TileTextureType.Grass;
	}

	/// <summary>
	/// Decides one bit of the path mask. When the neighbour is a path, the net effect is that an
	/// empty tile always connects, while an occupied tile connects only if the neighbour holds the
	/// same entity.
	/// </summary>
	private bool ShouldConnectPath(int neighbourIndex)
    {
		if (this.tileInfo.isLocked)
			return false;

		WorldBlock neighbour = this.neighbours[neighbourIndex];
		if (neighbour != null)
        {
			if (neighbour.IsUsingPathTexture())
			{
				if (this.ParkEntity == null)
				{
					bool willConnectToPath = false;
					for (int i = 0; i < this.neighbours.Length; i++)
					{
						if (this.neighbours[i] != null && this.neighbours[i].ParkEntity != null)
						{
							willConnectToPath = true;
							break;
						}
					}

					if (!willConnectToPath)
						return true;
				}

				if (this.ParkEntity != null)
				{
					if (this.ParkEntity != neighbour.ParkEntity)
					{
						return false;
					}
					else
						return true;
				}
				return true;
			}
			
			// For a non-path neighbour of an empty tile, only a diagonal connects, and only when
			// both orthogonal slots flanking it hold entities; e.g. index 2 checks top and right.
			if (this.ParkEntity == null)
            {
				int index1 = -1;
				int index2 = -1;

				switch (neighbourIndex)
				{
					case 0:
						index1 = TOP_NEIGHBOUR;
						index2 = LEFT_NEIGHBOUR;
						break;

					case 2:
						index1 = TOP_NEIGHBOUR;
						index2 = RIGHT_NEIGHBOUR;
						break;

					case 4:
						index1 = BOTTOM_NEIGHBOUR;
						index2 = RIGHT_NEIGHBOUR;
						break;

					case 6:
						index1 = BOTTOM_NEIGHBOUR;
						index2 = LEFT_NEIGHBOUR;
						break;
					default:
						return false;
				}

				if (this.neighbours[index1].ParkEntity != null && this.neighbours[index2].ParkEntity != null)
					return true;
			}
		}
		else if (this.index.y == 0)
		{
			// A missing neighbour on row 0 lies below the entrance. With middleTile 10, tiles
			// 8..11 connect down and to both lower diagonals, x 12 connects down and bottom-left,
			// and x 7 connects down and bottom-right.
			switch (neighbourIndex)
			{
				case 5:
					return this.IsParkEntranceMiddleTiles() || this.IsParkEntranceExtremeTileLeft() || this.IsParkEntranceExtremeTileRight();

				case 6:
					return this.IsParkEntranceMiddleTiles() || this.IsParkEntranceExtremeTileLeft();

				case 4:
					return this.IsParkEntranceMiddleTiles() || this.IsParkEntranceExtremeTileRight();

				default:
					return false;
			}
		}

		return false;
    }

	/// <summary>
	/// The HashSet keeps an entity once even when it covers several orthogonal neighbours.
	/// </summary>
	public HashSet<ParkEntity> GetNeighbouringParkEntities()
    {
		HashSet<ParkEntity> parkEntities = new HashSet<ParkEntity>();

		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i+=2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].ParkEntity != null)
				parkEntities.Add(this.neighbours[i].ParkEntity);
		}

		return parkEntities;
    }

	/// <summary>
	/// Where a peep standing on this block walks to reach the entity: the first orthogonal neighbour that holds it.
	/// Vector3.zero when no neighbour does.
	/// </summary>
	public bool GetNeighbouringParkEntityPositionForWalking(ParkEntity entity, out Vector3 position)
	{
		// Matches the entity with ==, whereas IsConnectedToParkEntity compares UniqueId.
		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].ParkEntity == entity)
			{
				position = this.neighbours[i].Get3DPosition();
				return true;
			}
		}

		position = Vector3.zero;
		return false;
	}

	public bool HasNeighbouringParkEntity()
    {
		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].ParkEntity != null)
				return true;
		}

		return false;
	}

	/// <summary>
	/// True when this tile or an orthogonal neighbour holds an entity with the same UniqueId.
	/// </summary>
	public bool IsConnectedToParkEntity(ParkEntity entity)
    {
		if (entity == null)
			return false;

		if (this.ParkEntity != null && this.ParkEntity.UniqueId == entity.UniqueId)
			return true;

		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].ParkEntity != null && this.neighbours[i].ParkEntity.UniqueId == entity.UniqueId)
				return true;
		}

		return false;
    }

	/// <summary>
	/// A walkable diagonal neighbour does not count.
	/// </summary>
	public bool IsConnectedToPath()
    {
		if (this.IsWalkablePath())
			return true;
		
		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i += 2)
		{
			if (this.neighbours[i] != null && this.neighbours[i].IsWalkablePath())
				return true;
		}

		return false;
    }

	/// <summary>
	/// Covers six columns on row 0, from middleTile - 3 to middleTile + 2; with middleTile 10 that
	/// is x 7..12. The helpers below split them into the four inner columns and the two end
	/// columns.
	/// </summary>
	public bool IsParkEntranceTile()
    {
		if (this.index.y != 0)
			return false;

		return this.index.x <= (middleTile + 2) && this.index.x >= (middleTile - 3);
	}


	private bool IsParkEntranceMiddleTiles()
	{
		if (this.index.y != 0)
			return false;

		return this.index.x < (middleTile + 2) && this.index.x > (middleTile - 3);
	}

	private bool IsParkEntranceExtremeTileLeft()
	{
		if (this.index.y != 0)
			return false;

		return this.index.x == (middleTile + 2); 
	}

	private bool IsParkEntranceExtremeTileRight()
	{
		if (this.index.y != 0)
			return false;

		return this.index.x == (middleTile - 3); 
	}

	/// <summary>
	/// Returns false for a duplicate; on first use of a card type, it creates and stores the list.
	/// </summary>
	public bool AddToSightList(ParkEntity parkEntity, bool isNewEntity)
    {
		List<ParkEntity> parkEntities = null;
		CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
		this.entitiesInSightByType.TryGetValue(cardType, out parkEntities);
		if (parkEntities == null)
			parkEntities = new List<ParkEntity>();
		else if (parkEntities.Contains(parkEntity))
			return false;

		parkEntities.Add(parkEntity);
		this.entitiesInSightByType[cardType] = parkEntities;

		return true;
    }

	/// <summary>
	/// Returns false when the entity is absent; an emptied list stays in the dictionary.
	/// </summary>
	public bool RemoveFromSightList(ParkEntity parkEntity)
    {
		List<ParkEntity> parkEntities = null;
		this.entitiesInSightByType.TryGetValue(parkEntity.parkEntityData.cardType, out parkEntities);
		if (parkEntities == null || !parkEntities.Contains(parkEntity))
			return false;

		parkEntities.Remove(parkEntity);
		this.entitiesInSightByType[parkEntity.parkEntityData.cardType] = parkEntities;

		return true;
	}

	/// <summary>
	/// Checks orthogonal neighbours only.
	/// </summary>
	public bool HasAnUnlockedNeighbor()
    {
		if (this.neighbours[TOP_NEIGHBOUR] != null && !this.neighbours[TOP_NEIGHBOUR].IsLocked())
			return true;

		if (this.neighbours[RIGHT_NEIGHBOUR] != null && !this.neighbours[RIGHT_NEIGHBOUR].IsLocked())
			return true;

		if (this.neighbours[LEFT_NEIGHBOUR] != null && !this.neighbours[LEFT_NEIGHBOUR].IsLocked())
			return true;

		if (this.neighbours[BOTTOM_NEIGHBOUR] != null && !this.neighbours[BOTTOM_NEIGHBOUR].IsLocked())
			return true;

		return false;
    }

	/// <summary>
	/// While the tile is locked, texture setters, UpdateParkTile and both connection tests do
	/// nothing or return false, and IsUserEditable is false; SetFence still changes the fence ID.
	/// </summary>
	public void Lock() { tileInfo.isLocked = true;  }
	public void Unlock() { tileInfo.isLocked = false; }
	public bool IsLocked() { return tileInfo.isLocked; }


	/// <summary>
	/// Grass needs an editable tile, while path placement below checks only entity and fence.
	/// </summary>
	public bool CanPlaceGrassOn()
    {
		return IsUserEditable() && this.ParkEntity == null && !this.HasFence();
    }

	public bool CanPlacePathOn()
    {
		return this.ParkEntity == null && !this.HasFence();
    }

	/// <summary>
	/// Fences go only on editable, empty grass tiles.
	/// </summary>
	public bool CanPlaceFenceOn()
    {
		return this.IsUserEditable() && this.ParkEntity == null && this.IsUsingGrassTexture();
    }

	public int GetFenceID()
    {
		return this.tileInfo.fenceTypeID;
    }

	public int GetPathID()
    {
		return this.tileInfo.pathTypeID;
    }

	/// <summary>
	/// An unchanged ID returns early, and NO_FENCE removes the fence. With updateFence, this tile
	/// and its four orthogonal neighbours redraw, because their masks read this tile.
	/// </summary>
	public void SetFence(int fenceTypeID, bool updateFence = true)
    {
		if (this.tileInfo.fenceTypeID == fenceTypeID)
			return;

		this.tileInfo.fenceTypeID = fenceTypeID;

		if (updateFence)
			this.UpdateFence(true);
    }

	public void SetPathTypeID(int pathTypeID)
    {
		if (this.tileInfo.pathTypeID == pathTypeID)
			return;

		this.tileInfo.pathTypeID = pathTypeID;
	}

	/// <summary>
	/// Neighbours redraw with updateNeighbours false, so the refresh stops after one ring.
	/// </summary>
	public void UpdateFence(bool updateNeighbours = false)
    {
		int fencePattern = this.CalculateFencePattern();
		this.parkTile.ApplyFencePattern(fencePattern, tileInfo.fenceTypeID);

		if (updateNeighbours)
        {
			if (this.neighbours[TOP_NEIGHBOUR] != null)
				this.neighbours[TOP_NEIGHBOUR].UpdateFence(false);

			if (this.neighbours[RIGHT_NEIGHBOUR] != null)
				this.neighbours[RIGHT_NEIGHBOUR].UpdateFence(false);

			if (this.neighbours[BOTTOM_NEIGHBOUR] != null)
				this.neighbours[BOTTOM_NEIGHBOUR].UpdateFence(false);

			if (this.neighbours[LEFT_NEIGHBOUR] != null)
				this.neighbours[LEFT_NEIGHBOUR].UpdateFence(false);
		}
    }

	/// <summary>
	/// Builds a 4-bit mask over top, right, bottom, left. Top lands in bit 3 (8) and left in bit 0
	/// (1), because the shift is skipped after LEFT_NEIGHBOUR; e.g. fenced neighbours above and
	/// below give 8 + 2 = 10. DONT_DRAW_ID yields mask NO_FENCE.
	/// </summary>
	private int CalculateFencePattern()
    {
		if (tileInfo.fenceTypeID == Fence.DONT_DRAW_ID)
			return Fence.NO_FENCE;

		int curTile = 0;
		for (int i = TOP_NEIGHBOUR; i < this.neighbours.Length; i+=2)
		{
			if (this.ShouldConnectFence(i))
				curTile++;

			if (i != LEFT_NEIGHBOUR)
				curTile <<= 1;
		}
		return curTile;
	}

	/// <summary>
	/// Only orthogonal slots count, and only when this tile has a fence and is unlocked; a
	/// neighbour with any fence type connects.
	/// </summary>
	private bool ShouldConnectFence(int neighbourIndex)
	{
		if (this.tileInfo.fenceTypeID == Fence.NO_FENCE || 
			(neighbourIndex != TOP_NEIGHBOUR && neighbourIndex != RIGHT_NEIGHBOUR &&
			neighbourIndex != BOTTOM_NEIGHBOUR && neighbourIndex != LEFT_NEIGHBOUR) || tileInfo.isLocked)
			return false;

		WorldBlock neighbour = this.neighbours[neighbourIndex];
		if (neighbour != null && neighbour.HasFence())
			return true;

		return false;
	}

	/// <summary>
	/// DONT_DRAW_ID counts as a fence, so such tiles still join neighbours' masks.
	/// </summary>
	public bool HasFence()
    {
		return this.tileInfo.fenceTypeID != Fence.NO_FENCE;
    }

	/// <summary>
	/// A tile that is not walkable path always reports clean, whatever garbage its ParkTile holds.
	/// </summary>
	public bool IsClean()
    {
		return !this.IsWalkablePath() || parkTile.IsClean();
    }

	/// <summary>
	/// The garbage methods all delegate to the ParkTile set by SetParkTileReference.
	/// </summary>
	public bool AddGarbage()
    {
		return parkTile.AddGarbage();
    }

	public bool CleanUpGarbage()
    {
		return parkTile.CleanUpGarbage();
    }

	public int GetGarbageLevel()
    {
		return parkTile.GetGarbageLevel();
    }

	public void SetGarbageLevel(int garbageLevel, bool updateVisuals)
    {
		parkTile.SetGarbageLevel(garbageLevel, updateVisuals);
    }

	public void CompletelyCleanUpGarbage()
    {
		parkTile.CleanUpAllGarbage();
	}

	public void ForceUpdateGarbageVisual()
    {
		parkTile.ForceUpdateGarbageVisual();
	}

	/// <summary>
	/// Checks the tiles of this block and all eight neighbours directly; unlike IsClean, a
	/// non-walkable tile with garbage counts here.
	/// </summary>
	public bool HasGarbageNearby()
    {
		if (!parkTile.IsClean())
        {
			return true;
        }

		for (int i = 0, length = neighbours.Length; i < length; i++)
		{
			if (neighbours[i] != null && !neighbours[i].parkTile.IsClean())
            {
				return true;
			}
		}

		return false;
	}
}
