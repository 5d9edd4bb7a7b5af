/*
 * Holds one player's leaderboard entry, starting from placeholders (name "Unknown", level and rank
 * -1, empty ID) until real values are assigned, plus a small record pairing a rank and name with a
 * leaderboard type.
 */
using Evrivik.RCTM.Social;
using System;

namespace Evrivik.RCTM.Social
{
    public class LeaderboardPlayerInfo
    {
        public LeaderboardPlayerInfo()
        {
            Name = "Unknown";
            Level = -1;
            VIP = false;
            ParkValue = 0;
            Rank = -1;
            PlayfabID = String.Empty;
        }
        public string Name { get; set; }
        public int Level { get; set; }
        public bool VIP { get; set; }
        public ulong ParkValue { get; set; }
        public int Rank { get; set; }
        public string PlayfabID { get; set; }
    }

    public class NewRankLeaderboardData
    {
        public int rank;
        public string name;
        public LeaderboardType type;
    }
}
