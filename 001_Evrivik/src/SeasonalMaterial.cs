using UnityEngine;

/// <summary>
/// Base for renderers whose shared material follows the seasonal event; every instance registers
/// itself with SeasonalManager in Awake.
/// </summary>
public class SeasonalMaterial: MonoBehaviour
{
    [SerializeField]
    protected MeshRenderer rendererInstance;

    public virtual void Awake()
    {
        InitializeReferences();

        // If no material is set to the renderer, the default material of the MeshRenderer is usually by its first material
        // This ensures that we always have a material to use as default
        if (rendererInstance != null && rendererInstance.sharedMaterial == null)
            rendererInstance.sharedMaterial = rendererInstance.material;

        // Registration must come after the default is filled in, since a switch can happen as soon
        // as the manager knows the renderer.
        SeasonalManager.Instance.RegisterSeasonalMaterial(this);
    }

    protected void InitializeReferences()
    {
        if (rendererInstance == null) rendererInstance = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// A null material or missing renderer leaves the current material in place, so a failed load
    /// never blanks a mesh.
    /// </summary>
    public void SwitchMaterial(Material materialToSwitch)
    {
        if(rendererInstance != null && materialToSwitch != null)
        {
            rendererInstance.sharedMaterial = materialToSwitch;
        }
    }
}
