/*
 * Scans an Animator's parameters for an exact, case-sensitive name match and returns false if none
 * matches; despite the class name, the method takes no this parameter.
 */
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
    public static class AnimatorExtensions
    {
        public static bool HasParameter(string paramName, Animator animator)
        {
            foreach (AnimatorControllerParameter param in animator.parameters)
            {
                if (param.name == paramName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
