/*
 * Snapshots the park simulation's value, capacity, peep count, overall and per-need satisfaction,
 * and its revenue and total value ranges for saving. GetParkValue reads the value back, preferring
 * the ulong field.
 */
using Evrivik.RCTM.AI;
using Evrivik.RCTM.DataManager;

using UnityEngine;

public class SimulationManagerSaveData : SaveData<SimulationManager, SimulationManagerSaveData>
{
    public float parkValue;
    public ulong parkValueUL;
    public int parkCapacity;
    public float peepSatisfactionFinalValue;
    public float peepFunSatisfactionFinalValue;
    public float peepHygieneSatisfactionFinalValue;
    public float peepSatietySatisfactionFinalValue;
    public float peepsInTheParkFinalValue;
    public float revenuePerHourMax;
    public float revenuePerHourMin;
    public float totalValueMax;
    public float totalValueMin;

    public SimulationManagerSaveData()
    {
        AddAsPublicToServerSaveSystem();
    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_SIMULATION; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    protected override SimulationManagerSaveData CompileSaveData(SimulationManager parkToSave)
    {
        // Only the ulong park value is written here; the float parkValue is read only as a
        // fallback.
        this.parkValueUL = parkToSave.ParkValue;
        peepsInTheParkFinalValue = parkToSave.GetPeepsInThePark();
        parkCapacity = parkToSave.ParkCapacity;
        peepSatisfactionFinalValue = parkToSave.GetParkSatisfactionValue();
        peepFunSatisfactionFinalValue = parkToSave.GetFunSatisfactionValue();
        peepHygieneSatisfactionFinalValue = parkToSave.GetHygieneSatisfactionValue();
        peepSatietySatisfactionFinalValue = parkToSave.GetFoodSatisfactionValue();
        revenuePerHourMax = parkToSave.RevenuePerHourMax;
        revenuePerHourMin = parkToSave.RevenuePerHourMin;
        totalValueMax = parkToSave.TotalValueMax;
        totalValueMin = parkToSave.TotalValueMin;
        return this;
    }

    /// <summary>
    /// Returns the float value, truncated, when parkValueUL is zero; for example, 0 and 812.6 give
    /// 812.
    /// </summary>
    public ulong GetParkValue()
    {
        if (parkValueUL == 0)
        {
            return (ulong)parkValue;
        }

        return parkValueUL;
    }
}
