// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects): the bloom camera effect, a component that draws nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>The camera's bloom; the game only switches it on and off.</summary>
    public class BloomOptimized : MonoBehaviour
    {
    }
}
