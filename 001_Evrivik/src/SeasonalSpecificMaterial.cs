/*
 * Base for renderers that take a per-season material by the index the switcher chooses, and stay
 * registered as specific materials while alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public abstract class SeasonalSpecificMaterial : SeasonalMaterial
{
	[Space(15)]
    [SerializeField, Tooltip("In the same order as the seasonal keys on EnvironmentMaterialSwitcher")] 
    private string[] resourcesMaterial;
    /// <summary>
    /// Cache shared by all subclasses, keyed by extension-less path; failed loads stay null and are
    /// retried.
    /// </summary>
    private static Dictionary<string, Material> sharedMat = new Dictionary<string, Material>();


    /// <summary>
    /// Replaces SeasonalMaterial.Awake without calling it, so the object is not registered as a
    /// plain SeasonalMaterial and skips its default-material fallback.
    /// </summary>
    public override void Awake()
    {
        InitializeReferences();

        SeasonalManager.Instance.RegisterSeasonalSpecificMaterial(this);
    }

    /// <summary>
    /// seasonalIndex must lie within resourcesMaterial, which has to list paths in the same order
    /// as the switcher's seasonal keys; an empty entry leaves the renderer unchanged.
    /// </summary>
    public void EnableSeasonal(int seasonalIndex)
    {
        Material material = null;
        if (resourcesMaterial[seasonalIndex] != null && resourcesMaterial[seasonalIndex] != String.Empty)
        {
            String fileName = Path.ChangeExtension(resourcesMaterial[seasonalIndex], null);
            sharedMat.TryGetValue(fileName, out Material mat);
            if (mat == null)
            {
                Material loadedMat = Resources.Load<Material>(fileName);
                sharedMat[fileName] = loadedMat;
                mat = loadedMat;
            }
            material = mat;
        }

        if (rendererInstance != null && material != null)
            rendererInstance.sharedMaterial = material;
    }

    public void OnDestroy()
    {
        SeasonalManager.Instance.UnregisterSeasonalSpecificMaterial(this);
    }

    public abstract void DisableSeasonal();
}
