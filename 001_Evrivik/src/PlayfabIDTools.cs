/// <summary>
/// Formats PlayFab ids for display and input. Both methods first strip spaces and dashes.
/// PlayfabIDWithDashes then inserts a dash after every four characters, offsetting each insert
/// position by the dashes already added, and trims a trailing dash. For example, "ABCD1234EFGH"
/// gets dashes at 4, 9 and 14, giving "ABCD-1234-EFGH" once the trailing dash is trimmed, and
/// "ABCDEF" becomes "ABCD-EF".
/// </summary>
public class PlayfabIDTools
{
    public static readonly string DashCharacter = "-";
    public static readonly string EmptyCharacter = string.Empty;
    public static readonly string SpaceCharacter = " ";

    public const byte CharacterNumberLimit = 24;
    public const byte CharactersInGroupsOf = 4;


    public static string PlayfabIDWithDashes(string playfabIDWithDashes)
    {
        string playfabIDWithDashesCleared = RemoveUnwantedCharacters(playfabIDWithDashes);

        var groups = (int)((playfabIDWithDashesCleared.Length) / CharactersInGroupsOf);

        for (var i = 0; i < groups; i++)
        {
            playfabIDWithDashesCleared = playfabIDWithDashesCleared.Insert(((int)(i + 1) * CharactersInGroupsOf) + (i), DashCharacter);
        }

        playfabIDWithDashesCleared = playfabIDWithDashesCleared.TrimEnd('-');

        return playfabIDWithDashesCleared;
    }


    public static string GetCleanPlayfabID(string playfabIDWithoutDashes)
    {
        return RemoveUnwantedCharacters(playfabIDWithoutDashes);
    }

    private static string RemoveUnwantedCharacters(string playfabID)
    {
        string playfabIDCleared = playfabID;
        playfabIDCleared = playfabIDCleared.Replace(SpaceCharacter, EmptyCharacter);
        playfabIDCleared = playfabIDCleared.Replace(DashCharacter, EmptyCharacter);

        return playfabIDCleared;
    }
}
