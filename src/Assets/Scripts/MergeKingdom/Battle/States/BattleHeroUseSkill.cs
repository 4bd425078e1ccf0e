/*
 * A hero battle state with empty enter, update and exit hooks that reports that no skill can be
 * triggered while it is the current state.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;

namespace BrataRen.MergeKingdom.States
{
	public class BattleHeroUseSkill : State
	{
		public const string BATTLE_HERO_USE_SKILL = "BattleHeroUseSkill";

		public BattleHeroUseSkill()
		{
		}

		public override void OnEnter()
		{
		}

		public override void OnUpdate()
		{
		}

		public override void OnExit()
		{
		}

		public override bool CanTriggerSkill()
		{
			return false;
		}
	}
}
