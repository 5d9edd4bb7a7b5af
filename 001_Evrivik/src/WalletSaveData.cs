/*
 * Turns a Wallet's balances into a serializable record that is saved to PlayFab and marked as
 * shared, and reads the balances back. CompileSaveData writes only the ulong soft and hard fields.
 * The getters prefer those fields and fall back to the older float and int fields when the ulong
 * field is zero.
 */
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Player;

/// <summary>
/// The save data for wallet.
/// </summary>
[System.Serializable]
public class WalletSaveData : SaveData<Wallet, WalletSaveData>
{
    #region "Variables"
    // Soft & hard currencies
    public float softCurrency;
    public int hardCurrency;

    public ulong softCurrencyUL;
    public ulong hardCurrencyUL;

    // Heart currency, little chips are collected from various missions, events, etc.
    public int heartCurrency;

    // Fame currency
    public ulong fameCurrency;
    #endregion

    #region "Properties"
    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_WALLET; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsShared
    {
        get { return true; }
    }
    #endregion

    /// <summary>
    /// Overwrites four fields and returns this same instance as the payload. softCurrency and
    /// hardCurrency are left as they were.
    /// </summary>
    protected override WalletSaveData CompileSaveData(Wallet walletToSave)
    {
        softCurrencyUL = walletToSave.SoftCurrency;
        hardCurrencyUL = walletToSave.HardCurrency;

        heartCurrency = walletToSave.HeartCurrency;
        fameCurrency = walletToSave.FameCurrency;

        return this;
    }

    public ulong GetSoftCurrency()
    {
        // Zero means the field is unset, so the legacy value is used instead. For example,
        // softCurrencyUL 0 with softCurrency 12.7 returns 12, because the cast truncates. A real
        // balance of 0 also takes this branch.
        if (softCurrencyUL == 0)
        {
            return (ulong) softCurrency;
        }
        else
        {
            return softCurrencyUL;
        }
    }

    /// <summary>
    /// Same fallback as GetSoftCurrency: if hardCurrencyUL is 0, hardCurrency is cast to ulong.
    /// </summary>
    public ulong GetHardCurrency()
    {
        if (hardCurrencyUL == 0)
        {
            return (ulong) hardCurrency;
        }
        else
        {
            return hardCurrencyUL;
        }
    }

    public void ForceSave()
    {
        SaveManager.ForceSave<Wallet, WalletSaveData>(this);
    }
}
