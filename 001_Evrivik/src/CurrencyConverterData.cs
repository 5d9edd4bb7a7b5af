/// <summary>
/// A Data class that holds info about Currency info.
/// </summary>

using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class CurrencyConverterData
{
    #region public Variables
    /// <summary>
    /// Input type and amount pair with the output pair below; ulong amounts can't be negative.
    /// </summary>
    public CurrencyTypeEnum input;
    public ulong inputValue;
    public CurrencyTypeEnum output;
    public ulong outputValue;
    #endregion
}
