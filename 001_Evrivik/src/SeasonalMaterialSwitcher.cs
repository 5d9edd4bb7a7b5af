/*
 * Picks the material set for the current season and pushes it to registered renderers. The
 * serialized seasonal keys and resourcesMaterial form parallel arrays: the index of the key equal
 * to the season enum's name selects the Resources path applied to every registered
 * SeasonalMaterial. The same index is passed to each registered specific and ground material,
 * which keep their own per-index lists. DisableSeasonal restores the default material and tells
 * the specific and ground materials to revert. Registration fills the three lists and Enable or
 * Disable then walks them, so objects must register before the call to be affected.
 */
using Evrivik.RCTM.Seasonal;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrivik.RCTM.Debugging;

public class SeasonalMaterialSwitcher : MonoBehaviour
{
    [SerializeField]
    private Material defaultMaterial;
    [SerializeField]
    private string defaultResourcesMaterial;

    [Space(15)]
    [SerializeField]
    private string[] seasonal;

    [Space(15)]
    [SerializeField, Tooltip("In the same order as the seasonal keys")] 
    private string[] resourcesMaterial;

    /// <summary>
    /// Renderers whose whole material is swapped; RegisterSeasonalMaterial adds with no duplicate
    /// check, so an object added twice is switched twice.
    /// </summary>
    private List<SeasonalMaterial> seasonalSwitchingMaterials = new List<SeasonalMaterial>();
    private List<SeasonalSpecificMaterial> seasonalSpecificMaterials = new List<SeasonalSpecificMaterial>();
    private List<SeasonalGroundMaterial> seasonalGroundMaterials = new List<SeasonalGroundMaterial>();
    /// <summary>
    /// Static, so every switcher shares one cache keyed by the extension-less Resources path; a
    /// failed load is stored as null, and because a null hit triggers a load, that path is retried
    /// on each later call.
    /// </summary>
    private static Dictionary<string, Material> sharedMat = new Dictionary<string, Material>();

    private void OnDestroy()
    {
        // Only this list is cleared; the specific and ground lists keep their entries.
        seasonalSwitchingMaterials.Clear();
    }

