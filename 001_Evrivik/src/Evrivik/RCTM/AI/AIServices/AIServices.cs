/*
 * Exposes one shared AIServices object, created on first access through a static property.
 */
using UnityEngine;

namespace Evrivik.RCTM.AI.AIServices
{
    internal class AIServices
    {
        private static AIServices instance;

        /// <summary>
        /// Private, so Instance is the only way to obtain one.
        /// </summary>
        private AIServices(){ }

        public void Initialize(){ }

        public static AIServices Instance
        {
            get {
                if (instance == null)
                    instance = new AIServices();
                return instance;
            }
        }
    }
}
