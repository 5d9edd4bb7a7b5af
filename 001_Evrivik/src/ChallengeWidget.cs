using UnityEngine;

namespace Evrivik.RCTM.Views
{
    /// <summary>The coaster builder's panel about the current challenge; the view hides it outside the main park.</summary>
    public class ChallengeWidget : MonoBehaviour
    {
        /// <summary>The panel's claim button: pays a resolved challenge (ChallengeManager closes the builder first).</summary>
        public void UI_ClaimButton()
        {
            ChallengeManager.Instance.ClaimRewards();
        }
    }
}
