/*
 * Stun state: entering clears the victory, move and attack bools and fires the Cancel trigger, and
 * CanTriggerSkill returns false, so base attacks don't start while stunned. Exiting only logs.
 */
using BrataRen.MergeKingdom.Battle;
using UnityEngine;

namespace BrataRen.MergeKingdom.States
{
    public class BattleHeroStunned : State
    {
        public const string BATTLE_HERO_STUNNED = "BattleHeroStunned";

        public override void OnEnter()
        {
            Debug.Log("HERO_STATE: STUNNED");
            owner.heroController.heroController.SetAnimationBool("Victory",false);
            owner.heroController.heroController.SetAnimationBool("Move",false);
            owner.heroController.heroController.SetAnimationBool("Attack",false);
            owner.heroController.heroController.PlayAnimationTrigger("Cancel");
        }

        public override void OnUpdate()
        {
        }

        public override void OnExit()
        {
            Debug.Log("HERO_STATE: EXIT STUNNED");
        }

        public override bool CanTriggerSkill()
        {
            return false;
        }
    }
}
