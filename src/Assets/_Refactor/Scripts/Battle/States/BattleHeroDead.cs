/*
 * State entered when a hero dies: OnEnter turns off the victory, move and attack bools, resets any
 * pending Cancel trigger and sets Dead, and CanTriggerSkill returns false, so no base attack
 * starts.
 */
using BrataRen.MergeKingdom.Battle;

namespace BrataRen.MergeKingdom.States
{
    public class BattleHeroDead : State
    {
        /// <summary>
        /// HeroController compares state names with this constant to detect death, and its
        /// HeroState setter ignores changes once this state is current.
        /// </summary>
        public const string BATTLE_HERO_DEAD = "BattleHeroDead";

        public override void OnEnter()
        {
            owner.heroController.heroController.SetAnimationBool("Victory",false);
            owner.heroController.heroController.SetAnimationBool("Move",false);
            owner.heroController.heroController.SetAnimationBool("Attack",false);
            owner.heroController.heroController.ResetAnimationTrigger("Cancel");
            owner.heroController.heroController.SetAnimationBool("Dead", true);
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
