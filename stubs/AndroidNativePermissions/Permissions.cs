// Stand-in for the Android Native plug-in's runtime permissions (AN_Permission, PermissionsManager): every permission asked for is granted, said through ActionPermissionsRequestCompleted.
using System;
using System.Collections.Generic;

public enum AN_Permission { READ_EXTERNAL_STORAGE, WRITE_EXTERNAL_STORAGE }

public enum AN_PermissionState { UNKNOWN, GRANTED }

public class AN_GrantPermissionsResult
{
    internal AN_GrantPermissionsResult(Dictionary<AN_Permission, AN_PermissionState> states)
    {
        RequestedPermissionsState = states;
    }

    public Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState { get; private set; }
    public bool IsFailed { get { return false; } }
}

public class PermissionsManager : SA.Common.Pattern.Singleton<PermissionsManager>
{
    public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

    public static bool IsPermissionGranted(AN_Permission permission) { return true; }

    // Granted already, so there is never a reason to show.
    public static bool ShouldShowRequestPermission(AN_Permission permission) { return false; }

    public void RequestPermissions(params AN_Permission[] permissions)
    {
        var states = new Dictionary<AN_Permission, AN_PermissionState>();
        foreach (var p in permissions) states[p] = AN_PermissionState.GRANTED;
        if (ActionPermissionsRequestCompleted != null) ActionPermissionsRequestCompleted(new AN_GrantPermissionsResult(states));
    }
}
