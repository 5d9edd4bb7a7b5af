/*
 * Keeps one lazily created object that remembers whether shadows are on, seeding the flag from the
 * stored user settings and passing shadow changes on to QualitySettings.Instance.
 */
using UnityEngine;

public class ParkSettingsManager
{
    private static ParkSettingsManager instance = null;
    private bool isShadowSettingOn;

    private ParkSettingsManager()
    {
        isShadowSettingOn = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.AreShadowsOn();
    }

    public static ParkSettingsManager Instance
    {
        get
        {
            // The object is first built when Instance is first read, so the user settings must be
            // readable by then.
            if (instance == null)
            {
                instance = new ParkSettingsManager();
            }
            return instance as ParkSettingsManager;
        }
    }

    public void SetShadowSettingOn( bool isShadowSettingOn )
    {
        this.isShadowSettingOn = isShadowSettingOn;
        if (this.isShadowSettingOn)
        {
            EnableShadows();
        }
        else
        {
            DisableShadows();
        }
    }

    /// <summary>
    /// Calling this or EnableShadows directly leaves isShadowSettingOn unchanged.
    /// </summary>
    public void DisableShadows()
    {
        QualitySettings.Instance.EnableShadows(false);
    }

    public void EnableShadows()
    {
        QualitySettings.Instance.EnableShadows(true);
    }

}
