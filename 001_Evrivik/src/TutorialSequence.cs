/// <summary>
/// Ids of tutorial sequences that views test with TutorialManager.IsSequenceCompleted: the first-park
/// construction steps (the category choice, then claiming the path mission).
/// </summary>
public static class TutorialSequence
{
    public const int PARK_CONSTRUCTION_1_CONSTRUCTION_CATEGORY_SELECTED = 1004;
    public const int PARK_CONSTRUCTION_2_CLAIM_PATH_MISSION = 10042;
}
