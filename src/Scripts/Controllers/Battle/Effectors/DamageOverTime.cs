/*
 * Deals CalcTotalDamage to a living target on each tick and shows a damage popup. Unlike Damage,
 * it applies no shield modifier and no life steal.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class DamageOverTime : TickEffector {

        public DamageOverTime() {}

        protected override void OnTick() {
            if (currTarget.HeroState != "BattleHeroDead") {
                float modAmount = 0;
                float dmgAmount = EffectorHelpers.CalcTotalDamage(ownerHero, ownerSkill, this, currTarget, ref modAmount);

                currTarget.SetHealth(currTarget.GetHealth() - dmgAmount);

                EffectorHelpers.DoDamageTextPopup(battleFxController, currTarget, dmgAmount, modAmount);
            }

            // The owner is notified of the tick even when the target is dead.
            base.OnTick();
        }
    }
}
