/*
 * A hero battle state that raises the Victory animation flag on the owner's hero controller when
 * entered and lowers it on exit. It reports that no skill can be triggered meanwhile.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;

namespace BrataRen.MergeKingdom.States
{
	public class BattleHeroVictory : State
	{
		public BattleHeroVictory()
		{
		}

		public override void OnEnter()
		{
			owner.heroController.heroController.SetAnimationBool("Victory", true);
		}

		public override void OnUpdate()
		{
		}

		public override void OnExit()
		{
			owner.heroController.heroController.SetAnimationBool("Victory", false);
		}

		public override bool CanTriggerSkill()
		{
			return false;
		}
	}
}
