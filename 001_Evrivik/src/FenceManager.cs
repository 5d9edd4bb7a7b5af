using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Keeps the fences that run along the borders of the park expansion slots (the 4 x 4 slot grid
/// of ParkExpansionManager), with a connector post at each slot corner. A fence stands on an edge
/// between an owned and a not owned slot: toggling a slot flips its four edges, so an edge
/// between two owned slots is off again. The connectors show while any of their fences is on.
/// </summary>
public class FenceManager
{
    #region Member Variables

    // Constants
    private const int       SLOTS_PER_SIDE = 4;
    private const string    PARK_FENCE_PREFAB_PATH = "Environment/ParkFence";
    private const string    PARK_FENCE_CONNECTOR_PREFAB_PATH = "Environment/ParkFenceConnector";
    private const string    PARK_FENCES_PARENT_OBJECT_NAME = "ParkFences";

    // The slots of the starting park, which no expansion covers: they are owned from the start.
    private static readonly Point[] STARTING_PARK_SLOTS = { new Point(1, 0), new Point(2, 0), new Point(1, 1), new Point(2, 1) };

    // Fences along the bottom edge of slot [x, y] (y up to SLOTS_PER_SIDE: the top border).
    private ParkFence[,]            horizontalFences;
    // Fences along the left edge of slot [x, y] (x up to SLOTS_PER_SIDE: the right border).
    private ParkFence[,]            verticalFences;
    // Connector posts at the bottom left corner of slot [x, y].
    private ParkFenceConnector[,]   connectors;

    private GameObject              fencesParent;

    private MaterialPropertyBlock   materialPropertyBlockFences;

    #endregion    // #region Member Variables

    /// <summary>
    /// Creates the fences and connectors of every slot edge and shows those around the starting park.
    /// </summary>
    public void InitFences()
    {
        fencesParent = new GameObject(PARK_FENCES_PARENT_OBJECT_NAME);
        materialPropertyBlockFences = new MaterialPropertyBlock();

        ParkFence fencePrefab = Resources.Load<ParkFence>(PARK_FENCE_PREFAB_PATH);
        ParkFenceConnector connectorPrefab = Resources.Load<ParkFenceConnector>(PARK_FENCE_CONNECTOR_PREFAB_PATH);

        // One slot is PARK_EXPANSION_SIZE tiles of PARK_TILE_SIZE; the grid is centred on the world.
        float slotSize = ParkExpansionManager.PARK_EXPANSION_SIZE * ParkConstants.PARK_TILE_SIZE;
        float gridOrigin = -slotSize * SLOTS_PER_SIDE / 2f;

        horizontalFences = new ParkFence[SLOTS_PER_SIDE, SLOTS_PER_SIDE + 1];
        verticalFences = new ParkFence[SLOTS_PER_SIDE + 1, SLOTS_PER_SIDE];
        connectors = new ParkFenceConnector[SLOTS_PER_SIDE + 1, SLOTS_PER_SIDE + 1];

        for (int x = 0; x <= SLOTS_PER_SIDE; ++x)
        {
            for (int y = 0; y <= SLOTS_PER_SIDE; ++y)
            {
                Vector3 corner = new Vector3(gridOrigin + x * slotSize, 0f, gridOrigin + y * slotSize);

                if (x < SLOTS_PER_SIDE)
                    horizontalFences[x, y] = Object.Instantiate(fencePrefab, corner + new Vector3(slotSize / 2f, 0f, 0f), Quaternion.identity, fencesParent.transform);

                if (y < SLOTS_PER_SIDE)
                    verticalFences[x, y] = Object.Instantiate(fencePrefab, corner + new Vector3(0f, 0f, slotSize / 2f), Quaternion.Euler(0f, 90f, 0f), fencesParent.transform);

                connectors[x, y] = Object.Instantiate(connectorPrefab, corner, Quaternion.identity, fencesParent.transform);
            }
        }

        // Each connector knows the up to four fences that meet at its corner.
        for (int x = 0; x <= SLOTS_PER_SIDE; ++x)
        {
            for (int y = 0; y <= SLOTS_PER_SIDE; ++y)
            {
                if (x < SLOTS_PER_SIDE)
                    connectors[x, y].AddParkFence(horizontalFences[x, y]);
                if (x > 0)
                    connectors[x, y].AddParkFence(horizontalFences[x - 1, y]);
                if (y < SLOTS_PER_SIDE)
                    connectors[x, y].AddParkFence(verticalFences[x, y]);
                if (y > 0)
                    connectors[x, y].AddParkFence(verticalFences[x, y - 1]);

                connectors[x, y].UpdatePresence();
            }
        }

        for (int index = 0; index < STARTING_PARK_SLOTS.Length; ++index)
            ToggleFences(STARTING_PARK_SLOTS[index]);
    }

    /// <summary>
    /// Flips the four fences around the given slot (call it when the slot becomes owned) and
    /// updates the connectors at its corners.
    /// </summary>
    /// <param name="slotPosition">The slot, in slot coordinates (0 to 3, left to right and bottom to top).</param>
    public void ToggleFences(Point slotPosition)
    {
        int x = slotPosition.x;
        int y = slotPosition.y;

        if (horizontalFences == null || x < 0 || y < 0 || x >= SLOTS_PER_SIDE || y >= SLOTS_PER_SIDE)
            return;

        horizontalFences[x, y].TogglePresence();
        horizontalFences[x, y + 1].TogglePresence();
        verticalFences[x, y].TogglePresence();
        verticalFences[x + 1, y].TogglePresence();

        connectors[x, y].UpdatePresence();
        connectors[x + 1, y].UpdatePresence();
        connectors[x, y + 1].UpdatePresence();
        connectors[x + 1, y + 1].UpdatePresence();
    }

    /// <summary>
    /// Tints the fences and connectors that are shown.
    /// </summary>
    public void TintFences(Color colorToTint)
    {
        SetFencesTintColorAndLevel(colorToTint, 0f, true);
    }

    /// <summary>
    /// Gives every fence and connector its own colour back.
    /// </summary>
    public void RemoveFencesTint()
    {
        SetFencesTintColorAndLevel(Color.white, 1f, false);
    }

    /// <summary>
    /// Destroys every fence and connector.
    /// </summary>
    public void Dispose()
    {
        if (horizontalFences != null)
        {
            foreach (ParkFence fence in horizontalFences)
                fence.Dispose();
            foreach (ParkFence fence in verticalFences)
                fence.Dispose();
            foreach (ParkFenceConnector connector in connectors)
                connector.Dispose();
        }

        horizontalFences = null;
        verticalFences = null;
        connectors = null;

        if (fencesParent != null)
            GameObject.Destroy(fencesParent);

        fencesParent = null;
    }

    private void SetFencesTintColorAndLevel(Color colorToTint, float level, bool onlyShown)
    {
        if (horizontalFences == null)
            return;

        materialPropertyBlockFences.SetFloat(Park.TogglePropertyID, level);
        materialPropertyBlockFences.SetColor(Park.ColorPropertyID, colorToTint);

        List<Renderer[]> renderers = new List<Renderer[]>();
        foreach (ParkFence fence in horizontalFences)
            if (!onlyShown || fence.IsOn())
                renderers.Add(fence.Renderers);
        foreach (ParkFence fence in verticalFences)
            if (!onlyShown || fence.IsOn())
                renderers.Add(fence.Renderers);
        foreach (ParkFenceConnector connector in connectors)
            if (!onlyShown || connector.gameObject.activeSelf)
                renderers.Add(connector.Renderers);

        for (int index = 0; index < renderers.Count; ++index)
        {
            // A fence gets its renderers in its Start; one not started yet has none to tint.
            if (renderers[index] == null)
                continue;

            for (int rendererIndex = 0; rendererIndex < renderers[index].Length; ++rendererIndex)
                renderers[index][rendererIndex].SetPropertyBlock(materialPropertyBlockFences);
        }
    }
}
