/*
 * Keeps three lists of reusable garbage meshes, one per garbage level 1 to 3, built from the
 * prefab arrays set in the inspector. Awake copies every prefab several times, deactivates each
 * copy and parents it under this object. GetGarbageMeshForLevel returns the first inactive copy
 * for that level. When none is free, it adds one more copy, taking prefabs in turn. A mesh counts
 * as free only by being inactive, so callers claim it by activating it and release it by
 * deactivating it.
 */
using System.Collections.Generic;

using UnityEngine;

public class GarbagePool : MonoBehaviour
{
    /// <summary>
    /// Copies made of each prefab at start; with 3 level-1 prefabs, Awake makes 20 × 3 = 60 level-1
    /// instances.
    /// </summary>
    private const int INITIAL_LEVEL1_GARBAGE_POOL_SIZE = 20;
    private const int INITIAL_LEVEL2_GARBAGE_POOL_SIZE = 10;
    private const int INITIAL_LEVEL3_GARBAGE_POOL_SIZE = 5;

    [SerializeField]
    private MeshRenderer[] level1GarbageMeshes;

    [SerializeField]
    private MeshRenderer[] level2GarbageMeshes;

    [SerializeField]
    private MeshRenderer[] level3GarbageMeshes;

    /// <summary>
    /// Every level-1 instance ever made; those whose GameObject is active are in use.
    /// </summary>
    private List<MeshRenderer> level1GarbageMeshPool;

    private List<MeshRenderer> level2GarbageMeshPool;

    private List<MeshRenderer> level3GarbageMeshPool;


    /// <summary>
    /// Index of the level-1 prefab copied by the next growth step, wrapping to 0 so growth cycles
    /// through all prefabs.
    /// </summary>
    private int level1GarbageIndexGeneration;
    private int level2GarbageIndexGeneration;
    private int level3GarbageIndexGeneration;

    /// <summary>
    /// The lists are created here, so no mesh may be requested before this object's Awake.
    /// </summary>
    protected void Awake()
    {
        level1GarbageMeshPool = new List<MeshRenderer>();
        level2GarbageMeshPool = new List<MeshRenderer>();
        level3GarbageMeshPool = new List<MeshRenderer>();

        MeshRenderer newMesh;

        for (int i = 0; i < INITIAL_LEVEL1_GARBAGE_POOL_SIZE; ++i)
        {
            // The list ends up holding prefabs in order 0 to k-1, repeated; an empty prefab array
            // adds nothing.
            for (int j = 0, k = level1GarbageMeshes.Length; j < k; ++j)
            {
                newMesh = Instantiate(level1GarbageMeshes[j]);

                level1GarbageMeshPool.Add(newMesh);
                // Deactivated so the copy starts free; parenting under the pool lets hiding the
                // pool hide every mesh at once.
                newMesh.gameObject.SetActive(false);
                newMesh.gameObject.transform.SetParent(gameObject.transform);
            }
        }

        for (int i = 0; i < INITIAL_LEVEL2_GARBAGE_POOL_SIZE; ++i)
        {
            for (int j = 0, k = level2GarbageMeshes.Length; j < k; ++j)
            {
                newMesh = Instantiate(level2GarbageMeshes[j]);

                level2GarbageMeshPool.Add(newMesh);
                newMesh.gameObject.SetActive(false);
                newMesh.gameObject.transform.SetParent(gameObject.transform);
            }
        }

        for (int i = 0; i < INITIAL_LEVEL3_GARBAGE_POOL_SIZE; ++i)
        {
            for (int j = 0, k = level3GarbageMeshes.Length; j < k; ++j)
            {
                newMesh = Instantiate(level3GarbageMeshes[j]);

                level3GarbageMeshPool.Add(newMesh);
                newMesh.gameObject.SetActive(false);
                newMesh.gameObject.transform.SetParent(gameObject.transform);
            }
        }
    }

