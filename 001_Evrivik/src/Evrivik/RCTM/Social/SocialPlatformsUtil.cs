/*
 * Helper routines for the social save layer: a set of public key fragments, chunking of string
 * lists, and reassembly of values stored as numbered parts. Merging scans for part-0 keys, gathers
 * parts 1 to n-1 by key suffix, and records save-game keys on SocialPlatformsManager. It then
 * returns the joined values and also passes each one to an optional callback; title data adds a
 * key prefix and takes its part counts from a packet table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Analytic;

namespace Evrivik.RCTM.Social
{
    public class SocialPlatformsUtil
    {
        private static List<string> publicKeys = new List<string>();
        public static void AddPublicKey(string key)
        {
            if(!publicKeys.Contains(key))
                publicKeys.Add(key);
        }
        public static void RemovePublicKey(string key)
        {
            if(publicKeys.Contains(key))
                publicKeys.Remove(key);
        }
        public static bool keyIsPublic(string key)
        {
            for (int i = 0; i < publicKeys.Count; i++)
            {
                // A key counts as public when it contains any registered entry as a substring, not
                // only when it equals one.
                if (key.Contains(publicKeys[i]))
                {
                    return true;
                }
            }
            return false;
        }
        ///<summary>
        /// Subdivide list into lists of lists of elements with size nSize 
        ///</summary>
        public static List<List<string>> splitList(List<string> locations, int nSize = 10)
        {
            var list = new List<List<string>>();
            // Each slice starts at a multiple of nSize and the last one takes what remains, e.g.
            // 23 items with nSize 10 give slices of 10, 10 and 3, and an empty input gives an
            // empty result.
            for (int i = 0; i < locations.Count; i += nSize)
            {
                list.Add(locations.GetRange(i, Math.Min(nSize, locations.Count - i)));
            }
            return list;
        }

        /// <summary>
        /// Flattens PlayFab records to their string values and merges them as save games, so each
        /// part-0 value must begin with its part-count digit.
        /// </summary>
        public static Dictionary<string, string> MergeDownloadedPackets(Dictionary<string, PlayFab.ClientModels.UserDataRecord> dataRecords)
        {
            Dictionary<string, string> keyValuePair = new Dictionary<string, string>();

            foreach (KeyValuePair<string, PlayFab.ClientModels.UserDataRecord> pair in dataRecords)
            {
                keyValuePair.Add(pair.Key, pair.Value.Value);
            }

            return MergeDownloadedPackets(keyValuePair);
        }

        public static Dictionary<string, string> MergeDownloadedPackets(Dictionary<string, string> dataRecords, Action<string, string> saveAction = null, Dictionary<string, int> packets = null, bool isSaveGame = true)
        {

            // Save-game keys have no prefix; title data keys start with TitleDataManager.prefix,
            // which is stripped from the returned keys.
            string prefix = isSaveGame ? string.Empty : TitleDataManager.prefix;
            Dictionary<string, string> savegames = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> pair in dataRecords)
            {
                string saveKey = pair.Key;
                string saveGame = pair.Value;
                // The last character is the part index, and GetNumericValue gives -1 for
                // non-digits, so only keys ending in '0' start a merge; the other parts are
                // fetched by the lookup below.
                int partNum = (int)Char.GetNumericValue(saveKey[saveKey.Length - 1]);
                if (partNum == 0)
                {
                    // Drops the prefix and the trailing digit, e.g. prefix "td_" and key
                    // "td_shop0" give "shop".
                    string realKey = saveKey.Substring(prefix.Length, saveKey.Length - 1 - prefix.Length);
                    if (packets != null && !packets.ContainsKey(prefix + realKey))
                        continue;

                    // Without a packet table the count is the first character of part 0, and that
                    // digit is cut from the value; e.g. save0="3ab", save1="cd", save2="ef" join
                    // to "abcdef" under "save".
                    int nPackets = packets == null ? (int)Char.GetNumericValue(saveGame[0]) : packets[prefix + realKey];
                    string fullvalue = packets == null ? saveGame.Substring(1) : saveGame;

                    if(isSaveGame)
                        SocialPlatformsManager.Instance.userSaveGameKeys.Add(saveKey);

                    bool complete = true;
                    for (int i = 1; i<nPackets; i++)
                    {
                        string part;
                        if (dataRecords.TryGetValue(prefix + realKey + i, out part))
                        {
                            fullvalue += part;

                            if(isSaveGame)
                                SocialPlatformsManager.Instance.userSaveGameKeys.Add(prefix + realKey + i);
                        }
                        else
                        {
                            // If a part is missing, the join stops and nothing is stored for
                            // that key; a title data download then fails as a whole.
                            AnalyticsWrapper.SendCorruptedSaveEvent(saveKey, AnalyticsConstants.MergeMissingPartEventValue);
                            complete = false;
                            break;
                        }
                    }
                    // Title data treats a missing part as fatal, while save games only skip that
                    // key.
                    if (!complete && !isSaveGame)
                        throw new KeyNotFoundException(saveKey);
                    if (!complete)
                        continue;


                    savegames[realKey] = fullvalue;
                    if (saveAction != null)
                        saveAction(realKey, savegames[realKey]);
                }
            }

            return savegames;
        }

        public static void displayPlayfabErrorMessage(PlayFab.PlayFabError error){}
    }    
}
