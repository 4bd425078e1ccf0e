/*
 * Entity state that hides the owner's view object on entry and does nothing on update or exit, so
 * the entity stays hidden until a later state, such as HeroIdle, shows it again.
 */
using UnityEngine;
using Entitas;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.States.Common {
    public class Questing : State {

        public Questing() : base() { }

        public override void OnEnter() {
            owner.viewObject.SetActive(false);
        }

        public override void OnUpdate() { }

        public override void OnExit() { }

    }
}
