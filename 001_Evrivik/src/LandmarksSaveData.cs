/*
 * Gathers the state of several park landmarks into one save record: the billboard cooldown, the
 * casino slots, the heliport, the marketing campaigns, the mall and the fireworks. Each DateTime
 * is stored as a string through JsonUtilityX. The record goes to the landmarks file and to
 * Playfab. Most values come from the LandmarksManager passed in. The marketing fields are read
 * from the MarketingCampaignsManager singleton instead, so that instance must exist whenever this
 * record is compiled.
 */
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.DataManager;
using UnityEngine;

public class LandmarksSaveData : SaveData<LandmarksManager, LandmarksSaveData>
{
    public bool isBillboardOnCooldown;
    public string billboardCooldownStartDateTime;
    
    // Casino
    public List<float> casinoSlotValues = new List<float>();
    /// <summary>
    /// casinoSlotValues, casinoSlotIdentificationNames and casinoSlotIsUsed are parallel lists:
    /// index i in each describes the same casino slot.
    /// </summary>
    public List<string> casinoSlotIdentificationNames = new List<string>();

    public List<bool> casinoSlotIsUsed = new List<bool>();
    
    public string dayEndsInTime;
    
    
    // Heliport
    public string heliportCardId;
    public string heliportEndTime;
    
    
    // Marketing campaign
    public MarketingCampaignState currentMarketingCampaign;
    public string marketingCampaignStartDateTime;
    public bool isTrainStationCampaignOn;
    public string trainStationStartDateTime;
    
    
    // Mall
    public string[] mallCards;
    public int[] mallCostIndexes;
    /// <summary>
    /// Stays -1 until CompileSaveData copies the mall's value.
    /// </summary>
    public int mallRerollCostIndexes = -1;
    public string mallDayEndsInTime;
    public string mallWeekEndsInTime;

    
    // Fireworks
    public string fireworksShowStartDateTime;
    
    public override string SAVE_PATH => SaveManager.FILENAME_LANDMARKS;
    
    public override bool SaveToPlayfab => true;

    protected override LandmarksSaveData CompileSaveData(LandmarksManager landmarksToSave) {
        isBillboardOnCooldown = landmarksToSave.IsBillboardOnCooldown;
        billboardCooldownStartDateTime = JsonUtilityX.DateTime2String(landmarksToSave.BillboardCooldownStartDateTime);
        
        // The same instance is compiled again on later saves, so the lists are cleared first;
        // without this, slots would pile up on every save.
        casinoSlotValues.Clear();
        casinoSlotIdentificationNames.Clear();
        casinoSlotIsUsed.Clear();
        
        foreach (var info in landmarksToSave.Casino.CasinoSlotsInfo)
        {
            casinoSlotValues.Add(info.value);
            casinoSlotIdentificationNames.Add(info.identificationName);
            casinoSlotIsUsed.Add(info.isUsed);
        }
        
        dayEndsInTime = JsonUtilityX.DateTime2String(landmarksToSave.Casino.DayEndsInTime);

        heliportCardId = landmarksToSave.Heliport.CardIdentificationName;
        heliportEndTime = JsonUtilityX.DateTime2String(landmarksToSave.Heliport.EndTime);
        
        
        // Reads the singleton and not landmarksToSave.
        currentMarketingCampaign = MarketingCampaignsManager.Instance.CurrentMarketingState;
        marketingCampaignStartDateTime = JsonUtilityX.DateTime2String(MarketingCampaignsManager.Instance.MarketingCampaignStartDateTime);
        isTrainStationCampaignOn = MarketingCampaignsManager.Instance.IsTrainStationSent;
        trainStationStartDateTime = JsonUtilityX.DateTime2String(MarketingCampaignsManager.Instance.TrainStationStartDateTime);

        // If either mall collection is null, the array from the previous compile is left unchanged
        // rather than cleared.
        if (landmarksToSave.Mall.cards != null) mallCards = landmarksToSave.Mall.cards.ToArray();
        if (landmarksToSave.Mall.costIndexes != null) mallCostIndexes = landmarksToSave.Mall.costIndexes.ToArray();
        mallRerollCostIndexes = landmarksToSave.Mall.rerollCostIndexes;
        mallDayEndsInTime = JsonUtilityX.DateTime2String(landmarksToSave.Mall.dayEndsInTime);
        mallWeekEndsInTime = JsonUtilityX.DateTime2String(landmarksToSave.Mall.weekEndsInTime);
        
        fireworksShowStartDateTime = JsonUtilityX.DateTime2String(landmarksToSave.FireworksShowCooldownStartDateTime);

        return this;
    }

    /// <summary>
    /// Hands this record straight to SaveManager.ForceSave.
    /// </summary>
    public void ForceSave()
    {
        SaveManager.ForceSave<LandmarksManager, LandmarksSaveData>(this);
    }
}
