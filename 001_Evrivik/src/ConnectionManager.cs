using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using Copper.Utils;
using Evrivik.RCTM.Debugging;

/// <summary>
/// Checks whether the game is online before the flows that need the back end. The check looks only
/// at this machine, where the back end's stand-in keeps its data: the loopback address must be on a
/// network interface of this machine that is up. Nothing is sent.
/// </summary>
public static class ConnectionManager
{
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

		lastCheckResult = IsAddressOnThisMachineUp(IPAddress.Loopback);
		if (!lastCheckResult && !NotificationIsDelayed && !string.IsNullOrEmpty(retryMessage))
		{
			DebugTools.LogError("ConnectionManager - {0}", retryMessage);
		}

		IsShowingLoadingOverlay = false;
		checkingDone = true;
	}

	/// <summary>
	/// True when the address belongs to a network interface of this machine that is up.
	/// </summary>
	private static bool IsAddressOnThisMachineUp(IPAddress ip)
	{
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
