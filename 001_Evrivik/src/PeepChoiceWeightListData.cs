using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A row of the peep choice weight list: how much one criterion counts when a peep picks a ride.
/// </summary>
[System.Serializable]
public class PeepChoiceWeightListData
{
    public ChoiceWeightTypeEnum type;
    public int weight;
}
