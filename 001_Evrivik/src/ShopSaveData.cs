/*
 * Converts shop state for saving: purchased pack IDs become an array, and each pack start time
 * becomes a date-time string, including ten progression pack slots.
 */
using Evrivik.RCTM.DataManager;

public class ShopSaveData : SaveData<Shop,ShopSaveData>
{
    public string[] purchasedPack;

    public string coasterPackStart;
    public string levelPackStart;
    public string themePackStart;
    public string currentThemePack;

    public string starterPackStart;

    public string progressionPack1Start;
    public string progressionPack2Start;
    public string progressionPack3Start;

    /// <summary>
    /// Fixed at ten slots, matching the loop in CompileSaveData.
    /// </summary>
    public string[] progressionPackStart = new string[10];

    public ShopSaveData()
    {
    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_SHOP; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    protected override ShopSaveData CompileSaveData(Shop shopToSave)
    {
        // A null purchase list leaves the previous array in place.
        if (shopToSave.PurchasedPack != null)
            purchasedPack = shopToSave.PurchasedPack.ToArray();

        // The bound of 10 must not exceed progressionPackStart's length, or the write throws.
        for (int i = 0; i < 10; i++)
        {
            progressionPackStart[i] = shopToSave.GetProgressionPackStart(i).DateTime2String();
        }


        coasterPackStart = shopToSave.CoasterPackStart.DateTime2String();
        levelPackStart = shopToSave.LevelPackStart.DateTime2String();
        themePackStart = shopToSave.ThemePackStart.DateTime2String();

        currentThemePack = shopToSave.CurrentThemePack;
        return this;
    }
}
