/*
 * Shows or hides the casino's water effects as the game switches in and out of the building,
 * heatmap and editor modes. The object listens for GameStateEvent from Start until OnDestroy.
 */
using UnityEngine;

using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;

/// <summary>
/// Class responsible for common Casino Landmark functionalities.
/// It extends LandmarkBuilding to inherit functionallities to be used later in logic.
/// </summary>
public class CasinoLandmark : LandmarkBuilding, IEventObserver
{
    #region Constants
    /// <summary>
    /// Only objects carrying this tag in waterVFX are toggled.
    /// </summary>
    static readonly string TAG_PARK_ENTITY_EXTRA = "ParkEntityExtra";
    #endregion
    
    #region Editor Properties    
    /// <summary>
    /// Assigned in the inspector. SetExtrasEnabled skips null entries and entries without the extra
    /// tag.
    /// </summary>
    [SerializeField] private GameObject[] waterVFX;
    #endregion
    
    #region Lifecycle
    public CasinoLandmark() : base() { }

    public override void Start()
    {
        base.Start();
        // Registration comes after base.Start, and OnDestroy removes it, so no events reach a
        // destroyed object.
        EventSystem.Register(this, typeof(GameStateEvent));
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        EventSystem.Unregister(this, typeof(GameStateEvent));
    }
    #endregion
    
    #region Event Handlers
    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            // Events not listed below leave the effects in their current state.
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                case GameStateEvent.ParkEditorModeState:
                    // Hidden while any of these overlay modes is active.
                    SetExtrasEnabled(false);
                    break;

                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                case GameStateEvent.QuitParkEditorModeState:
                case GameStateEvent.ParkEntered:
                    // Shown again when the mode ends or the park is entered.
                    SetExtrasEnabled(true);
                    break;
            }
        }
    }
    #endregion
    
    #region Private Methods
    private void SetExtrasEnabled(bool enabled)
    {
        foreach (var vfx in waterVFX)
        {
            if (vfx != null && vfx.CompareTag(TAG_PARK_ENTITY_EXTRA))
            {
                vfx.SetActive(enabled);
            }
        }
    }
    #endregion
}
