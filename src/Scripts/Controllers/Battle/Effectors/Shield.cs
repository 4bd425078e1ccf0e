/*
 * Gives the target a shield pool sized from the owner's MaxHealth. The pool absorbs hits, drains
 * by a fixed share of its maximum on each tick, and can grow by stacking. While active, a shield
 * slider is shown on the target's context UI, and each change is reported through
 * ownerHero.OnHeroEffectorTick. Damage asks GetShieldDamageMod before each hit, and a hit larger
 * than the remaining shield breaks it and completes the effector.
 */
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class Shield : TickEffector {
        private float maxShieldValue;

        private float shieldValue;

        public Shield() {}

        public override void OnStart() {
            base.OnStart();
            // For example, an owner MaxHealth of 500 at 20% gives a shield of 100.
            shieldValue = ownerHero.MaxHealth * ((effectorData.hpPercHeal + EffectorHelpers.GetModValueForParameter(ownerHero, this, "hpPercHeal")) / 100);

            maxShieldValue = shieldValue;

            BattleContextUIController battleContextUIController = battleController.contextUIController.GetContextUI<BattleContextUIController>(currTarget.Transform);
            if (battleContextUIController != null) {
                battleContextUIController.SetShieldSliderActive(true);
            }

            ownerHero.OnHeroEffectorTick(this);
        }

        protected override void OnTick() {
            if (effectorData.shieldLossPerSecPerc > 0) {
                // The loss is a share of the maximum, not of the remaining shield. For example, a
                // maximum of 100 at 5% loses 5 per tick.
                ReduceShieldValueBy(maxShieldValue, effectorData.shieldLossPerSecPerc + EffectorHelpers.GetModValueForParameter(ownerHero, this, "shieldLossPerSecPerc"));
            }
            base.OnTick();
        }

        private void ReduceShieldValueBy(float damage, float perc) {
            shieldValue -= damage * (perc / 100);
            ownerHero.OnHeroEffectorTick(this);
        }

        public override float GetShieldDamageMod(float damage) {
            // For example, a shield of 100 hit for 40 with shieldDamageMod 50 drops to 80.
            // Returning 1 makes Damage cancel the hit.
            if (damage <= shieldValue) {
                float modAmount = EffectorHelpers.GetModValueForParameter(ownerHero, this, "shieldDamageMod");
                shieldValue -= damage * ((effectorData.shieldDamageMod + modAmount) / 100);
                ownerHero.OnHeroEffectorTick(this);
                return 1f;
            }

            // A hit larger than what remains breaks the shield and returns 0, so the full hit
            // lands.
            shieldValue = 0;
            SetIsComplete();

            return 0f;
        }

        public override void AddEffectorAddition(HeroController ownerHero, EffectorData otherEffector) {
            // stackCount starts at 0, so a limit of N allows N additions. The base class is not
            // called, so the tick count is not recalculated.
            if (stackCount >= effectorData.stackLimit) {
                return;
            }

            shieldValue += ownerHero.MaxHealth * ((effectorData.hpPercHeal + EffectorHelpers.GetModValueForParameter(ownerHero, this, "hpPercHeal")) / 100);

            // The maximum only grows, which keeps the decay and the slider scaled to the peak
            // value.
            if (shieldValue > maxShieldValue) {
                maxShieldValue = shieldValue;
            }

            stackCount += 1;
        }

        public override float GetShieldPower() {
            return shieldValue;
        }

        public override float GetMaxShieldPower() {
            return maxShieldValue;
        }

        public override void OnEnd() {
            base.OnEnd();
            // The slider is hidden once the effector has ended.
            BattleContextUIController battleContextUIController = battleController.contextUIController.GetContextUI<BattleContextUIController>(currTarget.Transform);
            if (battleContextUIController != null) {
                battleContextUIController.SetShieldSliderActive(false);
            }
        }
    }
}
