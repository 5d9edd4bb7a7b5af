/*
 * Tracks which nearby park entities currently receive a bonus from one influencing entity and
 * keeps their bonus sources in step with that set. One list serves every kind of influence, and
 * each Update and Stop method first checks whether the entity is a prop, maintenance booth, info
 * booth or collector booth, returning otherwise. The Update methods compare the stored list with a
 * newly computed one: they remove this entity as a bonus source from dropped entries, add it to
 * new ones, recompute totals and then replace the list, while the Stop methods remove every source
 * and clear the list. IsWithinInfluenceRange is the grid test for deciding membership.
 */
using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;

public class InfluenceBrick : Brick
{
    public ParkEntity entity;
    public InfluenceablePEData data;

    /// <summary>
    /// Entities that currently hold this entity as a bonus source; the Add and Remove helpers
    /// change only membership, while Update and Stop also change the bonuses.
    /// </summary>
    private List<ParkEntity> influencedEntities;

    public InfluenceBrick(ParkEntityConstruction construction, ParkEntity entity, InfluenceablePEData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
        influencedEntities = new List<ParkEntity>();
    }

    public InfluenceBrick(InfluenceBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        // The copy shares this list instance with the source brick, so a membership change made
        // through either brick shows in both.
        influencedEntities = brick.influencedEntities;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }

    public List<ParkEntity> GetListOfInfluencedEntities()
    {
        if (influencedEntities == null)
        {
            return new List<ParkEntity>();
        }

        // Returns the live list rather than a copy, so a caller that changes it changes this
        // brick's membership.
        return influencedEntities;
    }

