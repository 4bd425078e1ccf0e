/*
 * Resting state a hero enters at the end of Init, after a skill ends and after a slot move;
 * entering it logs the object's id and clears the move, victory, attack and special bools.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Battle;

namespace BrataRen.MergeKingdom.States
{
    public class BattleHeroIdle : State
    {
        public const string BATTLE_HERO_IDLE = "BattleHeroIdle";

        public override void OnEnter()
        {
            Debug.Log("HERO_STATE: IDLE " + owner.gameObject.id);
            owner.heroController.heroController.ClearAllAnimBools();
        }

        public override void OnUpdate()
        {
            
        }

        private void CheckDistanceFromTarget()
        {
            
        }

        public override void OnExit()
        {
            

        }
    }
}
