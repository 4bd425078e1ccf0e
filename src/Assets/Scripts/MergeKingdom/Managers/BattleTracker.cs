/*
 * Holds one battle's data as plain public fields: a matching set of lists for the player side and
 * for the opponent side, plus the battle duration and the defender's trophies. It has no behaviour
 * of its own, so the code that fills it decides how entries in the separate lists line up with
 * each other. Every list starts empty, and the integer and float fields start at zero.
 */
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Tracker
{
    public class BattleTracker
    {
        public List<string> playerAssignedHeroesIds = new List<string>();
        public List<long> playerAssignedHeroesUniqueId = new List<long>();
        public List<int> playerSpellUsage = new List<int>();
        /// <summary>
        /// Each element is itself a list of gear id strings; the outer list starts empty, and each
        /// inner list has to be created by whoever adds an entry.
        /// </summary>
        public List<List<string>> playerGearIds = new List<List<string>>();
        public List<float> playerExperience = new List<float>();
        public List<int> playerStarLevel = new List<int>();
        public List<int> playerPromotionLevel = new List<int>();
        public List<int> playerHeroPower = new List<int>();
        public int playerTotalUsedHeroes;

        public List<string> opponentAssignedHeroesIds = new List<string>();
        public List<long> opponentAssignedHeroesUniqueIds = new List<long>();
        public List<int> opponentSpellUsage = new List<int>();
        public List<List<string>> opponentGearIds = new List<List<string>>();
        public List<float> opponentExperience = new List<float>();
        public List<int> opponentStarLevel = new List<int>();
        public List<int> opponentPromotionLevel = new List<int>();
        public List<int> opponentHeroPower = new List<int>();
        public int opponentTotalUsedHeroes;

        public float duration;
        public int defenderTrophies;
    }
}
