/// <summary>
/// The slots of the mission bubble's popups: the three missions take slots 0 to 2 (their place in
/// MissionManager), and the weekly challenge the slot after them.
/// </summary>
public static class MissionType
{
    public const int WEEKLY_CHALLENGE = 3;
}
