/*
 * Collects the decoration props and gift tree props in range of a ride or station and turns them
 * into two values: a decoration score, capped at 100 when read and added to park statistics, and a
 * gift tree revenue bonus fraction that CollectableBrick reads. Each source list is rebuilt from
 * scratch: this entity is removed from every old source's InfluenceBrick and added to each new one
 * in range, so both sides stay in step. The totals are recalculated after each rebuild.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecoratedBrick : Brick
{
    public ParkEntity entity;
    public BaseCardData data;

    /// <summary>
    /// Props in range that count toward the decoration score; each prop's InfluenceBrick keeps the
    /// matching list.
    /// </summary>
    private List<ParkEntity> decorationBonuses;

    //------ Decoration Related Variables. Accessed through the getter and setter properties -------
    protected int decoValue;
    //------ Decoration Related Variables. Accessed through the getter and setter properties -------

    private List<ParkEntity> giftTreeDecorationSources;
    /// <summary>
    /// Fraction added on top of 1 in CollectableBrick's earning formulas; e.g. 0.25 means 25% more.
    /// </summary>
    private float giftTreeBonusValue;

    public DecoratedBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data)
        : base(construction)
    {
        this.entity = entity;
        this.data = data;

        decorationBonuses = new List<ParkEntity>();
        decoValue = 0;

        giftTreeDecorationSources = new List<ParkEntity>();
        giftTreeBonusValue = 0;
    }

    /// <summary>
    /// The source lists are shared with the original, not copied.
    /// </summary>
    public DecoratedBrick(DecoratedBrick brick)
        : base(brick.entity.construction)
    {
        this.entity = brick.entity;
        this.data = brick.data;

        this.decorationBonuses = brick.decorationBonuses;
        this.decoValue = brick.decoValue;

        this.giftTreeDecorationSources = brick.giftTreeDecorationSources;
        this.giftTreeBonusValue = brick.giftTreeBonusValue;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
    }

    public int DecoValue
    {
        // Stored uncapped but read capped, so a stored 130 reads as 100.
        get { return decoValue > 100 ? 100 : decoValue; }
        set
        {
            decoValue = value;
        }
    }

    public float GiftTreeBonusValue
    {
        get { return giftTreeBonusValue; }
    }

    public bool IsInfluencedByGiftTreeProp
    {
        get
        {
            return giftTreeDecorationSources != null && giftTreeDecorationSources.Count > 0;
        }
    }

    #region DecorationBonus
    /// <summary>
    /// Sums the Decoration value of each PropData source at its level; other sources add 0. E.g. 30
    /// + 50 + 40 stores 120, which reads as 100.
    /// </summary>
    public void UpdateTotalDecorationBonus()
    {
        int decorationTotalEffect = 0;

        // The old value is removed from park statistics before it changes and the new value is
        // added after, so the park total never holds both.
        ParkManager.currentPark.RemoveDecorationFromParkStatistics(this);

        for (int i = 0; i < decorationBonuses.Count; i++)
        {
            int value = 0;
            if (decorationBonuses[i].parkEntityData is PropData)
            {
                ((PropData)decorationBonuses[i].parkEntityData).Decoration(decorationBonuses[i].Level, out value);
            }
            decorationTotalEffect += value;
        }

        DecoValue = decorationTotalEffect;

        ParkManager.currentPark.AddDecorationToParkStatistics(this);

        //Dispatch Objective event
        EventSystem.Dispatch(ObjectiveEnum.DecorationValue);
    }

    /// <summary>
    /// Considers every decoration in range, without the entrance-connection check that booths use.
    /// </summary>
    public void UpdateListOfDecorationBonusSources()
    {
        if (!CanBeAffectedByProps(entity))
        {
            return;
        }

        for (int i = 0; i < decorationBonuses.Count; i++)
        {
            InfluenceBrick propBrick = decorationBonuses[i].construction.GetBrick<InfluenceBrick>();
            if (propBrick != null)
            {
                propBrick.RemoveFromListOfDecoratedEntities(entity);
            }
        }

        decorationBonuses.Clear();

        List<ParkEntity> decorationList = ParkManager.currentPark.GetAllDecorations();

        if (decorationList != null)
        {
            for (int i = 0; i < decorationList.Count; i++)
            {
                if (InfluenceBrick.IsWithinInfluenceRange(entity, decorationList[i]))
                {
                    AddDecorationBonusSource(decorationList[i]);
                    InfluenceBrick propBrick = decorationList[i].construction.GetBrick<InfluenceBrick>();
                    propBrick.AddToListOfDecoratedEntities(entity);
                }
            }
        }

        UpdateTotalDecorationBonus();
    }

    //Returns true if the prop was added to the source.
    public bool AddDecorationBonusSource(ParkEntity propEntity)
    {
        // Accepts by PropData type, while removal checks the Prop card type.
        if (!(propEntity.parkEntityData is PropData) || decorationBonuses.Contains(propEntity))
        {
            return false;
        }

        decorationBonuses.Add(propEntity);
        return true;
    }
    //Returns true if the prop was removed from the source.

    public bool RemoveDecorationBonusSource(ParkEntity propEntity)
    {
        if (propEntity.parkEntityData.cardType != CardTypeEnum.Prop || !decorationBonuses.Contains(propEntity))
        {
            return false;
        }

        decorationBonuses.Remove(propEntity);
        return true;
    }

    /// <summary>
    /// Unregisters from each prop and clears the list; the decoration score keeps its value until
    /// UpdateTotalDecorationBonus runs.
    /// </summary>
    public void RemoveFromAllDecorationBonusSources()
    {
        for (int i = 0; i < decorationBonuses.Count; i++)
        {
            InfluenceBrick propBrick = decorationBonuses[i].construction.GetBrick<InfluenceBrick>();
            if (propBrick != null)
            {
                propBrick.RemoveFromListOfDecoratedEntities(entity);
            }
        }

        decorationBonuses.Clear();
    }
    #endregion

    #region GiftTreeDecorationBonus

    /// <summary>
    /// Only BYO, flat rides and stations take props; shops and restaurants do not, unlike with
    /// booths.
    /// </summary>
    public static bool CanBeAffectedByProps(ParkEntity parkEntity)
    {
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                return true;

            default:
                return false;
        }
    }

    public static bool CanBeAffectedByGiftTreeDecorations(ParkEntity parkEntity)
    {
        switch (parkEntity.parkEntityData.cardType)
        {
            case CardTypeEnum.BYO:
            case CardTypeEnum.FlatRide:
            case CardTypeEnum.Station:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Same rebuild as for decoration props, but it refreshes the revenue bonus instead of the
    /// decoration score.
    /// </summary>
    public void UpdateListOfGiftTreeDecorationsBonusSources()
    {
        if (!CanBeAffectedByGiftTreeDecorations(entity))
        {
            return;
        }

        //Remove from the old sources
        for (int i = 0, count = giftTreeDecorationSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = giftTreeDecorationSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfGiftTreeDecorationInfluencedEntities(entity);
            }
        }

        giftTreeDecorationSources.Clear();

        List<ParkEntity> giftTreeDecorationList = ParkManager.currentPark.GetAllGiftTreeDecorations();

        if (giftTreeDecorationList != null)
        {
            //Add new sources
            for (int i = 0, count = giftTreeDecorationList.Count; i < count; i++)
            {
                ParkEntity giftTreePropEntity = giftTreeDecorationList[i];

                if (InfluenceBrick.IsWithinInfluenceRange(entity, giftTreePropEntity))
                {
                    AddGiftTreeDecorationBonusSource(giftTreePropEntity);
                    InfluenceBrick influenceBrick = giftTreePropEntity.construction.GetBrick<InfluenceBrick>();
                    influenceBrick.AddToListOfGiftTreeDecorationInfluencedEntities(entity);
                }
            }
        }

        UpdateTotalGiftTreeBonus();
    }

    //Returns true if the prop was added to the source.
    public bool AddGiftTreeDecorationBonusSource(ParkEntity giftTreeEntity)
    {
        // Rejects entities that are not gift tree decorations and duplicates; the bonus is
        // recalculated separately.
        if (!ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(giftTreeEntity) || giftTreeDecorationSources.Contains(giftTreeEntity))
        {
            return false;
        }

        giftTreeDecorationSources.Add(giftTreeEntity);
        return true;
    }
    //Returns true if the prop was removed from the source.

    public bool RemoveGiftTreeDecorationBonusSource(ParkEntity giftTreeEntity)
    {
        if (!ParkEntityIdentityHelper.IsParkEntityGiftTreeDecoration(giftTreeEntity) || !giftTreeDecorationSources.Contains(giftTreeEntity))
        {
            return false;
        }

        giftTreeDecorationSources.Remove(giftTreeEntity);
        return true;
    }

    /// <summary>
    /// giftTreeBonusValue keeps its value until UpdateTotalGiftTreeBonus runs.
    /// </summary>
    public void RemoveFromAllGiftTreeDecorationBonusSources()
    {
        for (int i = 0, count = giftTreeDecorationSources.Count; i < count; i++)
        {
            InfluenceBrick influenceBrick = giftTreeDecorationSources[i].construction.GetBrick<InfluenceBrick>();
            if (influenceBrick != null)
            {
                influenceBrick.RemoveFromListOfGiftTreeDecorationInfluencedEntities(entity);
            }
        }

        giftTreeDecorationSources.Clear();
    }

    /// <summary>
    /// Revenue bonuses are whole percentages, summed and divided by 100; e.g. 10 and 15 give 0.25,
    /// which CollectableBrick applies as a factor of 1.25.
    /// </summary>
    public void UpdateTotalGiftTreeBonus()
    {
        int giftTreeTotalEffect = 0;

        for (int i = 0; i < giftTreeDecorationSources.Count; i++)
        {
            int value = 0;

            ParkEntity giftTreePropEntity = giftTreeDecorationSources[i];

            if (giftTreePropEntity.parkEntityData is GiftTreePropData)
            {
                ((GiftTreePropData)giftTreePropEntity.parkEntityData).RevenueBonus(giftTreePropEntity.Level, out value);
            }
            giftTreeTotalEffect += value;
        }
        giftTreeBonusValue = giftTreeTotalEffect / 100f;
    }

    #endregion
}
