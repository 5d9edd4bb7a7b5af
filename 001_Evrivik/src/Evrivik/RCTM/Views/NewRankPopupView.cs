/*
 * Shows a popup announcing the player's new leaderboard rank. UpdateView takes a
 * NewRankLeaderboardData, uses its rank to pick one of four title and message localization keys
 * and one rank image, and fills the message with the player's name and the localized global or
 * local board label. Closing by the back button or UI_CloseView asks the ViewManager to remove the
 * view by its numeric id. TransitionOut marks the popup as shown and dispatches the normal game
 * state before the base transition runs.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Social;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Views
{
    public class NewRankPopupView : BaseView
    {
        [SerializeField] private Text rankedText;
        [SerializeField] private Text messageText;
        [SerializeField] private Image[] rankImages;

        /// <summary>
        /// Indexes 0 to 2 hold ranks 1 to 3, and index 3 serves every rank above 3; both arrays and
        /// rankImages share this indexing.
        /// </summary>
        private string[] rankTitleLocalization = { "view__leaderboard_pop_up__first", "view__leaderboard_pop_up__second", "view__leaderboard_pop_up__third", "view__leaderboard_pop_up__ten" };
        private string[] rankMessageLocalization = { "view__leaderboard_pop_up__first_message", "view__leaderboard_pop_up__second_message", "view__leaderboard_pop_up__third_message", "view__leaderboard_pop_up__ten_message" };

        /// <summary>
        /// Identifier this popup is registered under in the ViewManager; UI_CloseView removes the
        /// view by it.
        /// </summary>
        private const int NewRankPopupViewName = -468509435;

        private static readonly string GlobalRanking = "view__leaderboard_global";
        private static readonly string LocalRanking = "view__leaderboard_local";

        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            base.TransitionIn(onInComplete);
        }

        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            LeaderboardsManager.Instance.HasPopupBeenShown = true;
            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState, null);
            base.TransitionOut(onOutComplete);
        }

        public override void OnBackButtonPressedCallBack()
        {
            base.OnBackButtonPressedCallBack();
            UI_CloseView();
        }

        public override void UpdateView(object data)
        {
            if (data is NewRankLeaderboardData)
            {
                SetRankedData((NewRankLeaderboardData)data);
            }
        }

        private void SetRankedData(NewRankLeaderboardData data)
        {
            // Maps the rank onto the arrays' index: rank 1 gives 0, rank 3 gives 2, and rank 7
            // gives 3, the shared key for all higher ranks.
            int rank = data.rank > 3 ? 3 : data.rank - 1;
            rankedText.text = Localization.Instance.GetLocalizedString(rankTitleLocalization[rank]);
            string type = Localization.Instance.GetLocalizedString(data.type == LeaderboardType.Global ? GlobalRanking : LocalRanking);
            // The localized message is a format string that receives the player name as argument 0
            // and the localized board label as argument 1.
            messageText.text = string.Format(Localization.Instance.GetLocalizedString(rankMessageLocalization[rank]), data.name, type);

            // Only the image at the computed index stays active; with rank 7 only rankImages[3] is
            // shown.
            for (int idx = 0, imax = rankImages.Length; idx < imax; ++idx)
            {
                rankImages[idx].gameObject.SetActive(idx == rank);
            }
        }

        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView(NewRankPopupViewName);
        }
    }
}
