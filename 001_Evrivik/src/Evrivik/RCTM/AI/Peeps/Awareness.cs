/*
 * Answers an actor's questions about its surroundings: which block it stands on, which open park
 * entities of given card types are in sight from that block, and which block leads to an entity.
 * GetEntitiesForTypes builds the candidate list. GetEntityForCardTypes draws one entity from it,
 * and the level, intensity and price filters cut it down to at most GetPeepChoiceListSize entries.
 * The only state is the actor reference, which Dispose clears.
 */
using Evrivik.RCTM.GeneratedEnums;
using System.Collections.Generic;

namespace Evrivik.RCTM.AI.Peeps
{
    public class Awareness : System.IDisposable
    {
        private Actor actor;

        public Awareness(Actor owner)
        {
            actor = owner;
        }

        public WorldBlock GetCurrentBlock()
        {
            World world = ParkManager.currentParkManager.GetWorld();
            return world.GetBlockAtPosition(actor.ActorPosition);
        }

        /// <summary>
        /// Returns one of the matching in-sight entities at random, or null when none match.
        /// </summary>
        public ParkEntity GetEntityForCardTypes(CardTypeEnum[] types)
        {
            List<ParkEntity> entities = GetEntitiesForTypes(ref types);
            if (entities.Count > 0)
            {
                int index = RandomNumberGenerator.Instance.Range(0, entities.Count);
                return entities[index];
            }
            return null;
        }

        /// <summary>
        /// An entity with an entrance returns that entrance. Otherwise the pathfinding block
        /// nearest the entity's grid block, by squared distance, is returned. Ties keep the first
        /// block found, and an empty block list gives null.
        /// </summary>
        public WorldBlock GetEntranceOrNearestNodeToEntity(ParkEntity entity)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            if (entity.GetEntrance() != null)
            {
                return entity.GetEntrance();
            }
            WorldBlock result = null;
            int nearestSqrDistance = int.MaxValue;
            foreach (WorldBlock node in world.GetPathFindingBlocksAsList())
            {
                int sqrDistance = node.GetSqrDistance(world[entity.PositionInGrid.x, entity.PositionInGrid.y]);
                if (sqrDistance < nearestSqrDistance)
                {
                    result = node;
                    nearestSqrDistance = sqrDistance;
                }
            }
            return result;
        }

        /// <summary>
        /// Prop and Station types are skipped, as are types missing from the block's sight map.
        /// Only open entities are added, and for Utilities only those whose data is BathroomData.
        /// Nothing is de-duplicated, so a repeated type, or an entity in sight under two types, is
        /// added again.
        /// </summary>
        public List<ParkEntity> GetEntitiesForTypes(ref CardTypeEnum[] types)
        {
            WorldBlock currentBlock = GetCurrentBlock();
            List<ParkEntity> entities = new List<ParkEntity>();
            for (int i = 0; i < types.Length; i++)
            {
                CardTypeEnum cardTypeEnum = types[i];
                if (cardTypeEnum != CardTypeEnum.Prop && cardTypeEnum != CardTypeEnum.Station)
                {
                    List<ParkEntity> listEntitiesInSightByType;
                    currentBlock.entitiesInSightByType.TryGetValue(cardTypeEnum, out listEntitiesInSightByType);
                    if (listEntitiesInSightByType != null && listEntitiesInSightByType.Count > 0)
                    {
                        for (int j = 0; j < listEntitiesInSightByType.Count; j++)
                        {
                            if (listEntitiesInSightByType[j].IsOpen)
                            {
                                if (cardTypeEnum != CardTypeEnum.Utilities || (listEntitiesInSightByType[j].parkEntityData as BathroomData) != null)
                                {
                                    entities.Add(listEntitiesInSightByType[j]);
                                }
                            }
                        }
                    }
                }
            }
            return entities;
        }

