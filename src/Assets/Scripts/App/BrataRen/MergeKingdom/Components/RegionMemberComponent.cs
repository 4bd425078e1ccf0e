/*
 * Game component describing a region member: identity, online flag, trophy reward, protection
 * time, ownership, slot and leaderboard rank.
 */
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
	[Game]
	public class RegionMemberComponent : IComponent
	{		
		public string id;
        public string name;
		public bool online;
        public int trophiesReward;
        public float protectionTime;
		public bool isOwner;
		public int slot;
		public int leaderboardRank;
	}
}
