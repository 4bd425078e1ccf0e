/*
 * State set while the entity loads, before Init switches to idle; it only logs on entry and
 * refuses skills.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.States
{
    public class BattleHeroReady : State
    {
        public override void OnEnter()
        {
            Debug.Log("HERO_STATE: READY");
        }

        public override void OnUpdate()
        {
        }

        public override void OnExit()
        {
        }

        public override bool CanTriggerSkill()
        {
            return false;
        }
    }
}
