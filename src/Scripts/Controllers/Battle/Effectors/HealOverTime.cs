/*
 * Heals a living target by CalcHealthIncOverTime on each tick and shows a heal popup.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class HealOverTime : TickEffector {

        public HealOverTime() {}

        public override void OnEnd() {
            base.OnEnd();

            // After the base class detaches the effector from the target, it is also removed from
            // the hero that owns the skill, which can be a different hero.
            ownerSkill.heroController.RemoveEffector(this);
        }

        protected override void OnTick() {

            if (currTarget.HeroState != "BattleHeroDead") {
                float modAmount = 0;
                int health = EffectorHelpers.CalcHealthIncOverTime(ownerHero, this, ref modAmount);
                currTarget.SetHealth(currTarget.GetHealth() + health);
                EffectorHelpers.DoAddHealthTextPopup(battleFxController, currTarget, health, modAmount);
            }

            base.OnTick();
        }
    }
}
