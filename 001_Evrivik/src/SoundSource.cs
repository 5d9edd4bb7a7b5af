using UnityEngine;

namespace Evrivik.RCTM.Sound
{
    /// <summary>Marks the object of a park entity's prefab that holds its sounds, and tells which entity it belongs to.</summary>
    public class SoundSource : MonoBehaviour
    {
        [System.NonSerialized]
        public ParkEntityComponent parkEntityComponent;
    }
}
