/*
 * This effector has no special start logic; its OnStart only defers to the base class.
 */
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class ReduceDamage : Effector {

        public ReduceDamage() {}

        public override void OnStart() {
            base.OnStart();
        }
    }
}