    /// <summary>
    /// Destroys every instance, in use or not, then drops the lists, so no mesh may be requested
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0, j = level1GarbageMeshPool.Count; i < j; ++i)
        {
            Destroy(level1GarbageMeshPool[i].gameObject);
        }

        for (int i = 0, j = level2GarbageMeshPool.Count; i < j; ++i)
        {
            Destroy(level2GarbageMeshPool[i].gameObject);
        }

        for (int i = 0, j = level3GarbageMeshPool.Count; i < j; ++i)
        {
            Destroy(level3GarbageMeshPool[i].gameObject);
        }

        level1GarbageMeshPool = null;
        level2GarbageMeshPool = null;
        level3GarbageMeshPool = null;
    }

    /// <summary>
    /// Any other level, 0 included, gives null. The mesh comes back inactive; if the caller doesn't
    /// activate it, the next request returns the same object.
    /// </summary>
    public MeshRenderer GetGarbageMeshForLevel(int garbageLevel)
    {
        switch (garbageLevel)
        {
            case 1:
                return GetLevel1GarbageMesh();
            case 2:
                return GetLevel2GarbageMesh();
            case 3:
                return GetLevel3GarbageMesh();
        }

        return null;
    }

    private MeshRenderer GetLevel1GarbageMesh()
    {
        // The scan checks activeSelf, so hiding the pool's parent object doesn't make meshes in
        // use look free.
        for (int i = 0, j = level1GarbageMeshPool.Count; i < j; ++i)
        {
            if (!level1GarbageMeshPool[i].gameObject.activeSelf)
            {
                return level1GarbageMeshPool[i];
            }
        }

        return GenerateNewLevel1GarbageMesh();
    }

    private MeshRenderer GenerateNewLevel1GarbageMesh()
    {
        // Post-increment copies the current prefab and then advances; with 3 prefabs, successive
        // growth steps use 0, 1, 2, 0. The array needs at least one prefab here.
        MeshRenderer newGarbageMesh = Instantiate(level1GarbageMeshes[level1GarbageIndexGeneration++]);
        level1GarbageMeshPool.Add(newGarbageMesh);

        newGarbageMesh.gameObject.SetActive(false);
        newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);

        if (level1GarbageIndexGeneration >= level1GarbageMeshes.Length)
        {
            level1GarbageIndexGeneration = 0;
        }

        return newGarbageMesh;
    }

    private MeshRenderer GetLevel2GarbageMesh()
    {
        for (int i = 0, j = level2GarbageMeshPool.Count; i < j; ++i)
        {
            if (!level2GarbageMeshPool[i].gameObject.activeSelf)
            {
                return level2GarbageMeshPool[i];
            }
        }

        return GenerateNewLevel2GarbageMesh();
    }

    private MeshRenderer GenerateNewLevel2GarbageMesh()
    {
        MeshRenderer newGarbageMesh = Instantiate(level2GarbageMeshes[level2GarbageIndexGeneration++]);
        level2GarbageMeshPool.Add(newGarbageMesh);

        newGarbageMesh.gameObject.SetActive(false);
        newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);

        if (level2GarbageIndexGeneration >= level2GarbageMeshes.Length)
        {
            level2GarbageIndexGeneration = 0;
        }

        return newGarbageMesh;
    }

    private MeshRenderer GetLevel3GarbageMesh()
    {
        for (int i = 0, j = level3GarbageMeshPool.Count; i < j; ++i)
        {
            if (!level3GarbageMeshPool[i].gameObject.activeSelf)
            {
                return level3GarbageMeshPool[i];
            }
        }

        return GenerateNewLevel3GarbageMesh();
    }

    private MeshRenderer GenerateNewLevel3GarbageMesh()
    {
        MeshRenderer newGarbageMesh = Instantiate(level3GarbageMeshes[level3GarbageIndexGeneration++]);
        level3GarbageMeshPool.Add(newGarbageMesh);

        newGarbageMesh.gameObject.SetActive(false);
        newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);

        if (level3GarbageIndexGeneration >= level3GarbageMeshes.Length)
        {
            level3GarbageIndexGeneration = 0;
        }

        return newGarbageMesh;
    }
}
