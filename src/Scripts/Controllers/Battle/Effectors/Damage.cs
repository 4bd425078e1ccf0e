/*
 * Deals damage once when it starts. It computes the hit with CalcTotalDamage, scales it by the
 * target's shield modifiers, subtracts it from the target, heals the owner by a life-steal share,
 * and then completes.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class Damage : Effector {

        public Damage() {}

        public override void OnStart() {
            base.OnStart();
            DoDamage();
        }

        private void DoDamage() {
            if (currTarget != null) {
                float modAmount = 0;
                float dmgAmount = EffectorHelpers.CalcTotalDamage(ownerHero, ownerSkill, this, currTarget, ref modAmount);
                // A modifier of 1 zeroes the hit and a modifier of 0 leaves it whole. Shield
                // returns 1 while it absorbs the hit.
                float shieldDmgMod = (1 - currTarget.GetAllShieldDamageModifiers(dmgAmount));
                dmgAmount =  shieldDmgMod * dmgAmount;

                if(dmgAmount > 0){
                    currTarget.SetHealth(currTarget.GetHealth() - dmgAmount);

                    EffectorHelpers.DoDamageTextPopup(battleFxController, currTarget, dmgAmount, modAmount);

                    // do lifesteal
                    float stealAmount = dmgAmount * EffectorHelpers.CalcLifeStealHealth(ownerHero, ownerSkill, this, currTarget, ref modAmount);
                    if(stealAmount > 0){
                        ownerHero.SetHealth(ownerHero.GetHealth() + stealAmount);
                        EffectorHelpers.DoAddHealthTextPopup(battleFxController, ownerHero, stealAmount, modAmount);
                    }
                }
            }

            // The attack animation is reset and the effector completes even when there is no
            // target.
            ownerHero.SetAnimationBool("Attack", false);
            SetIsComplete();
        }
    }
}
