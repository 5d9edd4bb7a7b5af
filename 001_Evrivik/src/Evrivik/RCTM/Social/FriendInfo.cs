/*
 * Holds one friend's display data, starting from defaults set in the constructor.
 * GetPlayfabUserData replaces those defaults asynchronously by reading and decompressing the
 * friend's basic-info save from PlayFab user data. LoadProfileImage downloads a Facebook profile
 * picture into profilePicture. Both paths raise SocialEventManager.DispatchUserDataRetrieved with
 * this instance when they finish, so a listener can receive the same instance more than once and
 * should re-read the fields it needs.
 */
using System;
using System.Collections.Generic;
using SA.Common.Models;
using UnityEngine;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.Social
{
    public class FriendInfo
    {
        /// <summary>
        /// Holds the single user-data key for the basic-info save; GetPlayfabUserData reads entry 0
        /// of this list.
        /// </summary>
        List<string> basicInfoKey = new List<string>();

        public string Name { get; set; }
        public int Level { get; set; }
        public bool VIP { get; set; }
        public ulong ParkValue { get; set; }
        public List<int> MiniGamesScore { get; set; }
        public SocialNetworkType SocialNetworkOrigin { get; set; }
        public PlayFab.ClientModels.FriendInfo PlayfabInfo { get; set; }
        /// <summary>
        /// Stays null until OnProfileImageLoaded runs.
        /// </summary>
        public Texture2D profilePicture;

        public FriendInfo()
        {
            Name = "Unknown";
            Level = 1;
            VIP = false;
            ParkValue = 0;
            MiniGamesScore = new List<int>();
            basicInfoKey.Add(PlayerBasicInfo.PlayerBasicInfoKeyPlayfab);
            SocialNetworkOrigin = SocialNetworkType.GamingNetwork;
        }



        /*
        GetProfilePicture

            Returns 2D texture - None equals null if value is not yet ready to be loaded.:
            - Texture <2D>
         */

        public Texture2D GetProfilePicture()
        {
            return profilePicture;
        }

        /// <summary>
        /// Builds a new sprite covering the whole texture with a centred pivot on each call, and
        /// returns null before the image has loaded.
        /// </summary>
        public Sprite GetProfilePictureSprite()
        {
            if (profilePicture != null)
            {
                var rec = new Rect(0, 0, profilePicture.width, profilePicture.height);
                return Sprite.Create(profilePicture, rec, new Vector2(0.5f, 0.5f));
            }

            return null;

        }

        /*
        GetPlayfabUserData
            Parameters:'
            - friendID, only if message is part of a group chat, since FriendInfo can be instantiated for many users;

            Stores PlayerInfo, asynchronous opperation. 
            To know if the data was loaded,
            wait for SocialEventManager.DispatchUserDataRetrieved.

        */
        public void GetPlayfabUserData(string friendID = null, int numberOfTries = 3)
        {

            // Without friendID, PlayfabInfo must already be set, because its FriendPlayFabId is
            // used instead.
            string playfabID = friendID == null ? PlayfabInfo.FriendPlayFabId : friendID;

            var request = new PlayFab.ClientModels.GetUserDataRequest
            {
                PlayFabId = playfabID,
                Keys = basicInfoKey
            };

            try
            {
                PlayFab.PlayFabClientAPI.GetUserData(request, result =>
                {
                    // An empty result is treated as having no data and is not retried.
                    if (result.Data == null || result.Data.Count == 0)
                    {
                        Log("No basic Friend info available");
                        return;
                    }
                    try
                    {
                        Log("Succeeded retrieve Basic player info " + playfabID);
                        PlayerBasicInfoSaveData saveData = new PlayerBasicInfoSaveData();
                        // The first character of the stored value is dropped before decompression,
                        // and the remainder is parsed into saveData.
                        String stringFile = result.Data[basicInfoKey[0]].Value.Substring(1);
                        JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(stringFile), saveData);

                        Level = saveData.playerLevel;
                        VIP = saveData.VIP;
                        ParkValue = saveData.GetParkValue();
                        MiniGamesScore = saveData.miniGamesScore;
                        SocialEventManager.DispatchUserDataRetrieved(this);
                    }
                    catch (Exception)
                    {
                        Log("Failed to retrieve Basic player info, invalid format on playfab for playerID: " + playfabID);

                        // numberOfTries counts the remaining retries. With the default of 3,
                        // failures call again with 2, 1 and 0, so at most four requests are made
                        // before giving up.
                        if (numberOfTries > 0)
                        {
                            GetPlayfabUserData(friendID, --numberOfTries);
                        }
                    }
                },
                error =>
                {
                    Log("PlayFab: error retrieving GetPlayfabUserData: " + error.ErrorMessage);
                    SocialPlatformsUtil.displayPlayfabErrorMessage(error);

                    if (numberOfTries > 0)
                    {
                        GetPlayfabUserData(friendID, --numberOfTries);
                    }
                });
            }
            catch (Exception)
            {
                // Handles exceptions thrown while issuing the request itself, retrying in the same
                // way.
                Log("Playfab exception");
                if (numberOfTries > 0)
                {
                    GetPlayfabUserData(friendID, --numberOfTries);
                }
            }
        }

        public void LoadProfileImage()
        {
            WWWTextureLoader loader = WWWTextureLoader.Create();
            loader.OnLoad += OnProfileImageLoaded;

            // Requires PlayfabInfo.FacebookInfo to be set. The loaded texture arrives through
            // OnProfileImageLoaded.
            loader.LoadTexture(GetProfileUrl(this.PlayfabInfo.FacebookInfo.FacebookId));
        }

        string GetProfileUrl(string userID)
        {
            // Requests the large picture size from the Facebook Graph picture endpoint for the
            // given id.
            return "https://graph.facebook.com/" + userID + "/picture?type=" + FB_ProfileImageSize.large.ToString();
        }

        void OnProfileImageLoaded(Texture2D image)
        {
            profilePicture = image;
            SocialEventManager.DispatchUserDataRetrieved(this);
        }


        void Log(object message)
        {
        }


    }
}
