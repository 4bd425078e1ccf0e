/*
 * Splits an effect's duration into ticks of tickTime seconds. Each OnUpdate counts down the time
 * to the next tick, runs OnTick and decrements the remaining ticks. When no ticks remain, it calls
 * OnEnd itself. It does not call base.OnUpdate, so the endTime countdown is not used.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Battle {
    public class TickEffector : Effectors.Effector {
        protected float currentRemaining;

        protected int numTicksRemaining;

        protected int totalTicks;

        public TickEffector() {}

        public override void OnStart() {
            base.OnStart();
            CalculateEffectorParams();
        }

        public override void OnUpdate() {
            currentRemaining -= Time.deltaTime;
            if (currentRemaining < 0) {
                OnTick();
                // The next tick waits a full tickTime again.
                currentRemaining = effectorData.tickTime;
                numTicksRemaining -= 1;
            }

            if (numTicksRemaining <= 0) {
                // execute the OnEnds for the effectors
                OnEnd();
            }
        }

        protected virtual void OnTick() {
            ownerHero.OnHeroEffectorTick(this);
        }

        public override float GetEffectorTimeNormalized() {
            // The fraction is measured in ticks, not seconds. For example, 2 of 4 ticks left gives
            // 0.5.
            return (float)numTicksRemaining / (float)totalTicks;
        }

        public override void AddEffectorMultiplier(EffectorData effectorData) {
            base.AddEffectorMultiplier(effectorData);
            // Adding a stack restarts the tick schedule from the full count.
            CalculateEffectorParams();
        }

        public override void AddEffectorAddition(HeroController ownerHero, EffectorData otherEffector) {
            base.AddEffectorAddition(ownerHero, otherEffector);
            CalculateEffectorParams();
        }

        protected virtual void CalculateEffectorParams() {
            currentRemaining = effectorData.tickTime;
            // For example, a duration of 10 with tickTime 3 gives floor(3.33), which is 3 ticks,
            // firing at about 3, 6 and 9 seconds.
            numTicksRemaining = Mathf.FloorToInt((effectorData.duration + EffectorHelpers.GetModValueForParameter(ownerHero, this, "duration")) / effectorData.tickTime);
            totalTicks = numTicksRemaining;
        }
    }
}
