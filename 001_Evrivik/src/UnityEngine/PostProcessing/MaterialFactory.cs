/*
 * Caches one material per shader name, creating it on the first request and destroying every
 * cached material on Dispose.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public sealed class MaterialFactory : IDisposable
    {
        private Dictionary<string, Material> m_Materials;

        public MaterialFactory()
        {
            m_Materials = new Dictionary<string, Material>();
        }

        public Material Get(string shaderName)
        {
            Material material;

            // A missing shader throws before anything is cached, so a later call with the same
            // name runs Shader.Find again.
            if (!m_Materials.TryGetValue(shaderName, out material)) {

                Shader shader = Shader.Find(shaderName);

                if (shader == null) {
                    throw new ArgumentException(string.Format("Shader not found ({0})", shaderName));
                }

                // The name keeps the text after the last slash, so "Hidden/Post FX/Bloom" becomes
                // "PostFX - Bloom"; without a slash LastIndexOf gives -1 and the whole name is
                // kept.
                material = new Material(shader)
                {
                    name = string.Format("PostFX - {0}", shaderName.Substring(shaderName.LastIndexOf("/") + 1)),
                    hideFlags = HideFlags.DontSave
                };

                m_Materials.Add(shaderName, material);
            }

            return material;
        }

        public void Dispose()
        {
            var enumerator = m_Materials.GetEnumerator();
            while (enumerator.MoveNext()) {
                var material = enumerator.Current.Value;
                GraphicsUtils.Destroy(material);
            }

            // After clearing, Get can fill the cache again.
            m_Materials.Clear();
        }
    }
}
