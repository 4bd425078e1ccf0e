/*
 * Runs one side's heroes automatically. It keeps a pool of living heroes from targetSide, picks
 * one at random, gives it the next skill in a shared round-robin index, and fires that skill
 * through battleController once every condition holds. Each fired skill rotates to a different
 * hero. The previous pick is removed from the pool, so each hero is picked once before the pool is
 * refilled. StartBattleAI must run before Execute does anything, and Cleanup resets the selection
 * and the pool but not the skill index.
 */
using System.Collections.Generic;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Battle.Skills;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {
    public class DungeonBattleAIController : BattleAIController {
        #region Fields

        public bool enableAI = true;

        /// <summary>
        /// Index into the selected hero's ActiveSkills, shared across all heroes. It wraps to 0
        /// when it reaches or passes the current hero's skill count. For example, an index of 2 on
        /// a hero with 2 skills restarts at skill 0.
        /// </summary>
        private int currSkillIdx;

        #endregion Fields

        public DungeonBattleAIController(BattleController battleController, BattleSide side)
            : base(battleController, side) {
        }

        public override void StartBattleAI() {
            // Emptying the pool forces SelectTargetHero to refill it from battleController.
            heroControllers.Clear();
            SelectTargetHero();
        }

        protected override void SelectTargetHero() {
            if (selectedHeroController != null) {
                // Dropping the last pick from the pool makes selection work without replacement.
                heroControllers.Remove(selectedHeroController);
                selectedHeroController = null;
            }

            // Dead heroes are filtered both before and after the refill, so neither stale entries
            // nor fresh dead heroes can be picked.
            heroControllers.RemoveAll(h => h.HeroState == "BattleHeroDead");

            // The pool is refilled only once it is exhausted, which starts a new round over all
            // assigned heroes.
            if (heroControllers.Count == 0) {
                List<HeroController> assignedHeros = battleController.GetAllAssignedHeros(targetSide);
                heroControllers.AddRange(assignedHeros);
            }

            heroControllers.RemoveAll(h => h.HeroState == "BattleHeroDead");

            if (heroControllers.Count != 0) {
                // Random.Range with int arguments excludes the upper bound, which gives an index
                // from 0 to Count-1.
                selectedHeroController = heroControllers[Random.Range(0, heroControllers.Count)];
            }
        }

        public override void Execute() {
            if (!battleController.CanTriggerSkill() || !enableAI) return;

            // An empty pool means the last selection found no living hero. Execute then does
            // nothing until StartBattleAI refills the pool.
            if (heroControllers.Count == 0) return;

            if (selectedHeroController == null) {
                selectedSkill = null;
                SelectTargetHero();
            }

            // if target is selected and skill is not, select skill
            if (selectedHeroController != null && selectedSkill == null && battleController.CanTriggerSkill()) {
                SelectNewSkill();
            }

            // try to active skill
            TryActivateSkill();
        }

        /// <summary>
        /// This keeps only the skills that can execute, have not already been applied by type on
        /// the hero's TargetHero, and are affordable with current mana. TargetHero must be
        /// non-null.
        /// </summary>
        List<Skill> GetAllSkillsReadyForActivate(HeroController selectedHero) {
            return selectedHero.ActiveSkills.FindAll(o =>
                o.CanExecute() && !selectedHero.TargetHero.HasSkillTypeApplied(o) &&
                selectedHero.HasEnoughManaToTriggerSkill(o.GetSkillId()));
        }

        protected override void SelectNewSkill() {
            // A dead or targetless hero triggers a reselect. selectedSkill stays null, so the next
            // Execute selects a skill again.
            if (selectedHeroController.HeroState != "BattleHeroDead" && selectedHeroController.TargetHero != null) {
                if (currSkillIdx >= selectedHeroController.ActiveSkills.Count) {
                    currSkillIdx = 0;
                }
                // NextSkill publishes the upcoming skill on the hero itself.
                selectedSkill = selectedHeroController.ActiveSkills[currSkillIdx];
                selectedHeroController.NextSkill = selectedSkill;
                currSkillIdx++;
                if (currSkillIdx >= selectedHeroController.ActiveSkills.Count) {
                    currSkillIdx = 0;
                }
            }
            else {
                SelectTargetHero();
            }
        }

        protected override void TryActivateSkill() {
            // If any check fails, the hero and skill stay selected and are retried on the next
            // Execute.
            if (selectedHeroController != null && selectedSkill != null
                && battleController.CanTriggerSkill() && selectedHeroController.HeroState != "BattleHeroDead"
                && selectedHeroController.CanCurrStateTriggerSkill()
                && selectedHeroController.HasEnoughManaToTriggerSkill(selectedSkill.GetSkillId())) {
                battleController.ActivateSkill(selectedHeroController.UniqueId, selectedSkill.GetSkillId());
                // After firing, the skill is cleared and a different hero is picked.
                selectedSkill = null;

                SelectTargetHero();
            }
        }

        public override void Cleanup() {
            selectedHeroController = null;
            selectedSkill = null;
            heroControllers.Clear();
            // Cleanup re-enables the AI, but currSkillIdx carries over.
            enableAI = true;
        }
    }
}
