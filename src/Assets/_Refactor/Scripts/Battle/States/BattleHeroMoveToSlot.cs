/*
 * Moves a hero to its TargetSlot: OnEnter starts the Move animation and tweens the entity over the
 * configured battle movement time with quadratic ease-in-out, then the completion callback
 * switches to idle and stops the animation unless the hero died in the meantime. While moving, the
 * state reports itself as blocking and refuses skills.
 */
using static Easing;
using BrataRen.MergeKingdom.Battle;
using UnityEngine;

namespace BrataRen.MergeKingdom.States
{
    public class BattleHeroMoveToSlot : State
    {
        public const string BATTLE_HERO_MOVE_TO_SLOT = "BattleHeroMoveToSlot";
        private HeroController heroController;
        public override void OnEnter()
        {
            
            isComplete = false;
            owner.heroController.heroController.SetAnimationBool("Move", true);
            heroController = owner.heroController.heroController;
            BattleSlot targetSlot = heroController.TargetSlot;
            // The distance goes only to the log; every move takes the same configured time,
            // however far it is.
            float distance = Vector3.Distance(targetSlot.transform.position, heroController.Transform.position);
            float time = dataProvider.GetGameConfig().battleCharMovementTime;
            Debug.Log("Combatant: "+ this.heroController.HeroEntity.gameObject.id +" target slot: " + heroController.TargetSlot.slotNum + " distance: "+ distance + " total time: " + time);
            heroController.HeroEntity.MoveToPosition(targetSlot.transform.position, time, Functions.QuadraticEaseInOut, () =>
            {
                // A hero that died mid-move stays dead, and isComplete stays false.
                if (heroController.HeroState != BattleHeroDead.BATTLE_HERO_DEAD)
                {
                    isComplete = true;
                    heroController.heroStateMachine.SetState(BattleHeroIdle.BATTLE_HERO_IDLE);
                    owner.heroController.heroController.SetAnimationBool("Move", false);
                }
            });
        }

        public override void OnUpdate()
        {
        }

        public override void OnExit()
        {
            isComplete = false;
        }

        public override bool IsBlockingState()
        {
            return true;
        }

        public override bool CanTriggerSkill()
        {
            return false;
        }
    }
}
