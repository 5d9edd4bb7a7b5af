/*
 * Holds a material that other code can assign for ghost track display.
 */
using UnityEngine;

public class GhostTrackBehaviour : MonoBehaviour
{
    public Material ghostMat;

}
