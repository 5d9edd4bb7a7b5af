/*
 * Keeps two social sign-in flags that persist through PlayerPrefs, and exposes fixed defaults for
 * the other settings. SaveSettings and LoadSettings use the same keys, so a saved flag loads back
 * unchanged. The remaining getters return constants and read no stored state.
 */
using UnityEngine;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Data
{
    ///<summary>
    ///Is a set of data abut the current user settings defaults
    ///</summary>
    [System.Serializable]
    public class UserSettingsData
    {
        /// <summary>
        /// Public, unlike the gaming network key, so other code can check or clear it by name.
        /// </summary>
        public const string BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY = "FacebookAuthenticated";
        const string BOOL_SOCIAL_GAMINGNETWORK_AUTHENTICATED_LAST_SESSION_KEY = "GamingNetworksAuthenticatedLastSession";

        public bool facebookAuthenticated; //is this user is signed into facebook
        public bool gamingNetworkAuthenticatedLastSession; //if this user was signed into game network

        //SETTINGS
        const int ZOOM_IN_SETTING_DEFAULT_VALUE = 16;
        const int ZOOM_OUT_SETTING_DEFAULT_VALUE = 50;
        const bool SHADOW_SETTING_DEFAULT_VALUE = true;
        const bool SOCIAL_CONNECTION_DEFAULT_VALUE = false;
        const bool LOD_SETTING_DEFAULT_VALUE = false;

        public UserSettingsData()
        {
        }

        /////SAVING DATA/////

        ///<summary>
        ///Save all relevant information about current user settings 
        ///</summary> 
        public void SaveSettings()
        {
            // A false Facebook flag deletes the key instead of storing false; LoadSettings then
            // falls back to SOCIAL_CONNECTION_DEFAULT_VALUE, which is false, so it reads back the
            // same.
            if (facebookAuthenticated)
            {
                PlayerPrefsX.SetBool(BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY, facebookAuthenticated);
            }
            else
            {
                if (PlayerPrefs.HasKey(BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY))
                {
                    PlayerPrefs.DeleteKey(BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY);
                }
            }

            // The gaming network flag is written every time, true or false.
            PlayerPrefsX.SetBool(BOOL_SOCIAL_GAMINGNETWORK_AUTHENTICATED_LAST_SESSION_KEY, gamingNetworkAuthenticatedLastSession);
        }

        ///////LOADING DATA/////

        ///<summary>
        ///loads the saved user settings
        ///</summary>
        public void LoadSettings()
        {
            // A key that was never saved reads as false through the default value.
            facebookAuthenticated = PlayerPrefsX.GetBool(BOOL_SOCIAL_FACEBOOK_AUTHENTICATED_KEY, SOCIAL_CONNECTION_DEFAULT_VALUE);
            gamingNetworkAuthenticatedLastSession = PlayerPrefsX.GetBool(BOOL_SOCIAL_GAMINGNETWORK_AUTHENTICATED_LAST_SESSION_KEY, SOCIAL_CONNECTION_DEFAULT_VALUE);
        }

        /// <summary>
        /// Always true; it reads no stored setting.
        /// </summary>
        public bool ShouldUseDbFromServer()
        {
            return true;
        }

        /// <summary>
        /// Always false; it reads no stored setting.
        /// </summary>
        public bool ShouldUseLocalSaves()
        {
            return false;
        }

        //default value getters
        public int GetZoomInSetting()
        {
            // Returns the constant 16, and 50 for zoom out; saved preferences are never read for
            // zoom.
            return ZOOM_IN_SETTING_DEFAULT_VALUE;
        }

        public int GetZoomOutSetting()
        {
            return ZOOM_OUT_SETTING_DEFAULT_VALUE;
        }

        public bool AreShadowsOn()
        {
            return SHADOW_SETTING_DEFAULT_VALUE;
        }

        public bool ShowSimResultsInstantly()
        {
            return false;
        }

        public bool IsLODForced()
        {
            return LOD_SETTING_DEFAULT_VALUE;
        }
    }
}
