using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A class that defines a fence connector.
/// </summary>
public class ParkFenceConnector : MonoBehaviour
{
    #region Member variables

    // List that contains all the park fences references
    private List<ParkFence> parkFences;

    // Array that contains all the renderers
    private Renderer[]  renderers;

    #endregion    // #region Member variables

    #region Getters & Setters

    /// <summary>
    /// Gets the renderers of the object in an array.
    /// </summary>
    /// <value>The renderers.</value>
    public Renderer[] Renderers
    {
        get { return renderers; }
    }

    #endregion    // #region Getters & Setters

    /// <summary>
    /// This function is called when the script instance is being loaded.
    /// </summary>
    /// <description>Used to initialize any variables or game state before the game starts.</description>
    protected void Awake()
    {
        renderers = gameObject.GetComponentsInChildren<Renderer>();
        parkFences = new List<ParkFence>();
        gameObject.isStatic = true;
    }

    /// <summary>
    /// Adds the specified park fence.
    /// </summary>
    /// <param name="parkFence">The park fence to add.</param>
    public void AddParkFence(ParkFence parkFence)
    {
        // Duplicates are ignored. Awake must have run first, or parkFences is still null.
        if (parkFences.Contains(parkFence))
            return;

        parkFences.Add(parkFence);
    }

    /// <summary>
    /// Updates the presence of the connection.
    /// </summary>
    public void UpdatePresence()
    {
        // The connector is shown while any linked fence is on, and hidden when none is or the list
        // is empty.
        for (int index = 0; index < parkFences.Count; ++index)
        {
            if (parkFences[index].IsOn() == true)
            {
                gameObject.SetActive(true);
                return;
            }
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the connector's game object and releases its fence references.
    /// </summary>
    public void Dispose()
    {
        // After Dispose, parkFences is null, so UpdatePresence and AddParkFence must not be
        // called.
        GameObject.Destroy(gameObject);

        parkFences = null;
    }
}
