using System.Collections.Generic;
using UnityEngine;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Social.FriendCode;
using Evrivik.RCTM.Sound;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// The social view (friends and leaderboards, see SocialViewFilters); dialogs opened over it,
	/// like AddFriendCodeDialogView, hand the focus back to it when they close.
	/// One list entry (SocialFriendData) is shown per friend, request or leaderboard player of the
	/// selected filter. While the view is shown it listens to FriendCodeSystem, whose callbacks the
	/// request dialog and the back end's answers reach.
	/// </summary>
	public class SocialView : BaseView
	{
		[SerializeField]
		private Transform listContainer;
		[SerializeField]
		private SocialFriendData socialFriendDataPrefab;

		private SocialViewFilters currentFilter = SocialViewFilters.FacebookFriends;
		private List<SocialFriendData> entries = new List<SocialFriendData>();

		//############################################################################################################
		//### MONOBEHAVIOUR METHODS

		/// <summary>
		/// FriendCodeSystem only asks the back end once per refresh interval.
		/// </summary>
		private void Update()
		{
			FriendCodeSystem.UpdateFriendRequests();
		}

		//############################################################################################################
		//### VIEW METHODS

		/// <summary>
		/// A SocialViewFilters value selects that filter; any other data is ignored.
		/// </summary>
		public override void UpdateView(object data)
		{
			if (data is SocialViewFilters)
			{
				SelectFilter((SocialViewFilters)data);
			}
		}

		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

			FriendCodeSystem.OnSuccessCallback += OnFriendCodeSuccessCallback;
			FriendCodeSystem.OnFailCallback += OnFriendCodeFailCallback;
			SocialEventManager.OnLeaderboardRetrieved += OnLeaderboardRetrieved;
			SocialEventManager.OnFriendsRetrieved += RefreshList;

			FriendCodeSystem.GetLatestFriendRequests();
			RefreshList();

			base.TransitionIn(onInComplete);
		}

		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			FriendCodeSystem.OnSuccessCallback -= OnFriendCodeSuccessCallback;
			FriendCodeSystem.OnFailCallback -= OnFriendCodeFailCallback;
			SocialEventManager.OnLeaderboardRetrieved -= OnLeaderboardRetrieved;
			SocialEventManager.OnFriendsRetrieved -= RefreshList;

			MemoryCleaner.CleanMemory();

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

			base.TransitionOut(onOutComplete);
		}

		public override void OnBackButtonPressedCallBack()
		{
			base.OnBackButtonPressedCallBack();
			UI_CloseView();
		}

		//####################################################################################################################
		//### UI CALLBACK

		public void UI_CloseView()
		{
			ViewManager.Instance.RemoveView(viewID);
		}

		/// <summary>
		/// The filter buttons pass a SocialViewFilters value.
		/// </summary>
		public void UI_SelectFilter(int filter)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
			SelectFilter((SocialViewFilters)filter);
		}

		public void UI_AddFriendByCodeButton()
		{
			ViewManager.Instance.AddView(ViewEnum.AddFriendCodeDialogView);
		}

		//############################################################################################################
		//### FILTER AND LIST METHODS

		/// <summary>
		/// The leaderboard filters ask the back end for their board: the global one by park value,
		/// the local one for the player's level. The list is shown again once it arrives.
		/// </summary>
		private void SelectFilter(SocialViewFilters filter)
		{
			currentFilter = filter;
			RefreshList();

			if (filter == SocialViewFilters.GlobalLeaderboard)
			{
				LeaderboardsManager.Instance.GetLeaderboard(LeaderboardsManager.ParkValueStatistic);
			}
			else if (filter == SocialViewFilters.LocalLeaderboard)
			{
				LeaderboardsManager.Instance.GetLeaderboard(string.Format(LeaderboardsManager.LevelParkValueStatistic, Account.Instance.PlayerLevel));
			}
		}

		private void RefreshList()
		{
			for (int i = 0; i < entries.Count; i++)
			{
				Destroy(entries[i].gameObject);
			}
			entries.Clear();

			switch (currentFilter)
			{
				case SocialViewFilters.FacebookFriends:
					foreach (FriendInfo friend in SocialPlatformsManager.Instance.GetFriendsList())
					{
						AddEntry(false, 0, friend.PlayfabInfo.FriendPlayFabId).SetFriendBasicInfo(friend.Name, friend.Level.ToString(), friend.VIP, Localization.Instance.StringFormatParkValue((long)friend.ParkValue));
					}
					break;

				case SocialViewFilters.GlobalLeaderboard:
				case SocialViewFilters.LocalLeaderboard:
					foreach (LeaderboardPlayerInfo player in LeaderboardsManager.Instance.GetLeaderboardPlayersInfo())
					{
						AddEntry(true, player.Rank, player.PlayfabID).SetFriendBasicInfo(player.Name, player.Level.ToString(), player.VIP, Localization.Instance.StringFormatParkValue((long)player.ParkValue));
					}
					break;

				case SocialViewFilters.FriendCodeFriends:
					foreach (string friendId in FriendCodeSystem.FriendCodeFriends)
					{
						AddEntry(false, 0, friendId).SetFriendName(PlayfabIDTools.PlayfabIDWithDashes(friendId));
					}
					break;

				case SocialViewFilters.FriendRequests:
					AddRequestEntries(RequestType.Received, FriendCodeSystem.ReceivedRequests);
					AddRequestEntries(RequestType.Sent, FriendCodeSystem.SentRequests);
					break;
			}
		}

		/// <summary>
		/// Tapping a request opens the request dialog, which answers it (received) or withdraws it
		/// (sent).
		/// </summary>
		private void AddRequestEntries(RequestType requestType, FriendRequestInfo requests)
		{
			foreach (FriendRequestInfoItem request in requests.Requests)
			{
				FriendRequestDialogView.InitializationData dialogData = new FriendRequestDialogView.InitializationData
				{
					RequestType = requestType,
					RequestInfoItem = request
				};

				SocialFriendData entry = AddEntry(false, 0);
				entry.SetFriendName(PlayfabIDTools.PlayfabIDWithDashes(request.friendId));
				entry.SocialFriendButton.onClick.AddListener(() => ViewManager.Instance.AddView(ViewEnum.FriendRequestDialogView, dialogData));
			}
		}

		/// <summary>
		/// Tapping a player's entry visits that player's park.
		/// </summary>
		private SocialFriendData AddEntry(bool isLeaderboard, int rank, string visitedPlayfabId = null)
		{
			SocialFriendData entry = Instantiate(socialFriendDataPrefab, listContainer, false);
			entry.SetFilter(currentFilter);
			entry.SetIsLeaderboardData(isLeaderboard, rank);
			if (visitedPlayfabId != null)
			{
				entry.SocialFriendButton.onClick.AddListener(() => SystemManager.Instance.RequestFriendParkVisit(visitedPlayfabId, entry.Filter));
			}
			entries.Add(entry);
			return entry;
		}

		//############################################################################################################
		//### SOCIAL CALLBACKS

		/// <summary>
		/// A fetch shows the new lists; any other answer (a request sent, accepted, rejected or
		/// deleted, a friend removed) changes them on the back end, so they are fetched again.
		/// </summary>
		private void OnFriendCodeSuccessCallback(FriendCodeEvents friendCodeEvent, string friendID)
		{
			if (friendCodeEvent == FriendCodeEvents.GetFriendRequestSuccess)
			{
				RefreshList();
			}
			else
			{
				FriendCodeSystem.GetLatestFriendRequests();
			}
		}

		/// <summary>
		/// A refused request (one that no longer exists, or between players already linked) means
		/// the cached lists are out of date.
		/// </summary>
		private void OnFriendCodeFailCallback(FriendCodeErrors friendCodeError)
		{
			FriendCodeSystem.GetLatestFriendRequests();
		}

		/// <summary>
		/// LeaderboardsManager opened the loading view when it asked for the board.
		/// </summary>
		private void OnLeaderboardRetrieved()
		{
			ViewManager.Instance.RemoveView(ViewEnum.LeaderboardViewLoadingData);
			RefreshList();
		}
	}
}
