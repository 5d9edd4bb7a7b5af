/// <summary>
/// A Data class that holds info about Simulation Medals Bonus.
/// </summary>
[System.Serializable]
public class MedalsBonusData
{
    #region public Variables
    /// <summary>
    /// A serialized integer pair; nothing here bounds valueBonus or ties it to tiers.
    /// </summary>
    public int tiers;
    public int valueBonus;
    #endregion
}
