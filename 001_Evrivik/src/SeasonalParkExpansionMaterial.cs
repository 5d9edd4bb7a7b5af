/*
 * Park expansion renderer that records one default material for all instances of the class and
 * restores it when the seasonal look is turned off.
 */
using UnityEngine;

public class SeasonalParkExpansionMaterial : SeasonalSpecificMaterial
{
    private static Material defaultMaterial;

    public override void Awake()
    {
        // base.Awake resolves the renderer and registers before the default is captured.
        base.Awake();

        if (rendererInstance != null)
        {
            if (defaultMaterial == null)
                defaultMaterial = rendererInstance.sharedMaterial;
            else
                rendererInstance.sharedMaterial = defaultMaterial;
        }
    }

    public override void DisableSeasonal()
    {
        if (rendererInstance != null && defaultMaterial != null)
            rendererInstance.sharedMaterial = defaultMaterial;
    }
}
