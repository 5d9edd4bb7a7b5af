using UnityEngine;
using static ParkConstants;

/// <summary>
/// One ground tile. It owns its path UV and rotation, and forwards fence and garbage calls to its
/// child components.
/// </summary>
public class ParkTile : MonoBehaviour
{
	// Since the child GameObjects(Fences) does not actually belongs to the this ParkTile and ParkTiler also doesn't know about child Fence, we will set the tileParkTiler ourself instead of relying on Instantiate().
	private ParkTiler parkTiler;
	[SerializeField] private MeshFilter groundMeshFilter;
	[SerializeField] private Fence tileFence;
	[SerializeField] private GarbageTile garbageTile;
	[SerializeField] private MeshRenderer groundRenderer;
	private TileTypeForPathProp tileTypeForPathProp;
	private RotationAngleMultiplier orientation;
	public TileTypeForPathProp TileTypeForPathProp => tileTypeForPathProp;
	public RotationAngleMultiplier Orientation => orientation;

	private void Awake()
	{
		orientation = RotationAngleMultiplier.Rotated_0;
		tileTypeForPathProp = TileTypeForPathProp.None;
		// We do not know the parkTiler from ParkTile Awake since ParkTiler actively set itself from ParkTile.SetParkTiler(); 
		// Essentially set the parkTiler before ParkTile.ApplyGrass*() which hopefully happens after ParkTile.Awake().
	}

	/// <summary>
	/// Unsubscribes from the tiler's event so the tiler does not invoke a destroyed tile.
	/// </summary>
	private void OnDestroy()
	{
		if (parkTiler != null)
		{
			parkTiler.OnParkTileMaterialChanged -= OnParkTileMaterialChanged;
		}
	}

	/// <summary>
	/// Assigns the ParkTile to ParkTiler.
	/// </summary>
	/// <returns>True the function successfully assigned the ParkTiler and False when trying to assign itself after valid value is set already.</returns>
	public bool SetParkTiler(ParkTiler parkTiler)
	{
		// Only the first assignment takes effect, so the material event handler is subscribed only
		// once.
		if (this.parkTiler != null)
		{
			return false;
		}
		this.parkTiler = parkTiler;
		
		// The current material is applied immediately because the event fires only on later
		// changes.
		groundRenderer.sharedMaterial = parkTiler.ParkTileMaterial;
		parkTiler.OnParkTileMaterialChanged += OnParkTileMaterialChanged;
		return true;
	}

	private void OnParkTileMaterialChanged()
	{
		groundRenderer.sharedMaterial = parkTiler.ParkTileMaterial;
	}

	public void ApplyGrassUV()
	{
		// MeshFilter.mesh returns a per-tile instance, so changing its UVs leaves other tiles
		// untouched.
		groundMeshFilter.mesh.uv = parkTiler.GetGrassUV();
		orientation = RotationAngleMultiplier.Rotated_0;
		tileTypeForPathProp = TileTypeForPathProp.None;
		groundMeshFilter.transform.rotation = Quaternion.identity;
	}
	
	/// <summary>
	/// Directly applies path uv on the ground mesh, but not fences.
	/// </summary>
	/// <param name="pathPattern">Expects value from 0 to 255.</param>
	public void ApplyPathUV(int pathPattern, ParkEntity entityOnTile, int variation = 1)
	{
		// Values outside 0 to 255 are ignored, leaving the tile as it was.
		if (pathPattern > 255 || pathPattern < 0)
		{
			return;
		}

		UVTilePattern uvTilePattern = parkTiler.GetUVTilePattern(pathPattern, entityOnTile, variation);
		
		// Applying uv from path pack
		groundMeshFilter.mesh.uv = uvTilePattern.uv;

		// Applying extra rotation
		orientation = uvTilePattern.orientation;
		// Rotation resets before Rotate, so orientations replace each other rather than stacking.
		groundMeshFilter.transform.rotation = Quaternion.identity;
		groundMeshFilter.transform.Rotate(Vector3.up, ConvertRotationAngleMultiplierToAngle(orientation));
		tileTypeForPathProp = uvTilePattern.tileTypeForPathProp;
	}
	
	public void ApplyFencePattern(int fencePattern, int fenceTypeID)
	{
		tileFence.ApplyFencePattern(fencePattern, fenceTypeID);
	}

	public bool AddGarbage()
	{
		return garbageTile.AddGarbage();
	}
	
	public bool CleanUpGarbage()
	{
		return garbageTile.CleanUpGarbage();
	}
	
	public bool IsClean()
	{
		return garbageTile.IsClean();
	}

	public int GetGarbageLevel()
	{
		return garbageTile.GetGarbageLevel();
	}
	
	public void SetGarbageLevel(int garbageLevel, bool updateVisuals = true)
	{
		garbageTile.SetGarbageLevel(garbageLevel, updateVisuals);
	}
	
	/// <summary>
	/// Passing true here forces the visuals to update as well.
	/// </summary>
	public void CleanUpAllGarbage()
	{
		garbageTile.SetGarbageLevel(0, true);
	}

	public void ForceUpdateGarbageVisual()
	{
		garbageTile.ForceUpdateGarbageVisual();
	}
}
