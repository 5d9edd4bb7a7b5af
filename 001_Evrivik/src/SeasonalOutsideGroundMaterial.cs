/*
 * Ground renderer that swaps to a per-season Resources material and reverts to one default shared
 * by every instance of this class.
 */
using Evrivik.RCTM.Seasonal;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class SeasonalOutsideGroundMaterial : SeasonalGroundMaterial
{
    /// <summary>
    /// Static, so the first instance to wake defines the default for every outside ground renderer.
    /// </summary>
    private static Material defaultMaterial;
    private static Dictionary<string, Material> sharedMat = new Dictionary<string, Material>();

    public override void Awake()
    {
        // References are resolved here because the renderer is read before base.Awake runs.
        InitializeReferences();
        if (rendererInstance != null)
        {
            // The first renderer's material becomes the default; each later renderer is
            // overwritten with it, so all instances start identical.
            if (defaultMaterial == null)
                defaultMaterial = rendererInstance.sharedMaterial;
            else
                rendererInstance.sharedMaterial = defaultMaterial;
        }
        base.Awake();
    }

    public override void EnableSeasonal(int seasonalIndex)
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

        // A missing or empty path, or a failed load, leaves the current material in place.
        if (rendererInstance != null && material != null)
            rendererInstance.sharedMaterial = material;
    }

    public override void DisableSeasonal()
    {
        if (rendererInstance != null && defaultMaterial != null)
            rendererInstance.sharedMaterial = defaultMaterial;
    }
}
