/// <summary>Where a coaster track being loaded comes from, which decides what CoasterLoader and CoasterEditor build for it.</summary>
public enum CoasterLoadingType
{
    loadingFromPark,
    loadingFromBox,
    loadingFromBlueprint,
    loadingFromEdition,
    loadingSoft,
    loadingSimplified,
}
