/*
 * Tracks one tile's garbage level and shows it with a mesh borrowed from a pool shared by all
 * tiles. The level moves by one through AddGarbage and CleanUpGarbage or is set directly. Each
 * visual update deactivates the old mesh, which returns it to the pool, then borrows one for the
 * new level.
 */
using UnityEngine;

public class GarbageTile : MonoBehaviour
{
    /// <summary>
    /// Shared by all tiles; SetGarbagePool must run before any tile shows a level above 0.
    /// </summary>
    private static GarbagePool garbagePool;
    private MeshRenderer currentActiveMeshRenderer;
    private int currentGarbageLevel;

    protected void Awake()
    {
        currentGarbageLevel = 0;
    }

	/// <summary>
	/// Setting the same level changes nothing, not even the visual. With updateVisual false only
	/// the number changes, until ForceUpdateGarbageVisual.
	/// </summary>
	public void SetGarbageLevel(int garbageLevel, bool updateVisual = true)
    {
        if (currentGarbageLevel == garbageLevel)
        {
            return;
        }

        currentGarbageLevel = garbageLevel;

        if (updateVisual)
        {
            ApplyGarbageVisual(currentGarbageLevel);
        }
	}

    /// <summary>
    /// At the maximum level this returns false and changes nothing.
    /// </summary>
    public bool AddGarbage()
    {
        if (IsFullOfGarbage())
        {
            return false;
        }

        ++currentGarbageLevel;
        ApplyGarbageVisual(currentGarbageLevel);

        return true;
    }

    public bool CleanUpGarbage()
    {
        if (IsClean())
        {
            return false;
        }

        --currentGarbageLevel;
        ApplyGarbageVisual(currentGarbageLevel);
        return true;
    }

    /// <summary>
    /// If JanitorSystem rejects the level, the current mesh stays shown; level 0 only releases the
    /// mesh.
    /// </summary>
    private void ApplyGarbageVisual(int garbageLevel)
    {
        if (!JanitorSystem.IsValidGarbageLevel(garbageLevel))
        {
            return;
        }

        if (currentActiveMeshRenderer != null)
        {
            currentActiveMeshRenderer.gameObject.SetActive(false);
            currentActiveMeshRenderer = null;
        }

        if (garbageLevel > 0)
        {
            currentActiveMeshRenderer = garbagePool.GetGarbageMeshForLevel(garbageLevel);
            currentActiveMeshRenderer.gameObject.transform.position = gameObject.transform.position;
            // Rotate adds to the pooled object's existing rotation, so the yaw builds up across
            // reuses; the int Random.Range gives 0 to 359.
            currentActiveMeshRenderer.gameObject.transform.Rotate(Vector3.up, Random.Range(0, 360));
            currentActiveMeshRenderer.gameObject.SetActive(true);
        }
    }

    public void ForceUpdateGarbageVisual()
    {
        ApplyGarbageVisual(currentGarbageLevel);
    }

    public bool IsClean()
    {
        return currentGarbageLevel <= 0;
    }

    public bool IsFullOfGarbage()
    {
        return currentGarbageLevel >= JanitorSystem.MAX_GARBAGE_LEVEL;
    }

    public int GetGarbageLevel()
    {
        return currentGarbageLevel;
    }

    public static void SetGarbagePool(GarbagePool garbagePool)
    {
        GarbageTile.garbagePool = garbagePool;
    }
}
