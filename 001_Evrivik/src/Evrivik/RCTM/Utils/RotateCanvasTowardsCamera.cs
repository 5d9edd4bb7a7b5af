/*
 * Each frame, turns this object to match the main camera's facing and up direction; skips the
 * frame when no main camera exists.
 */
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
    public class RotateCanvasTowardsCamera : MonoBehaviour
    {
        public void Update()
        {
            if (Camera.main == null)
            {
                return;
            }
      
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
        }
    }
}
