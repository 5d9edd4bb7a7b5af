// Stand-in for Stan's Assets' SA.Common.Models.WWWTextureLoader: this machine fetches nothing from the network, so each load reports no texture.
using System;
using UnityEngine;

namespace SA.Common.Models
{
    public class WWWTextureLoader
    {
        public Action<Texture2D> OnLoad;

        public static WWWTextureLoader Create()
        {
            return new WWWTextureLoader();
        }

        public void LoadTexture(string url)
        {
            if (OnLoad != null)
            {
                OnLoad(null);
            }
        }
    }
}
