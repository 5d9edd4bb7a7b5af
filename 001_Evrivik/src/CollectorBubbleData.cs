/// <summary>
/// A Data class that holds info about Peeps bubble pop.
/// </summary>

[System.Serializable]
public class CollectorBubbleData
{
    #region public Variables
    /// <summary>
    /// Serialized float delay; no range or unit is enforced.
    /// </summary>
    public float bubbleDelay;
    #endregion
}
