/*
 * Links the signed-in PlayFab account to the player's gaming network, Facebook and device ID, and
 * unlinks them on request. LinkAllSocialAccounts starts a coroutine that runs three stages in
 * order: gaming network, then Facebook, then device. Each stage sends asynchronous PlayFab
 * requests, and the coroutine polls a static completion flag for that stage every 0.1 s. The
 * Facebook and gaming network stages first read the account info to detect an ID that conflicts
 * with one already linked. When a link fails with an "already claimed" or "already linked" error,
 * the code either retries with ForceLink or asks PlayFab which account owns the external ID.
 * Flags, the pending request kind, the Google error code and the device force mode are all static
 * fields shared by every call.
 */
using PlayFab;
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Social{
/// <summary>
/// Every member is static, so one linking run at a time is assumed: starting LinkAllSocialAccounts
/// again resets the flags that an earlier run is still polling.
/// </summary>
public class SocialAccountLinkingManager {

	/// <summary>
	/// Besides being dispatched on success, whether this has subscribers is used as a gate: the
	/// Facebook failure paths call CancelFacebookConnection only when a listener is attached.
	/// </summary>
	public static Action OnFacebookAccountLinked;
	/// <summary>
	/// Same gating role as OnFacebookAccountLinked: the gaming network failure paths cancel the
	/// connection only when this has subscribers.
	/// </summary>
	public static Action OnGamingNetworkAccountLinked;
	/// <summary>
	/// Raised only from LinkGoogleAccountToPlayfabFailure, when the Google account is claimed
	/// elsewhere and Facebook is not active; that path does not set gamingNetworkLinkCompleted.
	/// </summary>
	public static Action OnGamingNetworkAccountLinkFailed;

	/// <summary>
	/// Set true by the Facebook stage's success, failure, exception and not-connected paths;
	/// RunLinkAllSocialAccounts waits on it before the device stage.
	/// </summary>
	private static bool facebookLinkCompleted;
	private static bool gamingNetworkLinkCompleted;
	private static bool deviceLinkCompleted;
	/// <summary>
	/// Holds the forceLink value of the current device request so LinkDeviceToPlayfabFailure can
	/// tell a first attempt from the forced retry.
	/// </summary>
	private static bool deviceLinkForced;
	/// <summary>
	/// Carries the force decision into StartLinkingGooglePlayToPlayfab; it is reset to Unknown
	/// right after a Google request is issued and on every Google failure path.
	/// </summary>
	private static PlayFabErrorCode currentErrorCode;
	
	private static readonly string account_linking__error__title = "account_linking__error__title";
	private static readonly string account_linking__gm__error = "account_linking__gm__error";
	private static readonly string account_linking__fb__error = "account_linking__fb__error";

	private static readonly string WebAppClientId = "YOUR_WEB_APP_CLIENT_ID.apps.googleusercontent.com";

	/// <summary>
	/// Invokes the event only when it has subscribers, since invoking a null delegate would throw.
	/// </summary>
	public static void DispatchOnFacebookAccountLinked() {
		if (OnFacebookAccountLinked != null) {
			OnFacebookAccountLinked ();
		}
	}

	public static void DispatchOnGamingNetworkAccountLinked() {
		if (OnGamingNetworkAccountLinked != null) {
			OnGamingNetworkAccountLinked ();
		}
	}

	public static void DispatchOnGamingNetworkAccountLinkFailed() {
		if (OnGamingNetworkAccountLinkFailed != null) {
			OnGamingNetworkAccountLinkFailed ();
		}
	}

	/// <summary>
	/// Returns at once; onCompletedAction runs later, from the coroutine, after all three stages
	/// report completion.
	/// </summary>
	public static void LinkAllSocialAccounts(Action onCompletedAction) {
		CoroutineRunner.RunCoroutine (RunLinkAllSocialAccounts(onCompletedAction));
	}

	/// <summary>
	/// The flags are cleared first so a true value left from a previous run cannot let a stage skip
	/// its wait.
	/// </summary>
	private static IEnumerator RunLinkAllSocialAccounts(Action onCompletedAction) {
		facebookLinkCompleted = false;
		gamingNetworkLinkCompleted = false;
		deviceLinkCompleted = false;
		// One WaitForSeconds instance is reused for every poll, so each loop checks its flag about
		// ten times a second.
		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.1f);
		// false selects the gaming network branch of GetAccountInfo; that branch sets
		// gamingNetworkLinkCompleted either directly or through the link callbacks.
		GetAccountInfo (false);
		while (!gamingNetworkLinkCompleted) {
			yield return waitForSecondsInstance;
		}
		GetAccountInfo (true);
		while (!facebookLinkCompleted) {
			yield return waitForSecondsInstance;
		}
		// The first device attempt is unforced; LinkDeviceToPlayfabFailure may issue one forced
		// retry before deviceLinkCompleted is set.
		LinkDeviceToPlayfab (false);
		while (!deviceLinkCompleted) {
			yield return waitForSecondsInstance;
		}
		// Called without a null check, so callers must pass a non-null action.
		onCompletedAction ();
	}

	#region FacebookLinkMethods

	private static void StartLinkFacebookAccountToPlayfab() {
		CoroutineRunner.RunCoroutine (RunLinkFacebookAccountToPlayfab());
	}

	/// <summary>
	/// When the last connectivity check failed, this waits frame by frame until a new check starts,
	/// then until it finishes, before trying to link.
	/// </summary>
	private static IEnumerator RunLinkFacebookAccountToPlayfab() {
		if(!ConnectionManager.GetLastInternetConnectionCheckResult())
		{
			while (!ConnectionManager.StartCheckForInternetConnection(string.Empty))
			{
				yield return null;
			}

			while (!ConnectionManager.checkingDone)
			{
				yield return null;
			}
		}
		// LinkFacebookAccountToPlayfab reads the check result again, so a check that still fails
		// takes its not-connected path and marks the stage complete.
		LinkFacebookAccountToPlayfab (false);
	}

	/// <summary>
	/// Links with the current Facebook access token. An unforced link is tried first; a forced link
	/// follows only after the ownership lookup finds no PlayFab owner for this Facebook ID.
	/// </summary>
	public static void LinkFacebookAccountToPlayfab(bool forceLink) {
		if (ConnectionManager.GetLastInternetConnectionCheckResult() && IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive) {
			LinkFacebookAccountRequest request = new LinkFacebookAccountRequest {
				AccessToken = SPFacebook.Instance.AccessToken,
				ForceLink = forceLink
			};
			// If the call throws, neither callback will run, so the stage is marked complete here
			// to keep RunLinkAllSocialAccounts from waiting forever.
			try {
				PlayFabClientAPI.LinkFacebookAccount (request, LinkFacebookAccountToPlayfabSuccess, LinkFacebookAccountToPlayfabFailure);
			} catch (Exception) {
				facebookLinkCompleted = true;
				if (OnFacebookAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelFacebookConnection ();
				}
			}
		} else {
			facebookLinkCompleted = true;
			if (OnFacebookAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelFacebookConnection ();
			}
		}
	}

	private static void LinkFacebookAccountToPlayfabSuccess(LinkFacebookAccountResult result) {
		facebookLinkCompleted = true;
        DispatchOnFacebookAccountLinked ();
	}

	/// <summary>
	/// The error message is always shown. A claim conflict leads to an ownership lookup and leaves
	/// the flag unset for now; any other error ends the stage.
	/// </summary>
	private static void LinkFacebookAccountToPlayfabFailure(PlayFabError error) {
		SocialPlatformsUtil.displayPlayfabErrorMessage (error);
		if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked) {
			GetPlayFabIDsFromFacebookIDs();
		} else {
			facebookLinkCompleted = true;
			if (OnFacebookAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelFacebookConnection ();
			}
		}
	}

	private static void GetPlayFabIDsFromFacebookIDs() {
		if (IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive) {
			GetPlayFabIDsFromFacebookIDsRequest request = new GetPlayFabIDsFromFacebookIDsRequest {
				FacebookIDs =  new List<string>{SPFacebook.Instance.UserId /*Facebook IDs!*/}
			};
			try {
				PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs (request, GetPlayFabIDsFromFacebookIDsSuccess, GetPlayFabIDsFromFacebookIDsFailure);
			} catch (Exception) {
				facebookLinkCompleted = true;
				if (OnFacebookAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelFacebookConnection ();
				}
			}
		} else {
			facebookLinkCompleted = true;
			if (OnFacebookAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelFacebookConnection ();
			}
		}
	}

	/// <summary>
	/// Looks for the pair whose FacebookId equals the current user's ID. Example: one pair with a
	/// matching FacebookId and a null PlayFabId gives LinkFacebookAccountToPlayfab(true). A
	/// non-null PlayFabId instead fetches that account's basic info, and the flag is not set here.
	/// </summary>
	private static void GetPlayFabIDsFromFacebookIDsSuccess(GetPlayFabIDsFromFacebookIDsResult result) {

		bool foundMatch = false;
		foreach (FacebookPlayFabIdPair pair in result.Data) {
			if (SPFacebook.Instance.UserId == pair.FacebookId) {
				if (pair.PlayFabId == null) {
					LinkFacebookAccountToPlayfab(true);
				} else {
					SocialPlatformsManager.Instance.GetPlayfabBasicUserInformation(pair.PlayFabId, true);
				}
				foundMatch = true;
				break;
			}
		}
		// The flag is set before the forced link is sent, so RunLinkAllSocialAccounts can move on
		// without waiting for that request's callback.
		if (!foundMatch) {
			facebookLinkCompleted = true;
			LinkFacebookAccountToPlayfab(true);
		}
	}

	private static void GetPlayFabIDsFromFacebookIDsFailure(PlayFabError error) {
		facebookLinkCompleted = true;
		if (OnFacebookAccountLinked != null) {
			SocialPlatformsManager.Instance.CancelFacebookConnection ();
		}
	}

	#endregion

	#region GamingNetworkLinkMethods

	/// <summary>
	/// IPhonePlayer uses Game Center; every other platform, the editor included, takes the Google
	/// path.
	/// </summary>
	public static void LinkGamingNetworkToPlayfab(bool forceLink) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			LinkGameCenterAccountToPlayfab (forceLink);
		} else {
			StartLinkingGooglePlayToPlayfab(forceLink);
		}
	}

	/// <summary>
	/// The request uses UM_GameServiceManager's player ID, while the ownership lookup and the
	/// account-info check use GetGamingNetworkID.
	/// </summary>
	private static void LinkGameCenterAccountToPlayfab(bool forceLink) {
		if (IsPlayfabConnected () && IsGamingNetworkConnected ()) {
			LinkGameCenterAccountRequest request = new LinkGameCenterAccountRequest {
				GameCenterId = UM_GameServiceManager.Instance.Player.PlayerId,
				ForceLink = forceLink
			};
			try {
				PlayFabClientAPI.LinkGameCenterAccount (request, LinkGameCenterAccountToPlayfabSuccess, LinkGameCenterAccountToPlayfabFailure);
			} catch (Exception) {
				gamingNetworkLinkCompleted = true;
				if (OnGamingNetworkAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
				}
			}
		} else {
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	private static void LinkGameCenterAccountToPlayfabSuccess (LinkGameCenterAccountResult result){
		gamingNetworkLinkCompleted = true;
		DispatchOnGamingNetworkAccountLinked ();
	}

	/// <summary>
	/// On a claim conflict with Facebook active, this retries forced through
	/// LinkGamingNetworkToPlayfab; without Facebook, it first asks which PlayFab account owns the
	/// Game Center ID.
	/// </summary>
	private static void LinkGameCenterAccountToPlayfabFailure(PlayFabError error) {
		SocialPlatformsUtil.displayPlayfabErrorMessage (error);
		if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked) {
			if (SocialPlatformsManager.Instance.IsFacebookConnectionActive) {
				LinkGamingNetworkToPlayfab(true);
			} else {
				GetPlayFabIDsFromGameCenterIDs();
			}
		} else {
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	private static void GetPlayFabIDsFromGameCenterIDs() {
		if (IsPlayfabConnected () && IsGamingNetworkConnected ()) {
			GetPlayFabIDsFromGameCenterIDsRequest request = new GetPlayFabIDsFromGameCenterIDsRequest {
				
				GameCenterIDs =  new List<string>{SocialPlatformsManager.Instance.GetGamingNetworkID() /*Game Center IDs!*/}
			};
			try {
				PlayFabClientAPI.GetPlayFabIDsFromGameCenterIDs (request, GetPlayFabIDsFromGameCenterIDsSuccess, GetPlayFabIDsFromGameCenterIDsFailure);
			} catch (Exception) {
				gamingNetworkLinkCompleted = true;
				if (OnGamingNetworkAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
				}
			}
		} else {
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	/// <summary>
	/// Mirrors the Facebook lookup: an unowned match is force-linked, an owned match fetches the
	/// owner's basic info, and no match sets the flag before a forced link.
	/// </summary>
	private static void GetPlayFabIDsFromGameCenterIDsSuccess(GetPlayFabIDsFromGameCenterIDsResult result) {
		bool foundMatch = false;
		foreach(GameCenterPlayFabIdPair pair in result.Data) {
			if(SocialPlatformsManager.Instance.GetGamingNetworkID() == pair.GameCenterId) {
				if(pair.PlayFabId == null) {
					LinkGameCenterAccountToPlayfab (true);
				} else {
					SocialPlatformsManager.Instance.GetPlayfabBasicUserInformation(pair.PlayFabId, false);
				}
				foundMatch = true;
				break;
			}
		}
		if (!foundMatch) {
			gamingNetworkLinkCompleted = true;
			LinkGamingNetworkToPlayfab (true);
		}
	}

	private static void GetPlayFabIDsFromGameCenterIDsFailure(PlayFabError error) {
		gamingNetworkLinkCompleted = true;
		if (OnGamingNetworkAccountLinked != null) {
			SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
		}
	}

		/// <summary>
		/// currentErrorCode is only ever set to LinkedAccountAlreadyClaimed on the line below, and
		/// it is reset after each request, so the forced branch is taken exactly when forceLink is
		/// true.
		/// </summary>
		private static void StartLinkingGooglePlayToPlayfab(bool forceLink){
			if (IsPlayfabConnected () && IsGamingNetworkConnected ()) {
					if (forceLink) {
						currentErrorCode = PlayFabErrorCode.LinkedAccountAlreadyClaimed;
					}		
					if (currentErrorCode == PlayFabErrorCode.LinkedAccountAlreadyClaimed || currentErrorCode == PlayFabErrorCode.AccountAlreadyLinked) {
						LinkGoogleAccountToPlayfab(SocialPlatformsManager.Instance.socialNetwork.GetServerOAuthCode(),true);
					} else {
						LinkGoogleAccountToPlayfab(SocialPlatformsManager.Instance.socialNetwork.GetServerOAuthCode(),false);
					}

					// The reset happens as soon as the request is sent, before its callback runs,
					// so a later call starts from Unknown.
					currentErrorCode = PlayFabErrorCode.Unknown;
		} else {
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	/// <summary>
	/// ServerAuthCode is the server OAuth code that StartLinkingGooglePlayToPlayfab obtains from
	/// socialNetwork just before the call.
	/// </summary>
	private static void LinkGoogleAccountToPlayfab(string serverAuthCode,bool forceLink) {
		if (IsPlayfabConnected() && IsGamingNetworkConnected()) {
			LinkGoogleAccountRequest request = new LinkGoogleAccountRequest {
				ServerAuthCode = serverAuthCode,
				ForceLink = forceLink
			};
			try {
				PlayFabClientAPI.LinkGoogleAccount (request, LinkGoogleAccountToPlayfabSuccess, LinkGoogleAccountToPlayfabFailure);
			} catch (Exception) {
				currentErrorCode = PlayFabErrorCode.Unknown;
				gamingNetworkLinkCompleted = true;
				if (OnGamingNetworkAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
				}
			}
		} else {
			currentErrorCode = PlayFabErrorCode.Unknown;
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	private static void LinkGoogleAccountToPlayfabSuccess (LinkGoogleAccountResult result){
		currentErrorCode = PlayFabErrorCode.Success;
		gamingNetworkLinkCompleted = true;
		DispatchOnGamingNetworkAccountLinked ();
	}

	/// <summary>
	/// A claim conflict with Facebook active is retried forced. Without Facebook, only the failure
	/// event is raised and the completion flag stays unset. Other errors end the stage and may
	/// cancel the connection.
	/// </summary>
	private static void LinkGoogleAccountToPlayfabFailure(PlayFabError error) {
		SocialPlatformsUtil.displayPlayfabErrorMessage (error);
		if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked) {
			if (SocialPlatformsManager.Instance.IsFacebookConnectionActive) {
				LinkGamingNetworkToPlayfab(true);
			} else {
				currentErrorCode = PlayFabErrorCode.Unknown;
				DispatchOnGamingNetworkAccountLinkFailed ();
			}
		} else {
			currentErrorCode = PlayFabErrorCode.Unknown;
			gamingNetworkLinkCompleted = true;
			if (OnGamingNetworkAccountLinked != null) {
				SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
			}
		}
	}

	#endregion

	#region DeviceLinkMethods

	/// <summary>
	/// The editor links a custom ID, iPhone links an iOS device ID and Android links an Android
	/// device ID. On any other platform with PlayFab connected, no request is sent and
	/// deviceLinkCompleted is not set.
	/// </summary>
	public static void LinkDeviceToPlayfab(bool forceLink) {
		// Stored before any request so the shared failure callback can read it.
		deviceLinkForced = forceLink;
		if (IsPlayfabConnected ()) {
			if (Application.isEditor) {
				LinkCustomIDRequest request = new LinkCustomIDRequest {
					CustomId = SocialPlatformsManager.Instance.GetDeviceID(),
					ForceLink = forceLink
				};
				try {
					PlayFabClientAPI.LinkCustomID (request, LinkCustomIDToPlayfabSuccess, LinkDeviceToPlayfabFailure);
				} catch (Exception) {
					deviceLinkCompleted = true;
				}
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				LinkIOSDeviceIDRequest request = new LinkIOSDeviceIDRequest {
					DeviceId = SocialPlatformsManager.Instance.GetDeviceID(),
					ForceLink = forceLink
				};
				try {
					PlayFabClientAPI.LinkIOSDeviceID (request, LinkIOSDeviceToPlayfabSuccess, LinkDeviceToPlayfabFailure);
				} catch (Exception) {
					deviceLinkCompleted = true;
				}
			} else if (Application.platform == RuntimePlatform.Android) {
				LinkAndroidDeviceIDRequest request = new LinkAndroidDeviceIDRequest {
					AndroidDeviceId = SocialPlatformsManager.Instance.GetDeviceID(),
					ForceLink = forceLink
				};
				try {
					PlayFabClientAPI.LinkAndroidDeviceID (request, LinkAndroidDeviceToPlayfabSuccess, LinkDeviceToPlayfabFailure);
				} catch (Exception) {
					deviceLinkCompleted = true;
				}
			}
		} else {
			deviceLinkCompleted = true;
		}
	}

	private static void LinkCustomIDToPlayfabSuccess(LinkCustomIDResult result) {
		deviceLinkCompleted = true;
	}

	private static void LinkIOSDeviceToPlayfabSuccess(LinkIOSDeviceIDResult result) {
		deviceLinkCompleted = true;
	}

	private static void LinkAndroidDeviceToPlayfabSuccess(LinkAndroidDeviceIDResult result) {
		deviceLinkCompleted = true;
	}

	/// <summary>
	/// Retries at most once. Example: an unforced Android link fails with
	/// LinkedDeviceAlreadyClaimed, so LinkDeviceToPlayfab(true) runs; if that forced attempt fails,
	/// deviceLinkForced is true and the stage ends.
	/// </summary>
	private static void LinkDeviceToPlayfabFailure(PlayFabError error) {
		SocialPlatformsUtil.displayPlayfabErrorMessage (error);
		if (!deviceLinkForced && (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.AccountAlreadyLinked || error.Error == PlayFabErrorCode.LinkedDeviceAlreadyClaimed || error.Error == PlayFabErrorCode.DeviceAlreadyLinked)) {
			LinkDeviceToPlayfab(true);
		} else {
			deviceLinkCompleted = true;
		}
	}

	#endregion

	#region UnLinkAccountMethods

	/// <summary>
	/// When the preconditions hold, the callback runs after success, after a PlayFab error and
	/// after a thrown exception alike, so callers continue either way. When they fail, it never
	/// runs.
	/// </summary>
	public static void UnLinkFacebookAccountToPlayfab(Action unlinkActionSuccess = null) {
		if (IsPlayfabConnected() && SA.Common.Pattern.Singleton<SPFacebook>.Instance != null && SocialPlatformsManager.Instance.IsFacebookConnectionActive) {
			try {
				PlayFabClientAPI.UnlinkFacebookAccount (new UnlinkFacebookAccountRequest (), result => {
					if (unlinkActionSuccess != null) {
						unlinkActionSuccess();
					}
				}
				, error => {
					SocialPlatformsUtil.displayPlayfabErrorMessage (error);
					if (unlinkActionSuccess != null) {
						unlinkActionSuccess();
					}
				});
			} catch (Exception) {
				if (unlinkActionSuccess != null) {
					unlinkActionSuccess();
				}
			}
		}
	}

	/// <summary>
	/// Platforms other than iPhone and Android have nothing to unlink and call the callback at
	/// once.
	/// </summary>
	public static void UnLinkGamingNetworkAccountToPlayfab(Action unlinkActionSuccess = null) {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			UnLinkGameCenterAccountToPlayfab (unlinkActionSuccess);
		} else if (Application.platform == RuntimePlatform.Android) {
			UnLinkGoogleAccountToPlayfab (unlinkActionSuccess);
		} else {
			if (unlinkActionSuccess != null) {
				unlinkActionSuccess();
			}
		}
	}

	/// <summary>
	/// Unlike the Facebook unlink, the callback here runs only on success; errors only show a
	/// message, and exceptions are swallowed silently.
	/// </summary>
	private static void UnLinkGameCenterAccountToPlayfab(Action unlinkActionSuccess = null) {
		if (IsPlayfabConnected() && UM_GameServiceManager.Instance != null && IsGamingNetworkConnected()) {
			try {
				PlayFabClientAPI.UnlinkGameCenterAccount (new UnlinkGameCenterAccountRequest (), result => {
					if (unlinkActionSuccess != null) {
						unlinkActionSuccess();
					}
				}
				, error => {
					SocialPlatformsUtil.displayPlayfabErrorMessage (error);
				});
			} catch (Exception) {
			}
		}
	}

	/// <summary>
	/// Same as the Game Center unlink: the callback runs on success only, and an error or exception
	/// leaves it uncalled.
	/// </summary>
	private static void UnLinkGoogleAccountToPlayfab(Action unlinkActionSuccess = null) {
		if (IsPlayfabConnected() && UM_GameServiceManager.Instance != null && IsGamingNetworkConnected()) {
			try {
				PlayFabClientAPI.UnlinkGoogleAccount (new UnlinkGoogleAccountRequest (), result => {
					if (unlinkActionSuccess != null) {
						unlinkActionSuccess();
					}
				}
				, error => {
					SocialPlatformsUtil.displayPlayfabErrorMessage (error);
				});
			} catch (Exception) {
			}
		}
	}

	#endregion

	#region HelperMethods

	/// <summary>
	/// Delegates to SocialPlatformsManager; both helpers exist so the connection checks read the
	/// same everywhere.
	/// </summary>
	private static bool IsPlayfabConnected() {
		return SocialPlatformsManager.Instance.IsPlayfabConnected ();
	}

	private static bool IsGamingNetworkConnected() {
		return SocialPlatformsManager.Instance.IsGamingNetworkConnected ();
	}

	#endregion

	#region GetAccountInfoMethods

	/// <summary>
	/// Records which stage the pending GetAccountInfo request serves, because both callbacks are
	/// shared; only one account-info request may be in flight at a time.
	/// </summary>
	private static bool isRequestForFacebook;

	/// <summary>
	/// A null or empty playfabID falls back to the current player's PlayfabId. If the request
	/// throws, linking starts without the conflict check.
	/// </summary>
	public static void GetAccountInfo(bool isForFacebook, string playfabID = null) {
		isRequestForFacebook = isForFacebook;
		if (IsPlayfabConnected ()) {
			string id = string.IsNullOrEmpty(playfabID) ? SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId : playfabID;
			GetAccountInfoRequest request = new GetAccountInfoRequest {
				PlayFabId = id
			};
			try {
				PlayFabClientAPI.GetAccountInfo (request, GetAccountInfoSuccess, GetAccountInfoFailure);
			} catch (Exception) {
                if (isRequestForFacebook) {
					StartLinkFacebookAccountToPlayfab();
				} else {
					LinkGamingNetworkToPlayfab (false);
				}
			}
		} else {
			if (isRequestForFacebook) {
				facebookLinkCompleted = true;
				if (OnFacebookAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelFacebookConnection ();
				}
			} else {
				gamingNetworkLinkCompleted = true;
				if (OnGamingNetworkAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
				}
			}
		}
	}

	/// <summary>
	/// Reads the linked Facebook or gaming network ID from the account. Linking is stopped when
	/// that ID is set and differs from the current one. Otherwise linking starts.
	/// </summary>
	private static void GetAccountInfoSuccess(GetAccountInfoResult result) {
		Localization instance = Localization.Instance;
		if (isRequestForFacebook) {
			// Shows an error only when the account already has a different, non-empty Facebook ID;
			// no Facebook info, or a matching ID, goes on to linking.
			if (SocialPlatformsManager.Instance.IsFacebookConnectionActive && result.AccountInfo.FacebookInfo != null && !string.IsNullOrEmpty(result.AccountInfo.FacebookInfo.FacebookId) && result.AccountInfo.FacebookInfo.FacebookId != SPFacebook.Instance.UserId) {
				// The close button is disabled, so the player can dismiss the dialog only with the
				// localized OK button.
				GameDialog gDialog = new GameDialog(account_linking__fb__error){
					viewId = UUID.Get(),
					title = instance.GetLocalizedString(account_linking__error__title),
					acceptButtonString = instance.GetLocalizedString(ParkConstants.LocalizationKeyOk),
					closeButtonEnabled = false
				};
				Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(gDialog.viewId, gDialog);
				facebookLinkCompleted = true;
				if (OnFacebookAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelFacebookConnection ();
				}
			} else {
				StartLinkFacebookAccountToPlayfab();
			}
		} else {
			// On both iPhone and Android this compares GameCenterInfo against GetGamingNetworkID;
			// other platforms skip the check and go straight to linking.
			if (IsGamingNetworkConnected() && (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) && result.AccountInfo.GameCenterInfo != null && !string.IsNullOrEmpty(result.AccountInfo.GameCenterInfo.GameCenterId) && result.AccountInfo.GameCenterInfo.GameCenterId != SocialPlatformsManager.Instance.GetGamingNetworkID()) {
				GameDialog gDialog = new GameDialog(account_linking__gm__error){
					viewId = UUID.Get(),
					title = instance.GetLocalizedString(account_linking__error__title),
					acceptButtonString = instance.GetLocalizedString(ParkConstants.LocalizationKeyOk),
					closeButtonEnabled = false
				};
				Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView(gDialog.viewId, gDialog);
				gamingNetworkLinkCompleted = true;
				if (OnGamingNetworkAccountLinked != null) {
					SocialPlatformsManager.Instance.CancelGamingNetworkConnection ();
				}
			} else {
				LinkGamingNetworkToPlayfab (false);
			}
		}
	}

	/// <summary>
	/// Without account info the conflict check cannot run, so this goes straight to an unforced
	/// link for the stage that was requested.
	/// </summary>
	private static void GetAccountInfoFailure(PlayFabError error) {
		if (isRequestForFacebook) {
			StartLinkFacebookAccountToPlayfab();
		} else {
			LinkGamingNetworkToPlayfab(false);
		}
	}

	#endregion
}
}
