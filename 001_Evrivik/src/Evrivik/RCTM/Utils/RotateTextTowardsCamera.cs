/*
 * Camera-facing rotation with an added public Text reference and no new behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Utils
{
    public class RotateTextTowardsCamera : RotateCanvasTowardsCamera
    {
        public Text text;
    }
}
