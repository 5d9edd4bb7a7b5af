/*
 * Shows one scenario's marker on the park hub map, swapping its mesh between built and unbuilt
 * versions by lock state. Tapping it opens the icon bubbles for its scenario, and each claimed
 * scenario recomputes its lock. InitializeMarker sets the scenario ID these handlers use.
 */
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using UnityEngine;

public class ParkHubScenarioMapMarker : MonoBehaviour
{
    [SerializeField]
    private MeshFilter meshFilter;

    [SerializeField]
    private Mesh builtMesh;

    [SerializeField]
    private Mesh unbuiltMesh;

    private int scenarioID;
    private bool isLocked = true;

    // Start is called before the first frame update
    public virtual void Start()
    {
        InputSystem.onTap += OnTapHandler;
        ScenarioManager.Instance.OnScenarioClaimed += OnScenarioClaimed;
    }
    public virtual void OnDestroy()
    {
        InputSystem.onTap -= OnTapHandler;
        ScenarioManager.Instance.OnScenarioClaimed -= OnScenarioClaimed;
    }

    void OnTapHandler(Vector2 tapPosition)
    {
        Collider itemHit = CameraUtils.RaycastFromInput(tapPosition);
        // Every marker receives every tap, so only the marker whose collider was hit reacts.
        if (itemHit != null
            && itemHit.gameObject == this.gameObject)
        {
            // Open marker UI
            ParkHubIconMarkersManager.Instance.OpenIconMarkerBubbles(scenarioID);
        }
    }

    public void InitializeMarker(int scenarioID, bool isLocked)
    {
        this.scenarioID = scenarioID;

        SetScenarioMarkerLockState(isLocked);
    }
    
    public void SetScenarioMarkerLockState(bool isLocked)
    {
        this.isLocked = isLocked;

        meshFilter.mesh = isLocked ? unbuiltMesh : builtMesh; 
    }

    private void OnScenarioClaimed()
    {
        // With UnlockedScenariosNumber 3, ID 2 unlocks and ID 3 stays locked; IDs at or past
        // Scenarios.Count stay locked regardless.
        bool shouldBeLocked = Account.Instance.UnlockedScenariosNumber <= scenarioID 
            || !(ScenarioManager.Instance.Scenarios.Count > scenarioID);

        SetScenarioMarkerLockState(shouldBeLocked); 
    }
}
