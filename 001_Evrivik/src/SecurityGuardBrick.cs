/*
 * Runs a timed heart reward for a park entity. Update rolls a next-collect time forward by the
 * level's production minutes and raises a hearts marker when a due time passes while the entity is
 * connected to the entrance. GiveHearts pays the level's heart amount, scaled by peep satisfaction
 * and security coverage, and then clears the marker. The due time is restored from save data only
 * for connected entities.
 */
using System;
using Evrivik.RCTM.Coverage;
using UnityEngine;

public class SecurityGuardBrick : Brick
{
    public ParkEntity entity;
    public SecurityGuardBoothData data;

    /// <summary>
    /// Null means no cycle is running, and the next Update call starts one.
    /// </summary>
    public DateTime? NextHeartCollectDataTime { get; private set; }

    public SecurityGuardBrick(ParkEntityConstruction construction, ParkEntity entity, SecurityGuardBoothData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
        NextHeartCollectDataTime = null;
    }

    public SecurityGuardBrick(SecurityGuardBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
        NextHeartCollectDataTime = brick.NextHeartCollectDataTime;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {
        if (!entity.ConnectedToEntrance)
        {
            NextHeartCollectDataTime = null;
            return;
        }

        NextHeartCollectDataTime = JsonUtilityX.String2DateTime(peSaveData.lastHeartCollectDateTimeString);
    }

    public void GiveHearts()
    {
        int heartGeneration = GetHeartsGeneration();
        
        Evrivik.RCTM.Player.Wallet.Instance.AddHeartCurrency(heartGeneration, true);

        ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(entity, ParkEntityIconMarker.Marker.None);

        entity.PlayCollectVFX(Evrivik.RCTM.GeneratedEnums.CurrencyTypeEnum.Heart);
    }

    public void Update()
    {
        data.ProductionTime(entity.Level, out int productionTime);

        if (NextHeartCollectDataTime == null)
        {
            NextHeartCollectDataTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime().Value.AddMinutes(productionTime);
        }
        else if (Evrivik.RCTM.DeLorean.TimeManager.Instance.IsDateTimeInThePast(NextHeartCollectDataTime))
        {
            // The next cycle counts from now rather than from the missed due time: with 30
            // production minutes, due at minute 0 and checked at minute 10, the next one is due at
            // minute 40.
            NextHeartCollectDataTime = Evrivik.RCTM.DeLorean.TimeManager.Instance.GetDateTime().Value.AddMinutes(productionTime);

            if(entity.ConnectedToEntrance)
            {
                ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(entity, ParkEntityIconMarker.Marker.Hearts);
            }
        }
    }

    public int GetHeartsGeneration()
    {
        data.HeartGeneration(entity.Level, out int heartGeneration);

        float satisfaction = Evrivik.RCTM.AI.SimulationManager.Instance.GetPeepsSatisfaction() / 100.0f;
        float coverage = CoverageSystem.Instance().GetCoverageForType(CoverageSystem.CoverageType.SecurityGuard);

        // Example: 10 base hearts, satisfaction 80 and coverage 0.5 give 0.8 × 0.5 × 10 = 4; a
        // result of zero is raised to 1.
        int reward = Mathf.RoundToInt(satisfaction * coverage * heartGeneration);

        return Mathf.Max(reward, 1);
    }
}