    public void UpdateListOfDecoratedEntities(List<ParkEntity> newListOfDecoratedRides)
    {
        // Only props decorate; for any other kind of entity the list and the bonuses stay
        // untouched.
        if (!ParkEntityIdentityHelper.IsParkEntityProp(entity))
        {
            return;
        }

        // Entries dropped from the new set lose both the decoration source and the gift tree
        // source from this entity, and both totals are recomputed.
        foreach (var influencedEntity in influencedEntities)
        {
            if (!newListOfDecoratedRides.Contains(influencedEntity))
            {
                DecoratedBrick decoratedBrick = influencedEntity.construction.GetBrick<DecoratedBrick>();
                if (decoratedBrick != null)
                {
                    decoratedBrick.RemoveDecorationBonusSource(entity);
                    decoratedBrick.UpdateTotalDecorationBonus();

                    decoratedBrick.RemoveGiftTreeDecorationBonusSource(entity);
                    decoratedBrick.UpdateTotalGiftTreeBonus();
                }
            }
        }

        // Example: old list {A, B}, new {B, C}: A was handled above, B only recomputes its totals,
        // C gains both sources and recomputes, and the list becomes {B, C}.
        foreach (var newInfluencedEntity in newListOfDecoratedRides)
        {
            DecoratedBrick decoratedBrick = newInfluencedEntity.construction.GetBrick<DecoratedBrick>();
            if (decoratedBrick != null)
            {
                // This is checked against the old list, so an entity already holding the source is
                // not given it twice; each occurrence of a repeated entry in the new list is
                // handled on its own.
                if (!influencedEntities.Contains(newInfluencedEntity))
                {
                    decoratedBrick.AddDecorationBonusSource(entity);
                    decoratedBrick.AddGiftTreeDecorationBonusSource(entity);
                }

                decoratedBrick.UpdateTotalDecorationBonus();
                decoratedBrick.UpdateTotalGiftTreeBonus();
            }
        }
        // The whole new list is stored, including entities that have no DecoratedBrick.
        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfDecoratedRides);
    }

    public void AddToListOfDecoratedEntities(ParkEntity parkEntity)
    {
        // Only membership changes here, and Update adds a source only for entities not yet listed,
        // so an entity added here is later treated as already holding it.
        if (!DecoratedBrick.CanBeAffectedByProps(parkEntity))
        {
            return;
        }

        if (!influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Add(parkEntity);
        }
    }

    public void RemoveFromListOfDecoratedEntities(ParkEntity parkEntity)
    {
        // Entities that props cannot affect are ignored, and no bonus source is removed here.
        if (!DecoratedBrick.CanBeAffectedByProps(parkEntity))
        {
            return;
        }

        if (influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Remove(parkEntity);
        }
    }

    public void StopDecoratingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityProp(entity))
        {
            return;
        }

        // Every listed entity loses both sources before the list is emptied.
        foreach (var influencedEntity in influencedEntities)
        {
            DecoratedBrick decoratedBrick = influencedEntity.construction.GetBrick<DecoratedBrick>();
            if (decoratedBrick != null)
            {
                decoratedBrick.RemoveDecorationBonusSource(entity);
                decoratedBrick.UpdateTotalDecorationBonus();

                decoratedBrick.RemoveGiftTreeDecorationBonusSource(entity);
                decoratedBrick.UpdateTotalGiftTreeBonus();
            }
        }
        influencedEntities.Clear();
    }

    public void AddToListOfGiftTreeDecorationInfluencedEntities(ParkEntity parkEntity)
    {
        // Uses the same list as the decoration helpers but filters by the gift tree rule instead
        // of the prop rule.
        if (!DecoratedBrick.CanBeAffectedByGiftTreeDecorations(parkEntity))
        {
            return;
        }

        if (!influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Add(parkEntity);
        }
    }

    public void RemoveFromListOfGiftTreeDecorationInfluencedEntities(ParkEntity parkEntity)
    {
        if (!DecoratedBrick.CanBeAffectedByGiftTreeDecorations(parkEntity))
        {
            return;
        }

        if (influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Remove(parkEntity);
        }
    }

    public void UpdateListOfMechanicallyEnhancedEntities(List<ParkEntity> newListOfEnhancedEntities)
    {
        // Only maintenance booths enhance durability.
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
        {
            return;
        }

        for (int i = 0; i < influencedEntities.Count; i++)
        {
            // When the booth is disconnected from the entrance, every listed entity is treated as
            // dropped, whatever the new list holds.
            if (!entity.ConnectedToEntrance || !newListOfEnhancedEntities.Contains(influencedEntities[i]))
            {
                CollectableBrick collectableBrick = influencedEntities[i].construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    // Cash is collected before the durability bonus is removed and its total
                    // recomputed.
                    collectableBrick.CollectCash(true, false);
                }

                BreakableBrick breakableBrick = influencedEntities[i].construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null)
                {
                    breakableBrick.RemoveDurabilityBonusSource(entity);
                    breakableBrick.UpdateTotalDurabilityBonus();
                }
            }
        }

        // A disconnected booth ends here with an empty list, and the new list is never applied.
        if (!entity.ConnectedToEntrance)
        {
            influencedEntities.Clear();
            return;
        }

        for (int i = 0; i < newListOfEnhancedEntities.Count; i++)
        {
            BreakableBrick breakableBrick = newListOfEnhancedEntities[i].construction.GetBrick<BreakableBrick>();

            if (breakableBrick != null)
            {
                // Only entities not already listed get this booth added as a source, but every one
                // with a BreakableBrick has its total recomputed.
                if (!influencedEntities.Contains(newListOfEnhancedEntities[i]))
                {

                    breakableBrick.AddDurabilityBonusSource(entity);

                }
                breakableBrick.UpdateTotalDurabilityBonus();
            }
        }

        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfEnhancedEntities);
    }

    public void AddToListOfMechanicallyEnhancingEntities(ParkEntity parkEntity)
    {
        // Changes membership only, filtered by whether mechanical booths can affect the entity.
        if (!BreakableBrick.CanBeAffectedByMechanicalBooths(parkEntity))
        {
            return;
        }

        if (!influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Add(parkEntity);
        }
    }

    public void RemoveFromListOfMechanicallyEnhancingEntities(ParkEntity parkEntity)
    {
        if (!BreakableBrick.CanBeAffectedByMechanicalBooths(parkEntity))
        {
            return;
        }

        if (influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Remove(parkEntity);
        }
    }

    public void StopMechanicallyEnhancingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(entity))
        {
            return;
        }

        for (int i = 0; i < influencedEntities.Count; i++)
        {
            // Follows the same order as the update path: collect cash first, then drop the
            // durability source.
            CollectableBrick collectableBrick = influencedEntities[i].construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.CollectCash(true, false);
            }

            BreakableBrick breakableBrick = influencedEntities[i].construction.GetBrick<BreakableBrick>();
            if (breakableBrick != null)
            {
                breakableBrick.RemoveDurabilityBonusSource(entity);
                breakableBrick.UpdateTotalDurabilityBonus();
            }
        }
        influencedEntities.Clear();
    }

    public void UpdateListOfInfoBoothInfluencedEntities(List<ParkEntity> newListOfEnhancedEntities)
    {
        // The info booth variant runs the same comparison as the maintenance path, but it moves
        // the info booth bonus source on each CollectableBrick and collects no cash.
        if (!ParkEntityIdentityHelper.IsParkEntityInfoBooth(entity))
        {
            return;
        }

        for (int i = 0; i < influencedEntities.Count; i++)
        {
            var parkEntity = influencedEntities[i];
            if (!entity.ConnectedToEntrance || !newListOfEnhancedEntities.Contains(parkEntity))
            {
                CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    collectableBrick.RemoveInfoBoothBonusSource(entity);
                    collectableBrick.UpdateTotalInfoBoothCoveringBonus();
                }
            }
        }

        // The loop above already removed the source from every old entry that has a
        // CollectableBrick, so the list is emptied and the new list is ignored.
        if (!entity.ConnectedToEntrance)
        {
            influencedEntities.Clear();
            return;
        }

        for (int i = 0; i < newListOfEnhancedEntities.Count; i++)
        {
            var parkEntity = newListOfEnhancedEntities[i];
            CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();

            if (collectableBrick != null)
            {
                // Example: old {A}, new {A, B}, connected: A keeps its source and recomputes, B
                // gains the source, and the list becomes {A, B}.
                if (!influencedEntities.Contains(parkEntity))
                {
                    collectableBrick.AddInfoBoothBonusSource(entity);
                }
                collectableBrick.UpdateTotalInfoBoothCoveringBonus();
            }
        }

        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfEnhancedEntities);
    }

    public void AddToListOfInfoBoothInfluencedEntities(ParkEntity parkEntity)
    {
        // Membership only; entities that info booths cannot affect are skipped.
        if (!CollectableBrick.CanBeAffectedByInfoBooths(parkEntity))
        {
            return;
        }

        if (!influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Add(parkEntity);
        }
    }

    public void RemoveFromListOfInfoBoothInfluencedEntities(ParkEntity parkEntity)
    {
        if (!CollectableBrick.CanBeAffectedByInfoBooths(parkEntity))
        {
            return;
        }

        if (influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Remove(parkEntity);
        }
    }

    public void StopInfoBoothInfluencingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityInfoBooth(entity))
        {
            return;
        }

        // Removes the info booth source from every listed entity, then empties the list.
        for (int i = 0; i < influencedEntities.Count; i++)
        {
            var parkEntity = influencedEntities[i];
            CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.RemoveInfoBoothBonusSource(entity);
                collectableBrick.UpdateTotalInfoBoothCoveringBonus();
            }
        }
        influencedEntities.Clear();
    }

    public void UpdateListOfCollectorBoothInfluencedEntities(List<ParkEntity> newListOfEnhancedEntities)
    {
        // The collector booth variant follows the same flow as the info booth one, using the
        // collector booth bonus source and total.
        if (!ParkEntityIdentityHelper.IsParkEntityCollectorBooth(entity))
        {
            return;
        }

        for (int i = 0; i < influencedEntities.Count; i++)
        {
            var parkEntity = influencedEntities[i];
            if (!entity.ConnectedToEntrance || !newListOfEnhancedEntities.Contains(parkEntity))
            {
                CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    collectableBrick.RemoveCollectorBoothBonusSource(entity);
                    collectableBrick.UpdateTotalCollectorBoothCoveringBonus();
                }
            }
        }

        if (!entity.ConnectedToEntrance)
        {
            influencedEntities.Clear();
            return;
        }

        for (int i = 0; i < newListOfEnhancedEntities.Count; i++)
        {
            var parkEntity = newListOfEnhancedEntities[i];
            CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();

            if (collectableBrick != null)
            {
                // Keeps an entity that is still in range from getting the collector source a
                // second time.
                if (!influencedEntities.Contains(parkEntity))
                {
                    collectableBrick.AddCollectorBoothBonusSource(entity);
                }
                collectableBrick.UpdateTotalCollectorBoothCoveringBonus();
            }
        }

        influencedEntities.Clear();
        influencedEntities.AddRange(newListOfEnhancedEntities);
    }

    public void AddToListOfCollectorBoothInfluencedEntities(ParkEntity parkEntity)
    {
        // Membership only, gated by whether collector booths can affect the entity.
        if (!CollectableBrick.CanBeAffectedByCollectorBooths(parkEntity))
        {
            return;
        }

        if (!influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Add(parkEntity);
        }
    }

    public void RemoveFromListOfCollectorBoothInfluencedEntities(ParkEntity parkEntity)
    {
        if (!CollectableBrick.CanBeAffectedByCollectorBooths(parkEntity))
        {
            return;
        }

        if (influencedEntities.Contains(parkEntity))
        {
            influencedEntities.Remove(parkEntity);
        }
    }

    public void StopCollectorBoothInfluencingSurroundingEntities()
    {
        if (!ParkEntityIdentityHelper.IsParkEntityCollectorBooth(entity))
        {
            return;
        }

        // Drops the collector booth source from every listed entity before the list is cleared.
        for (int i = 0; i < influencedEntities.Count; i++)
        {
            var parkEntity = influencedEntities[i];
            CollectableBrick collectableBrick = parkEntity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.RemoveCollectorBoothBonusSource(entity);
                collectableBrick.UpdateTotalCollectorBoothCoveringBonus();
            }
        }
        influencedEntities.Clear();
    }

    public bool CanCollectEntities()
    {
        // A null or empty list means there is nothing to collect.
        if (influencedEntities == null || influencedEntities.Count <= 0)
        {
            return false;
        }

        // The loop variable shadows the entity field and stands for each listed entity, which must
        // be connected to the entrance and have a CollectableBrick priced above zero; the first
        // match returns true.
        foreach (var entity in influencedEntities)
        {
            if (entity.ConnectedToEntrance)
            {
                CollectableBrick collectableBrick = entity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null && collectableBrick.CurrentPrice > 0)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void UpdateAreaOfInfluenceVisuals()
    {
        // Tile display is handed to the entity's component instance, which must be set.
        entity.ParkEntityComponentInstance.CreateOrUpdateRadiusOfInfluenceTiles();
    }

    public void ShowAreaOfInfluence()
    {
        entity.ParkEntityComponentInstance.ShowAreaOfInfluenceTiles();
    }

    public void HideAreaOfInfluence()
    {
        entity.ParkEntityComponentInstance.HideRadiusOfInfluenceTiles();
    }

    public static bool IsWithinInfluenceRange(ParkEntity entity, ParkEntity influentialParkEntity)
    {
        // Range stays 0 when the influencer's data is not InfluenceablePEData, so such an entity
        // influences nothing.
        int range = 0;

        if (influentialParkEntity.parkEntityData is InfluenceablePEData)
        {
            ((InfluenceablePEData)influentialParkEntity.parkEntityData).Range(influentialParkEntity.Level, out range);
        }

        if (range <= 0)
        {
            return false;
        }

        // The box widens by the range on every side, plus the tested entity's size on the low side
        // and the influencer's size on the high side. Example: influencer at x 10 and 2 wide,
        // range 3, entity 1 wide: xMin 6 and xMax 15, so the strict comparisons accept x from 7 to
        // 14.
        int xMin = influentialParkEntity.PositionInGrid.x - range - entity.GetHorizontalSize();
        int yMin = influentialParkEntity.PositionInGrid.y - range - entity.GetVerticalSize();
        int xMax = influentialParkEntity.PositionInGrid.x + range + influentialParkEntity.GetHorizontalSize();
        int yMax = influentialParkEntity.PositionInGrid.y + range + influentialParkEntity.GetVerticalSize();

        var entityPosition = entity.PositionInGrid;
        // Bounds are exclusive on both axes; y follows the same rule using vertical sizes.
        if (entityPosition.x > xMin && entityPosition.x < xMax
            && entityPosition.y > yMin && entityPosition.y < yMax)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Both read the one shared list, whatever kind of influence filled it.
    /// </summary>
    public bool IsInfluencer => influencedEntities.Count > 0;
    public int InfluenceCount => influencedEntities.Count;
}
