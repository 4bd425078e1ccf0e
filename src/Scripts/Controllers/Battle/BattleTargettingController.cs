/*
 * Keeps one shared focus target per battle side, which is the occupant of slot 0 on the opposing
 * side, and pushes it into TargetHero of every assigned hero on that side. RefreshTargets
 * recomputes the target for one side, then re-pushes the cached targets of both sides. Cleanup
 * drops the cached targets. GetTargets separately resolves the list of heroes an effector should
 * hit, based on a target type and the hero that triggered it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;

namespace BrataRen.MergeKingdom.Controllers {

    public class BattleTargetingController {

        #region Fields

        /// <summary>
        /// Source of slot lookups and per-side hero lists; this class only reads from it.
        /// </summary>
        private BattleController battleController;

        /// <summary>
        /// Focus target for player heroes, taken from enemy slot 0; it is kept until it is
        /// reassigned or Cleanup runs.
        /// </summary>
        private HeroController playerTarget;

        /// <summary>
        /// Focus target for enemy heroes, taken from player slot 0.
        /// </summary>
        private HeroController opponentTarget;

        #endregion Fields

        public BattleTargetingController(BattleController battleController) {
            this.battleController = battleController;
        }

        /// <summary>
        /// Only the cached targets are cleared; heroes keep whatever TargetHero they were last
        /// given.
        /// </summary>
        public void Cleanup() {
            playerTarget = null;
            opponentTarget = null;
        }

        public void RefreshTargets(BattleSide side) {
            AssignTargetForSide(side);
        }

        private void AssignTargetForSide(BattleSide side) {
            // Heroes of a side attack the other side. Any value other than ENEMY maps to ENEMY.
            BattleSide oppSide = side == BattleSide.ENEMY ? BattleSide.PLAYER : BattleSide.ENEMY;
            BattleSlot tempFrontRow = battleController.GetSlotBySlotNum(oppSide, 0);
            // If slot 0 does not exist, the previous target stays cached. An empty slot caches
            // null, and the update methods then skip that side.
            if (tempFrontRow != null) {
                if (side == BattleSide.PLAYER) {
                    playerTarget = tempFrontRow.occupant;
                }
                else if (side == BattleSide.ENEMY) {
                    opponentTarget = tempFrontRow.occupant;
                }
            }
            // Both sides are re-pushed whichever side was refreshed. Each push runs only when its
            // cached target is set and not dead.
            UpdateEnemyHeroesTarget();
            UpdatePlayerHeroesTarget();
        }

        public void UpdatePlayerHeroesTarget() {
            // With no living target, the heroes keep their previous TargetHero instead of being
            // cleared.
            if (playerTarget != null && playerTarget.HeroState != "BattleHeroDead") {
                // update player heroes target
                List<HeroController> allPlayerHeroes = battleController.GetAllAssignedHeros(BattleSide.PLAYER);
                foreach (HeroController playerHeroController in allPlayerHeroes) {
                    playerHeroController.TargetHero = playerTarget;
                }
            }
        }

        public void UpdateEnemyHeroesTarget() {
            if (opponentTarget != null && opponentTarget.HeroState != "BattleHeroDead") {
                // update enemy heroes target
                List<HeroController> allEnemyHeroes = battleController.GetAllAssignedHeros(BattleSide.ENEMY);
                foreach (HeroController enemyHeroController in allEnemyHeroes) {
                    enemyHeroController.TargetHero = opponentTarget;
                }
            }
        }
        /// <summary>
        /// Each list is resolved from the trigger hero's side. TARGET_ENEMY can yield a list
        /// holding null when the trigger hero has no TargetHero.
        /// </summary>
        public List<HeroController> GetTargets(EffectorTargetType targetType, HeroController triggerHeroController) {
            List<HeroController> result;
            switch (targetType) {
                case EffectorTargetType.SELF:
                    result = new List<HeroController> { triggerHeroController };
                    break;
                case EffectorTargetType.TARGET_ENEMY:
                    result = new List<HeroController> { triggerHeroController.TargetHero };
                    break;
                case EffectorTargetType.ALL_ALLY:
                    result = battleController.GetAllAssignedHeros(triggerHeroController.BattleSide);
                    break;
                case EffectorTargetType.ALL_ENEMIES:
                    BattleSide side = triggerHeroController.BattleSide == BattleSide.ENEMY ? BattleSide.PLAYER : BattleSide.ENEMY;
                    result = battleController.GetAllAssignedHeros(side);
                    break;
                case EffectorTargetType.ALLY_LOW_HP:
                    List<HeroController> allyHeroes = battleController.GetAllAssignedHeros(triggerHeroController.BattleSide);
                    // This sorts ascending by GetPercentageHealth, so index 0 is the ally with the
                    // lowest health share. For example, 60 of 300 beats 40 of 100.
                    allyHeroes.Sort((x, y) => x.GetPercentageHealth().CompareTo(y.GetPercentageHealth()));
                    // A side with no assigned heroes yields an empty list rather than failing.
                    result = allyHeroes.Any() ? new List<HeroController> { allyHeroes[0] } : new List<HeroController>();
                    break;
                case EffectorTargetType.ENEMY_LOW_HP:
                    BattleSide oppSide = triggerHeroController.BattleSide == BattleSide.ENEMY ? BattleSide.PLAYER : BattleSide.ENEMY;
                    List<HeroController> enemyHeroes = battleController.GetAllAssignedHeros(oppSide);
                    // This ranks by absolute GetHealth. For example, 40 of 100 beats 60 of 300,
                    // the opposite of the ally case.
                    enemyHeroes.Sort((x, y) => x.GetHealth().CompareTo(y.GetHealth()));
                    result = enemyHeroes.Any() ? new List<HeroController> { enemyHeroes[0] } : new List<HeroController>();
                    break;
                default:
                    // Target types not listed here resolve to no heroes.
                    result = new List<HeroController>();
                    break;
            }

            return result;
        }
    }
}
