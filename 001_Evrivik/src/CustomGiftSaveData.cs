/*
 * Copies a custom gift's items into an array for saving under the custom-gift file, also sent to
 * Playfab; if the items are null, the earlier array is kept.
 */
using System.Linq;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;
using UnityEngine;

public class CustomGiftSaveData : SaveData<CustomGift, CustomGiftSaveData>
{
    public CustomGiftItem[] items;
    
    public override string SAVE_PATH => SaveManager.FILENAME_CUSTOM_GIFT;
    public override bool SaveToPlayfab => true;

    protected override CustomGiftSaveData CompileSaveData(CustomGift customGiftToSave)
    {
        if (customGiftToSave.Items != null) items = customGiftToSave.Items.ToArray();

        return this;
    }
}
