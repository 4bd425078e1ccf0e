/*
 * Refreshes each region member's context UI every frame. Members whose protection has run out get
 * a trophies panel. Other members count protectionTime down by unscaled time and get a protection
 * panel. For the member flagged as owner, the leaderboard rank is formatted and published to
 * UIDataContext.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class MembersContextUIController : IExecuteSystem
	{	
		private ContextUIController contextUIController;
		
		public MembersContextUIController(ContextUIController contextUIController)
		{
			this.contextUIController = contextUIController;
			
		}

		public void Execute()
		{
			Entity[] members = Pools.sharedInstance.game.GetEntities(GameMatcher.RegionMember);
			foreach (Entity member in members)
			{
				if (member.regionMember.protectionTime <= 0)
				{
					// GetContextUI can return null here, so the panel is updated only when one
					// exists.
					TrophiesContextUI uiProtected = contextUIController.GetContextUI<TrophiesContextUI>(member.transform);
					if (uiProtected != null)
					{
						uiProtected.Set(member.regionMember.trophiesReward,member.regionMember.name,member.regionMember.online,member.regionMember.leaderboardRank);
					}
				}
				else
				{
					// Unscaled time keeps the countdown running regardless of Time.timeScale.
					member.regionMember.protectionTime -= Time.unscaledDeltaTime;
					ProtectionContextUI ui = contextUIController.GetContextUI<ProtectionContextUI>(member.transform);
					
					if (ui != null)
					{
						ui.Set(member.regionMember.trophiesReward, member.regionMember.protectionTime,member.regionMember.name,member.regionMember.online,member.regionMember.leaderboardRank);
					}
				}

				if (member.regionMember.isOwner)
				{
					string leaderboardExtension = MergeKingdomUtils.GetLeaderboardExtension(member.regionMember.leaderboardRank);
					// A rank of 0 shows "-". Any other rank is the number followed by the suffix
					// from GetLeaderboardExtension.
					string rank = member.regionMember.leaderboardRank == 0 ? "-" : string.Format("{0}{1}", member.regionMember.leaderboardRank, leaderboardExtension);
					UIDataContext.instance.SetValue("game.ui.region.playerRank", rank);
				}
			}
		}
	}
}
