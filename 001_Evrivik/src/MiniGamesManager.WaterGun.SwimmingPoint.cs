/*
 * Marks a spot where a swimming object appears, with a scale for it.
 */
using UnityEngine;

public class SwimmingPoint : MonoBehaviour
{
    [HideInInspector]
    public SwimmingObject swimmingObject;

    public float scaling = 1f;
}