        /// <summary>
        /// Fills min(choice list size, list count) slots. Each slot is drawn at random from the
        /// unchosen entries with the highest Level. Example: levels 3, 5, 5, 2 with size 2 yield
        /// both level-5 entries.
        /// </summary>
        public ParkEntity[] GetBestLevelEntities(List<ParkEntity> list)
        {
            ParkEntity[] chosen = new ParkEntity[System.Math.Min(SimulationParameters.GetPeepChoiceListSize(), list.Count)];
            for (int i = 0; i < chosen.Length; i++)
            {
                chosen[i] = null;
            }
            for (int j = 0; j < chosen.Length; j++)
            {
                int highestLevel = int.MinValue;
                List<ParkEntity> candidates = new List<ParkEntity>();
                for (int k = 0; k < list.Count; k++)
                {
                    // Array.Find returns null when list[k] is not already chosen, so only unchosen
                    // entries compete.
                    if (System.Array.Find(chosen, (ParkEntity entity) => entity == list[k]) == null)
                    {
                        if (list[k].Level > highestLevel)
                        {
                            candidates.Clear();
                            candidates.Add(list[k]);
                            highestLevel = list[k].Level;
                        }
                        else if (list[k].Level == highestLevel)
                        {
                            candidates.Add(list[k]);
                        }
                    }
                }
                chosen[j] = candidates[RandomNumberGenerator.Instance.Range(0, candidates.Count)];
            }
            return chosen;
        }

        public ParkEntity[] GetIntensityCompatibleEntities(List<ParkEntity> list)
        {
            PeepCategory.RidePreference ridePreference = actor.Profile.peepCategory.ridePreference;
            List<ParkEntity> compatibleEntities = new List<ParkEntity>();
            for (int i = 0; i < list.Count; i++)
            {
                int intensity = 0;
                // Because && binds tighter than ||, an entity qualifies if it is a ride whose
                // Intensity call for its level returns true, or if its data is BaseCoasterData.
                // For coasters, the Intensity property then replaces the value.
                if ((list[i].parkEntityData as RideData) != null && ((RideData)list[i].parkEntityData).Intensity(list[i].Level, out intensity) || list[i].parkEntityData as BaseCoasterData != null)
                {
                    if (list[i].parkEntityData as BaseCoasterData != null)
                    {
                        intensity = ((BaseCoasterData)list[i].parkEntityData).Intensity;
                    }
                    if (SimulationParameters.IsPreferredIntensity(intensity, ridePreference))
                    {
                        compatibleEntities.Add(list[i]);
                    }
                }
            }
            if (compatibleEntities.Count > 0)
            {
                // Draws at random with replacement, so the same entity can appear twice. When
                // nothing fits, the method returns null rather than an empty array.
                ParkEntity[] chosen = new ParkEntity[System.Math.Min(SimulationParameters.GetPeepChoiceListSize(), compatibleEntities.Count)];
                for (int j = 0; j < chosen.Length; j++)
                {
                    chosen[j] = compatibleEntities[RandomNumberGenerator.Instance.Range(0, compatibleEntities.Count)];
                }
                return chosen;
            }
            return null;
        }

        /// <summary>
        /// Works like GetBestLevelEntities, scored by the CollectableBrick price difference. An
        /// entity without the brick joins every round's candidates, even if it is already chosen,
        /// until a later entry with a higher difference clears the list. With B (difference 2) then
        /// A (no brick), both are candidates; with A then B, only B is.
        /// </summary>
        public ParkEntity[] GetBestPriceEntities(List<ParkEntity> list)
        {
            ParkEntity[] chosen = new ParkEntity[System.Math.Min(SimulationParameters.GetPeepChoiceListSize(), list.Count)];
            for (int i = 0; i < chosen.Length; i++)
            {
                chosen[i] = null;
            }
            for (int j = 0; j < chosen.Length; j++)
            {
                float highestPriceDifference = float.MinValue;
                List<ParkEntity> candidates = new List<ParkEntity>();
                for (int k = 0; k < list.Count; k++)
                {
                    CollectableBrick brick = list[k].construction.GetBrick<CollectableBrick>();
                    if (brick != null)
                    {
                        float priceDifference = brick.GetPriceDifference();
                        if (System.Array.Find(chosen, (ParkEntity entity) => entity == list[k]) == null)
                        {
                            if (priceDifference > highestPriceDifference)
                            {
                                candidates.Clear();
                                candidates.Add(list[k]);
                                highestPriceDifference = priceDifference;
                            }
                            else if (priceDifference == highestPriceDifference)
                            {
                                candidates.Add(list[k]);
                            }
                        }
                    }
                    else
                    {
                        candidates.Add(list[k]);
                    }
                }
                chosen[j] = candidates[RandomNumberGenerator.Instance.Range(0, candidates.Count)];
            }
            return chosen;
        }

        public void Dispose()
        {
            actor = null;
        }
    }
}
