/*
 * A hero battle state that logs its entry and reports that no skill can be triggered while it is
 * current. On exit it lowers the Move animation flag so the walk animation does not carry into the
 * next state.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using UnityEngine;

namespace BrataRen.MergeKingdom.States
{
	public class BattleHeroWalk : State
	{
		public const string BATTLE_HERO_WALK = "BattleHeroWalk";

		public BattleHeroWalk()
		{
		}

		public override void OnEnter()
		{
			Debug.Log("HERO_STATE: WALK");
		}

		public override void OnUpdate()
		{
		}

		public override void OnExit()
		{
			owner.heroController.heroController.SetAnimationBool("Move", false);
		}

		public override bool CanTriggerSkill()
		{
			return false;
		}
	}
}
