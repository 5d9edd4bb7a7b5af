/*
 * Limits upgrade visual effects to at most ten park entities playing at once. AddUpgradedEntity
 * either starts an entity's effect right away and records its id as playing, or queues the id and
 * keeps its component in a map. Each started effect is given SwitchFXWave, which, when called with
 * an id, frees that id's slot and starts waiting entries in queue order. All of this state lives
 * in one lazily created instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeFXManager
{
    private const int maxSimultaneousPlayingVFX = 10;

    private static UpgradeFXManager instance;

    private List<int> playingVFXEntities = new List<int>();
    /// <summary>
    /// Ids in arrival order; an id can appear more than once.
    /// </summary>
    private Queue<int> waitingEntitiesIdsQueue = new Queue<int>();
    /// <summary>
    /// Components of waiting entities, keyed by id.
    /// </summary>
    private Dictionary<int, UpgradedEntityQueueEntry> waitingEntitiesMap = new Dictionary<int, UpgradedEntityQueueEntry>();

    private UpgradeFXManager()
    {
    }


    public static UpgradeFXManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UpgradeFXManager();
            }

            return instance;
        }
    }

    public void AddUpgradedEntity(ParkEntityComponent component)
    {
        int entityId = component.ParkEntity.intGuid;

        // An id that is already playing also goes this way, so it never takes a second slot.
        if (playingVFXEntities.Count >= maxSimultaneousPlayingVFX || playingVFXEntities.Contains(entityId))
        {
            if (!playingVFXEntities.Contains(entityId))
            {
                UpgradedEntityQueueEntry queueEntry = new UpgradedEntityQueueEntry
                {
                    component = component
                };

                // Adding a waiting id again overwrites its entry, so it starts only once.
                waitingEntitiesMap[entityId] = queueEntry;
            }

            waitingEntitiesIdsQueue.Enqueue(entityId);
            return;
        }

        playingVFXEntities.Add(entityId);
        component.StartingUpgradeVFX(SwitchFXWave);
    }

    private void SwitchFXWave(int parkEntityIdThatStoppedPlaying)
    {
        if (playingVFXEntities.Contains(parkEntityIdThatStoppedPlaying))
        {
            playingVFXEntities.Remove(parkEntityIdThatStoppedPlaying);
        }

        // Example: with ten playing, one stop leaves nine and so one free slot.
        int vfxSlotsToRaise = maxSimultaneousPlayingVFX - playingVFXEntities.Count;

        while (vfxSlotsToRaise > 0 && waitingEntitiesIdsQueue.Count > 0)
        {
            int currentEntityBeingPreparedToPlayId = waitingEntitiesIdsQueue.Dequeue();

            UpgradedEntityQueueEntry queueEntry;
            // Queued ids with no map entry are skipped and use no slot.
            if (waitingEntitiesMap.TryGetValue(currentEntityBeingPreparedToPlayId, out queueEntry))
            {
                queueEntry.component.StartingUpgradeVFX(SwitchFXWave);
                waitingEntitiesMap.Remove(currentEntityBeingPreparedToPlayId);
                playingVFXEntities.Add(currentEntityBeingPreparedToPlayId);
                vfxSlotsToRaise--;
            }
        }
    }

    private struct UpgradedEntityQueueEntry
    {
        public ParkEntityComponent component;
    }
}
