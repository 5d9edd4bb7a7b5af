/*
 * Picks loading-screen tips for the current player from two lists read from the game database,
 * which are paired by position. InitializeDatabase must run before GetTipListByLevel, because both
 * lists are null until then. The first level row whose maxLevel is at or above the player's level
 * selects the tip row at the same index. The last tip row is always appended, and empty strings
 * are then removed.
 */
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Database
{
    public class LoadingTipsDatabase
    {
        private static List<TipListLevelData> tipLevelDatabase;
        private static List<TipListData> tipDatabase;

        public static List<TipListLevelData> TipLevelDatabase
        {
            get { return tipLevelDatabase; }
        }

        public static List<TipListData> TipDatabase
        {
            get { return tipDatabase; }
        }

        public static void InitializeDatabase()
        {
            tipLevelDatabase = GameDataManager.GetListFromDatabase<TipListLevelData>("TipListLevel", true, GameStatus.MainPark);
            tipDatabase = GameDataManager.GetListFromDatabase<TipListData>("TipList", true, GameStatus.MainPark);
        }

        public static List<string> GetTipListByLevel()
        {
            var currentPlayerLevel = Account.Instance.PlayerLevel;
            var result = new List<string>();

            for(int i = 0, length = tipLevelDatabase.Count; i < length; i++)
            {
                var tipLevelData = tipLevelDatabase[i];

                // Example: with maxLevel values 5, 10 and 20 and a player at level 7, index 1 is
                // the first match. If no row matches, result stays empty and only the last row's
                // tips remain.
                if(currentPlayerLevel <= tipLevelData.maxLevel)
                {
                    result = tipDatabase[i].tip.ToList();
                    break;
                }
            }
            result.AddRange(tipDatabase[tipDatabase.Count - 1].tip.ToList());
            // The loop runs backwards so that RemoveAt shifts only entries that have already been
            // checked.
            for(int i = result.Count - 1; i >= 0; i--)
            {
                if(result[i] == string.Empty)
                {
                    result.RemoveAt(i);
                }
            }

            return result;
        }
    }
}
