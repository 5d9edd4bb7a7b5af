namespace Evrivik.RCTM.Seasonal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Abstract class to handle seasonal ground materials.
    /// Strongly typed to the seasonal categories.
    /// </summary>
    public abstract class SeasonalGroundMaterial : SeasonalMaterial
    {
        /// <summary>
        /// Indexed by seasonalIndex; an entry that is null or empty leaves the current material
        /// unchanged.
        /// </summary>
        [Space]
        [SerializeField]
        [Tooltip("In the same order as the seasonal keys on EnvironmentMaterialSwitcher")]
        protected string[] resourcesMaterial;

        /// <summary>
        /// Triggers when this ground material should use seasonal material based on a seasonal key on enum.
        /// </summary>
        /// <param name="seasonalIndex">Index of the key on seasonal material enum.</param>
        public abstract void EnableSeasonal(int seasonalIndex);

        /// <summary>
        /// Triggers when this ground material should use default material based on category.
        /// </summary>
        public abstract void DisableSeasonal();

        /// <summary>
        /// Registers with the manager so seasonal switches reach every live ground.
        /// </summary>
        public override void Awake()
        {
            SeasonalManager.Instance.RegisterSeasonalGroundMaterial(this);
        }

        public void OnDestroy()
        {
            SeasonalManager.Instance.UnregisterSeasonalGroundMaterial(this);
        }
    }

    /// <summary>
    /// Seasonal ground material for INSIDE category.
    /// Keeping a central default reference, so every time a new seasonal is replaced, the base can be reset instantly.
    /// </summary>
    public class SeasonalInsideGroundMaterial : SeasonalGroundMaterial
    {
        /// <summary>
        /// Static so every inside ground shares one loaded material per path and a single default.
        /// </summary>
        private static Dictionary<string, Material> sharedMat = new Dictionary<string, Material>();
        private static Material defaultMaterial;

        public override void Awake()
        {
            InitializeReferences();

            // The first instance records its material as the default for all instances; later
            // instances are reset to it, so they start unseasoned even if they were authored
            // otherwise.
            if (rendererInstance != null && defaultMaterial == null)
            defaultMaterial = rendererInstance.sharedMaterial;
            else if (rendererInstance != null) rendererInstance.sharedMaterial = defaultMaterial;

            base.Awake();
        }

        public override void EnableSeasonal(int seasonalIndex)
        {
            Material seasonalMaterial = null;

            if (resourcesMaterial[seasonalIndex] != null && resourcesMaterial[seasonalIndex] != string.Empty)
            {
                // Resources.Load takes paths without an extension, so the extension is stripped;
                // the stripped path also serves as the cache key.
                var cache = Path.ChangeExtension(resourcesMaterial[seasonalIndex], null);
                Material seasonalMat;
                sharedMat.TryGetValue(cache, out seasonalMat);
                // A failed load caches null and is retried on the next call.
                if (seasonalMat == null)
                {
                    var asset = Resources.Load<Material>(cache);
                    sharedMat[cache] = asset;
                    seasonalMat = asset;

                }
                seasonalMaterial = seasonalMat;
            }

            // When no material loads, the renderer keeps its current material instead of reverting
            // to the default.
            if (rendererInstance != null && seasonalMaterial != null)
                rendererInstance.sharedMaterial = seasonalMaterial;
        }

        public override void DisableSeasonal()
        {
            if (rendererInstance != null && defaultMaterial != null)
                rendererInstance.sharedMaterial = defaultMaterial;
        }
    }
}