    public void EnableSeasonal()
    {
        // Without a default material or a default Resources path nothing happens here, and the
        // specific and ground materials are not updated either; the same holds when no
        // SeasonalMaterial is registered.
        if (defaultMaterial != null || (defaultResourcesMaterial != null && defaultResourcesMaterial != String.Empty))
        {
            if (seasonalSwitchingMaterials.Count > 0)
            {
                // Season None or seasonal effects turned off fall back to restoring the defaults.
                if (SeasonalManager.Instance.SeasonEnum != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && !SeasonalManager.Instance.IsSeasonalFXDisabled)
                {
                    String enumKey = SeasonalManager.Instance.SeasonEnum.ToString();

                    int seasonalLength = seasonal.Length;
                    // Only the first key equal to the enum name is used; if none matches, no
                    // renderer changes.
                    for (int i = 0; i < seasonalLength; ++i)
                    {
                        if (seasonal[i] == enumKey)
                        {
                            Material material = null;
                            if (resourcesMaterial[i] != null && resourcesMaterial[i] != String.Empty)
                            {
                                // Resources.Load takes a path without extension, so for example
                                // "Seasonal/Ground.mat" becomes "Seasonal/Ground".
                                String fileName = Path.ChangeExtension(resourcesMaterial[i], null);
                                sharedMat.TryGetValue(fileName, out Material mat);
                                if (mat == null)
                                {
                                    Material loadedMat = Resources.Load<Material>(fileName);
                                    sharedMat[fileName] = loadedMat;
                                    mat = loadedMat;
                                }
                                material = mat;
                            }

                            if (material != null)
                            {
                                foreach (SeasonalMaterial seasonalMaterial in seasonalSwitchingMaterials)
                                {
                                    if (seasonalMaterial != null)
                                        seasonalMaterial.SwitchMaterial(material);
                                }
                            }
                            else
                            {
                                DebugTools.LogError("SeasonalMaterialSwitcher - Error loading material for seasonal key: " + enumKey);
                            }

                            // Specific and ground materials get the index even when the
                            // whole-material load above failed.
                            foreach(SeasonalSpecificMaterial seasonalSpecificMaterial in seasonalSpecificMaterials)
                            {
                                seasonalSpecificMaterial.EnableSeasonal(i);
                            }

                            foreach(SeasonalGroundMaterial seasonalGroundMaterial in seasonalGroundMaterials)
                            {
                                seasonalGroundMaterial.EnableSeasonal(i);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    DisableSeasonal();
                }
            }
        }
    }

    /// <summary>
    /// Updates only the specific materials to the current season's index, skipping the
    /// default-material and registration guards; with season None or effects disabled it does
    /// nothing rather than reverting.
    /// </summary>
    public void EnableSeasonalForSpecificMaterialOnly()
    {
        if (SeasonalManager.Instance.SeasonEnum != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && !SeasonalManager.Instance.IsSeasonalFXDisabled)
        {
            String enumKey = SeasonalManager.Instance.SeasonEnum.ToString();

            int seasonalLength = seasonal.Length;
            for (int i = 0; i < seasonalLength; ++i)
            {
                if (seasonal[i] == enumKey)
                {
                    foreach (SeasonalSpecificMaterial seasonalSpecificMaterial in seasonalSpecificMaterials)
                    {
                        seasonalSpecificMaterial.EnableSeasonal(i);
                    }

                    break;
                }
            }
        }
    }

    public void DisableSeasonal()
    {
        if (defaultMaterial != null || (defaultResourcesMaterial != null && defaultResourcesMaterial != String.Empty))
        {
            if (seasonalSwitchingMaterials.Count > 0)
            {
                // The default Resources material is loaded once and kept in defaultMaterial, so
                // later calls skip the load.
                if (defaultMaterial == null)
                {
                    String fileName = Path.ChangeExtension(defaultResourcesMaterial, null);
                    defaultMaterial = Resources.Load<Material>(fileName);
                }

                if (defaultMaterial != null)
                {
                    foreach (SeasonalMaterial seasonalMaterial in seasonalSwitchingMaterials)
                    {
                        if (seasonalMaterial != null)
                            seasonalMaterial.SwitchMaterial(defaultMaterial);
                    }
                }
                else
                {
                    DebugTools.LogError("SeasonalMaterialSwitcher - Error loading default material");
                }
            }
        }

        // Runs outside the guards above, so specific and ground materials revert even when this
        // switcher has no default or no SeasonalMaterial.
        foreach(SeasonalSpecificMaterial seasonalSpecificMaterial in seasonalSpecificMaterials)
        {
            seasonalSpecificMaterial.DisableSeasonal();
        }

        foreach(SeasonalGroundMaterial seasonalGroundMaterial in seasonalGroundMaterials)
        {
            seasonalGroundMaterial.DisableSeasonal();
        }
    }

    public void RegisterSeasonalMaterial(SeasonalMaterial seasonalMaterial)
    {
        seasonalSwitchingMaterials.Add(seasonalMaterial);
    }

    public void RegisterSeasonalSpecificMaterial(SeasonalSpecificMaterial seasonalSpecificMaterial)
    {
        seasonalSpecificMaterials.Add(seasonalSpecificMaterial);
    }

    /// <summary>
    /// Contains then Remove drops only the first occurrence of an object registered more than once.
    /// </summary>
    public void UnregisterSeasonalSpecificMaterial(SeasonalSpecificMaterial seasonalSpecificMaterial)
    {
        if(seasonalSpecificMaterials.Contains(seasonalSpecificMaterial))
        {
            seasonalSpecificMaterials.Remove(seasonalSpecificMaterial);
        }
    }

    public void RegisterSeasonalGroundMaterial(SeasonalGroundMaterial seasonalGroundMaterial)
    {
        seasonalGroundMaterials.Add(seasonalGroundMaterial);
    }

    public void UnregisterSeasonalGroundMaterial(SeasonalGroundMaterial seasonalGroundMaterial)
    {
        if(seasonalGroundMaterials.Contains(seasonalGroundMaterial))
        {
            seasonalGroundMaterials.Remove(seasonalGroundMaterial);
        }
    }
}
