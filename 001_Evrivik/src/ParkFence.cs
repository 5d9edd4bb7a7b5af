using UnityEngine;

/// <summary>
/// A class used to define a park fence instance.
/// </summary>
public class ParkFence : MonoBehaviour
{
    #region Member variables

    // Array that contains all the renderers of the object
    private Renderer[]  renderers;

    // Is the fence on or off?
    private bool        isOn;

    #endregion    // #region Member variables

    #region Getters & Setters

    /// <summary>
    /// Gets the renderers in an array.
    /// </summary>
    /// <value>The renderers.</value>
    public Renderer[] Renderers
    {
        get { return renderers; }
    }

    public bool IsOn()
    {
        return isOn;
    }

    #endregion    // #region Getters & Setters

    /// <summary>
    /// This function is called on the frame when a script is enabled just before any of the Update methods is called the first time.
    /// </summary>
    private void Start()
    {
        // Renderers stays null until Start runs.
        renderers = gameObject.GetComponentsInChildren<Renderer>();

        // isOn starts false, so a fence is hidden unless it was toggled or set before Start. Start
        // then reapplies that state.
        gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Toggles the presence of the fence.
    /// </summary>
    public void TogglePresence()
    {
        // The flag and the active state always change together.
        isOn = !isOn;
        gameObject.SetActive(isOn);
    }

    public void SetPresence(bool presence)
    {
        isOn = presence;
        gameObject.SetActive(presence);
    }

    /// <summary>
    /// Destroys the fence's game object.
    /// </summary>
    public void Dispose()
    {
        GameObject.Destroy(gameObject);
    }
}
