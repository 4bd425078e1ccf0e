/*
 * Stuns the target on start: it clears the attack, move and victory animation flags, sets the
 * stunned state, plays the cancel trigger and cancels any skill in progress. On end, a living
 * target is returned to idle.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class Stun : Effector {

        public Stun() {}

        public override void OnStart() {
            base.OnStart();

            // The base OnStart has already run, so a dead target still gets a countdown and a
            // popup but no stun.
            if (currTarget.HeroState == "BattleHeroDead")
                return;

            currTarget.SetAnimationBool("Attack", false);
            currTarget.SetAnimationBool("Move", false);
            currTarget.SetAnimationBool("Victory", false);
            currTarget.HeroState = "BattleHeroStunned";
            currTarget.PlayAnimationTrigger("Cancel");
            currTarget.CancelSkillExecution();
            currTarget.SetAnimationBool("Attack", false);
        }

        public override void OnEnd() {
            // A dead target keeps its dead state.
            if (currTarget.HeroState != "BattleHeroDead") {
                currTarget.HeroState = "BattleHeroIdle";
            }

            base.OnEnd();
        }
    }
}
