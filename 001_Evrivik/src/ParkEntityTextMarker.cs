/*
 * Holds the Text that ParkEntityIconMarker fills with heatmap values.
 */
using UnityEngine;

using UnityEngine.UI;

public class ParkEntityTextMarker : MonoBehaviour
{
    [SerializeField] public Text labelText;
}
