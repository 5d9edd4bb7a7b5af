/*
 * Runs timed garbage spawning and owns the shared garbage pool. Awake loads and instantiates the
 * pool prefab, gives the pool to GarbageTile, and disables this component until a JanitorSystem is
 * injected and it is enabled again. Update counts a timer down and asks the JanitorSystem to spawn
 * garbage each time it runs out. Enabling and disabling show and hide all garbage through the
 * pool's GameObject.
 */
using UnityEngine;

public class JanitorSystemVisualBehaviour : MonoBehaviour
{
    private readonly string GARBAGE_POOL_PREFAB_PATH = "Environment/GarbagePool";

    private GameObject garbageObjectsParent;

    /// <summary>
    /// Seconds between spawns; infinity means the timer never runs out, which holds until a
    /// non-zero rate arrives.
    /// </summary>
    private float garbageSpawnRate = float.PositiveInfinity;

    private float garbageDespawnRate = float.PositiveInfinity;

    private float currentSpawnTimer;

    private JanitorSystem janitorSystem;

    private void Awake()
    {
        enabled = false;
        currentSpawnTimer = garbageSpawnRate;

        // Instantiating the prefab runs GarbagePool's Awake, which fills the pool.
        GarbagePool garbagePool = Instantiate((GameObject)Resources.Load(GARBAGE_POOL_PREFAB_PATH)).GetComponent<GarbagePool>();
        GarbageTile.SetGarbagePool(garbagePool);

        garbageObjectsParent = garbagePool.gameObject;
        garbageObjectsParent.transform.SetParent(gameObject.transform);
    }

    public void OnEnable()
    {
        // Enabling must come after InjectJanitorSystem, or the component turns itself off again.
        if (janitorSystem == null)
        {
            enabled = false;
            return;
        }

        ShowGarbageVisuals();
    }

    public void OnDisable()
    {
        if (janitorSystem != null)
        {
            HideGarbageVisuals();
        }
    }

    private void Update()
    {
        // The timer pauses while the component is disabled.
        currentSpawnTimer = currentSpawnTimer - Time.deltaTime;

        if (currentSpawnTimer < 0)
        {
            SpawnGarbage();
            // Any overshoot below zero is discarded rather than carried into the next interval.
            currentSpawnTimer = garbageSpawnRate;
        }
    }

    public float GetCurrentGarbageSpawnRate()
    {
        return garbageSpawnRate;
    }

    public float GetCurrentGarbageDespawnRate()
    {
        return garbageDespawnRate;
    }

    public void UpdateJanitorModifiers(float newSpawnRateInMinutes, float newDespawnRateInMinutes)
    {
        UpdateGarbageSpawnRate(newSpawnRateInMinutes);
        UpdateGarbageDespawnRate(newDespawnRateInMinutes);
    }

    /// <summary>
    /// Minutes become seconds: 2 gives 120, and 0 gives infinity, which turns spawning off. Only a
    /// changed rate restarts the countdown, so sending the same value again keeps the timer's
    /// progress.
    /// </summary>
    private void UpdateGarbageSpawnRate(float newRateInMinutes)
    {
        float newRateInSeconds = float.PositiveInfinity;

        if (newRateInMinutes != 0.0f)
        {
            newRateInSeconds = newRateInMinutes * 60;
        }

        if (newRateInSeconds == garbageSpawnRate)
        {
            return;
        }

        garbageSpawnRate = newRateInSeconds;

        currentSpawnTimer = newRateInSeconds;
    }

    private void UpdateGarbageDespawnRate(float newRateInMinutes)
    {
        float newRateInSeconds = float.PositiveInfinity;

        if (newRateInMinutes != 0.0f)
        {
            newRateInSeconds = newRateInMinutes * 60;
        }

        if (newRateInSeconds == garbageDespawnRate)
        {
            return;
        }

        // Unlike the spawn rate, a new despawn rate resets no timer.
        garbageDespawnRate = newRateInSeconds;
    }

    public void InjectJanitorSystem(JanitorSystem janitorSystem)
    {
        this.janitorSystem = janitorSystem;
    }

    private void SpawnGarbage()
    {
        if (janitorSystem == null)
        {
            return;
        }

        janitorSystem.SpawnGarbage();
    }

    private void DeSpawnGarbage()
    {
        if (janitorSystem == null)
        {
            return;
        }

        janitorSystem.DespawnGarbage();
    }

    private void HideGarbageVisuals()
    {
        garbageObjectsParent.SetActive(false);
    }

    private void ShowGarbageVisuals()
    {
        garbageObjectsParent.SetActive(true);
    }

    public void OnDestroy()
    {
        if (garbageObjectsParent != null)
        {
            Destroy(garbageObjectsParent);
            garbageObjectsParent = null;
        }
    }
}
