using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using Copper.Utils;
using Evrivik.RCTM.Debugging;
using UnityEngine;

/// <summary>
/// Checks whether the game is online before the flows that need the back end. The check looks only
/// at this machine: the address in the player pref CHECK_ADDRESS_PREF (a loopback address by
/// default) must be one of this machine's own addresses, on a network interface that is up. Any
/// other address is never contacted and counts as offline.
/// </summary>
public static class ConnectionManager
{
	public const string CHECK_ADDRESS_PREF = "ConnectionCheckAddress";
	private const string DEFAULT_CHECK_ADDRESS = "127.0.0.1";

	/// <summary>
	/// False while a check runs.
	/// </summary>
	public static bool checkingDone = true;

	/// <summary>
	/// True between DelayCheckForInternetConnection and ResumeDelayedCheckForInternetConnection:
	/// no check starts and connection failures are not shown.
	/// </summary>
	public static bool NotificationIsDelayed { get; private set; }

	/// <summary>
	/// True while a check runs, until the check ends or ResetLoadingOverlay is called.
	/// </summary>
	public static bool IsShowingLoadingOverlay { get; private set; }

	private static bool lastCheckResult;

	/// <summary>
	/// Starts a check. Returns false, starting nothing, while another check runs or checks are
	/// delayed; callers retry on the next frame, then wait for checkingDone. The retry message is
	/// shown when the check fails.
	/// </summary>
	public static bool StartCheckForInternetConnection(string retryMessage = null)
	{
		if (!checkingDone || NotificationIsDelayed)
		{
			return false;
		}

		checkingDone = false;
		IsShowingLoadingOverlay = true;
		CoroutineRunner.RunCoroutine(CheckConnection(retryMessage));
		return true;
	}

	public static bool GetLastInternetConnectionCheckResult()
	{
		return lastCheckResult;
	}

	public static void DelayCheckForInternetConnection()
	{
		NotificationIsDelayed = true;
	}

	/// <summary>
	/// Ends the delay and checks again at once.
	/// </summary>
	public static void ResumeDelayedCheckForInternetConnection(string retryMessage)
	{
		NotificationIsDelayed = false;
		StartCheckForInternetConnection(retryMessage);
	}

	public static void ResetLoadingOverlay()
	{
		IsShowingLoadingOverlay = false;
	}

	private static IEnumerator CheckConnection(string retryMessage)
	{
		// The result comes on the next frame, as callers poll checkingDone.
		yield return null;

		lastCheckResult = IsAddressOnThisMachineUp(PlayerPrefs.GetString(CHECK_ADDRESS_PREF, DEFAULT_CHECK_ADDRESS));
		if (!lastCheckResult && !NotificationIsDelayed && !string.IsNullOrEmpty(retryMessage))
		{
			DebugTools.LogError("ConnectionManager - {0}", retryMessage);
		}

		IsShowingLoadingOverlay = false;
		checkingDone = true;
	}

	/// <summary>
	/// True when the address (an IP address or "localhost") belongs to a network interface of this
	/// machine that is up. Names are not resolved, so nothing goes out on the network.
	/// </summary>
	private static bool IsAddressOnThisMachineUp(string address)
	{
		IPAddress ip;
		if (address == "localhost")
		{
			ip = IPAddress.Loopback;
		}
		else if (!IPAddress.TryParse(address, out ip))
		{
			return false;
		}

		foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (networkInterface.OperationalStatus != OperationalStatus.Up
				&& networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			{
				continue;
			}

			foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
			{
				if (unicast.Address.Equals(ip))
				{
					return true;
				}
			}
		}
		return false;
	}
}
