/*
 * This effector type adds no behavior of its own beyond the Effector base.
 */
using BrataRen.MergeKingdom.Battle.Effectors;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Battle.Skills;

namespace BrataRen.MergeKingdom.Battle.Effectors {
    public class LifeSteal : Effector {

        public LifeSteal() {}
    }
}
