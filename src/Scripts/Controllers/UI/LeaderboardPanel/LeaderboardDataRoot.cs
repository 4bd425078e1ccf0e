/*
 * Plain data shapes for a leaderboard: a root whose entry list starts empty, and entries carrying
 * id, display name, score, image path and position.
 */
using System.Collections.Generic;
namespace BrataRen.MergeKingdom.Controllers
{
    public class LeaderboardDataRoot
    {
        public List<LeaderboardData> leaderboard = new List<LeaderboardData>();
    }

    public class LeaderboardData
    {
        public string id;
        public string displayName;
        public int score;
        public string imagePath;
        public int position;
    }
}
