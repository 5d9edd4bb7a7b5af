using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>The coaster builder's panel about the current challenge; the view hides it outside the main park.</summary>
    public class ChallengeWidget : MonoBehaviour
    {
    }
}
