/// <summary>
/// Class responsible for common Billboard Landmark functionalities.
/// It extends LandmarkBuildinng to inherit functionallities to be used later in logic.
/// </summary>
public class BillboardLandmark : LandmarkBuilding 
{
    #region Lifecycle
    /// <summary>
    /// Adds no behaviour of its own; everything comes from LandmarkBuilding.
    /// </summary>
    public BillboardLandmark() : base() { }
    #endregion
}
