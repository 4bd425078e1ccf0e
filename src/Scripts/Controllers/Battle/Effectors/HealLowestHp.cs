/*
 * Heals its target once when it starts, if the target is alive, by the CalcHealthIncOverTime
 * amount, shows a green popup, and then completes. The hero it heals is the target passed to
 * OnInit; this class performs no lowest-HP search itself.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class HealLowestHp : Effector {

        public HealLowestHp() {}

        public override void OnStart() {
            base.OnStart();
           Heal();
        }

        private void Heal() {
            if (currTarget.HeroState != "BattleHeroDead") {
                float modAmount = 0;
                int health = EffectorHelpers.CalcHealthIncOverTime(ownerHero, this, ref modAmount);

                currTarget.SetHealth(currTarget.GetHealth() + health);
                battleFxController.CreateFloatingTextObject("-1", currTarget.UniqueId, currTarget.heroOVC.contextAnchor.position, string.Format("+{0} HP", health), Color.green, 1f, 1f, "battleFloatingTextAnimated");
            }

            // The effector completes even when the target is dead and nothing was healed.
            SetIsComplete();
        }
    }
}
