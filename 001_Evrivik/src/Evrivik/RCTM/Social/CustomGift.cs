/*
 * Keeps the player's custom gift items in a lazily created singleton and syncs them with PlayFab
 * user publisher data under one key. Load requests that key, decompresses the stored JSON into the
 * item list and marks the object as loaded. Save serialises the list, compresses it and writes it
 * back under the same key. Save and Consume need a successful Load first; otherwise the game is
 * closed. Dispose drops the shared instance, so the next access starts unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Utils;
using PlayFab;
using PlayFab.ClientModels;
using Copper.Utils;
using UnityEngine;

namespace Evrivik.RCTM.Social {
    public class CustomGift {
        /// <summary>
        /// Set only by a successful Load response, so Save cannot write before the stored data has
        /// been read.
        /// </summary>
        private bool isLoaded;
        private static CustomGift instance;

        private static readonly string CUSTOM_GIFT_KEY = "CustomGift";

        private static readonly string ERROR_MESSAGE_GET = "CustomGift GetUserPublisherData ---- PlayfabCallFail: ";
        private static readonly string ERROR_MESSAGE_SET = "CustomGift UpdateUserDataRequest ---- PlayfabCallFail: ";

        private static readonly string ERROR_SAVE_BEFORE_LOAD = "error_save_before_load";
        private static readonly string ERROR_CUSTOM_GIFT_SAVE = "CustomGift:Save";

        private List<CustomGiftItem> items = new List<CustomGiftItem>();
        public List<CustomGiftItem> Items {
            get {
                return items;
            }
        }

        public static CustomGift Instance {
            get {
                if (instance == null) {
                    instance = new CustomGift();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clears only the static reference; the next Instance call builds a new object with an
        /// empty list and isLoaded false.
        /// </summary>
        public void Dispose() {
            instance = null;
        }

        /// <summary>
        /// Waits until Load finishes when run as a coroutine.
        /// </summary>
        public IEnumerator Initialize() {
            yield return CoroutineRunner.RunCoroutine(Load());
        }

        public IEnumerator Load() {
            CustomGiftSaveData saveData = new CustomGiftSaveData();

            // Cleared on the success, error and exception paths; the polling loop below waits on
            // it.
            bool isRequestingPlayerInfo = true;
            try {
                GetUserDataRequest request = new GetUserDataRequest {
                    PlayFabId = SocialPlatformsManager.Instance.PlayerBasicInfo.PlayfabId,
                    Keys = new List<string> { CUSTOM_GIFT_KEY }
                };

                PlayFabClientAPI.GetUserPublisherData(request,
                    (result) => {
                        try {
                            UserDataRecord dataRecord;
                            // A missing key adds nothing to the list but still counts as loaded.
                            if (result.Data.TryGetValue(CUSTOM_GIFT_KEY, out dataRecord)) {
                                string saveString = dataRecord.Value;
                                JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(saveString), saveData);
                                if (saveData != null && saveData.items != null) {
                                    items.AddRange(saveData.items);
                                }
                            }
                            // Save is allowed only once the stored gifts have been read.
                            isLoaded = true;
                        } finally {
                            // In finally so a bad save string still releases the waiting
                            // coroutine, while isLoaded stays false.
                            isRequestingPlayerInfo = false;
                        }
                    },
                    (error) => {
                        // The error path leaves isLoaded false, so a later Save closes the game.
                        SocialPlatformsUtil.displayPlayfabErrorMessage(error);
                        isRequestingPlayerInfo = false;
                    });
            } catch (Exception) {
                // Catches exceptions thrown while building or sending the request, so the loop
                // below does not wait on a callback.
                isRequestingPlayerInfo = false;
            }

            // Polls once per frame until a callback or the catch block clears the flag.
            while (isRequestingPlayerInfo) {
                yield return null;
            }
            if (saveData == null) {
                yield break;
            }
            // Replaces the list with the loaded items. For example, if the callback appended 3
            // items, clearing and re-adding leaves those 3, not 6.
            items.Clear();
            if (saveData.items != null) {
                items.AddRange(saveData.items);
            }
        }

        public void Save() {
            if (!isLoaded) {
                SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(ERROR_SAVE_BEFORE_LOAD), ERROR_CUSTOM_GIFT_SAVE);
                return;
            }
            try {
                // Builds the stored snapshot from this instance; JSON encoding and compression
                // mirror the decoding in Load.
                CustomGiftSaveData saveData = SaveData<CustomGift, CustomGiftSaveData>.CreateSaveDataObject(this);

                string saveString = SaveFileUtils.CompressSaveFileString(JsonUtility.ToJson(saveData));

                Dictionary<string, string> newDictionary = new Dictionary<string, string>();
                newDictionary.Add(CUSTOM_GIFT_KEY, saveString);

                // Writes publisher data under the key that Load reads, with private permission.
                UpdateUserDataRequest request = new UpdateUserDataRequest {
                    Data = newDictionary,
                    Permission = UserDataPermission.Private
                };

                PlayFabClientAPI.UpdateUserPublisherData(request,
                    (result) => {
                    },
                    (error) => {
                        SocialPlatformsUtil.displayPlayfabErrorMessage(error);
                    });
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Empties the gift list and stores the empty state; before a successful Load this closes
        /// the game instead.
        /// </summary>
        public void Consume() {
            items.Clear();
            Save();
        }
    }
}
