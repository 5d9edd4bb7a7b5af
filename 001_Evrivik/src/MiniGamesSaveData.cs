/*
 * Flattens each mini game's current price iteration and high score into two parallel lists, plus a
 * shared day-end time. The record is saved to the mini-games file and to Playfab.
 */
using System.Collections.Generic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;

public class MiniGamesSaveData : SaveData<MiniGamesManager, MiniGamesSaveData>
{
    public List<int> priceIterations = new List<int>();
    public List<int> scores = new List<int>();

    public string dayEndsInTime;

    public override string SAVE_PATH => SaveManager.FILENAME_MINIGAMES;

    public override bool SaveToPlayfab => true;

    protected override MiniGamesSaveData CompileSaveData(MiniGamesManager miniGamesToSave) 
    {
        priceIterations.Clear();
        scores.Clear();
        
        // Keys are not stored, so a saved entry matches its mini game only by its position in the
        // enumeration of MiniGameDataPerType.
        foreach (var kvp in miniGamesToSave.MiniGameDataPerType)
        {
            priceIterations.Add(kvp.Value.currentPriceIteration);
            scores.Add(kvp.Value.currentHighScore);
        }

        dayEndsInTime = JsonUtilityX.DateTime2String(miniGamesToSave.DayEndsInTime);

        return this;
    }

    public void ForceSave()
    {
        SaveManager.ForceSave<MiniGamesManager, MiniGamesSaveData>(this);
    }
}
