/*
 * Hero state whose enter, update and exit steps are all empty, so while it is current the state
 * machine changes nothing on the entity.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Components;
using BrataRen.Framework.Logger;

namespace BrataRen.MergeKingdom.States {
    public class HeroAttackTarget : State {

        public HeroAttackTarget() : base() { }


        public override void OnEnter() {
                  
        }

        public override void OnUpdate() {
           
        }

        public override void OnExit() {

        }

    }
}
