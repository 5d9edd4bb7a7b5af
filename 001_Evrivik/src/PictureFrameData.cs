/// <summary>
/// A Data class that holds info about a picture frame.
/// </summary>

using System.Linq.Expressions;
using UnityEngine;

[System.Serializable]
public class PictureFrameData
{

    #region public Variables
    public bool isIn;
    public string identificationName;
    /// <summary>
    /// A FilterEnum value kept apart from the filter string below; the class keeps no link between
    /// them.
    /// </summary>
    public Evrivik.RCTM.GeneratedEnums.FilterEnum seasonal;
    public string filter;
    /// <summary>
    /// The four corner images, the background and the icon are plain string names; none are checked
    /// here.
    /// </summary>
    public string topLeftImage;
    public string topRightImage;
    public string bottomLeftImage;
    public string bottomRightImage;
    public string backgroundImage;
    public string icon;
    public string locid;
    public string lockLocid;
    #endregion
}
