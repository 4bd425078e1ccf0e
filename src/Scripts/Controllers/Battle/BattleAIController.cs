using System.Collections.Generic;
using Entitas;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.States;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {
    /// <summary>
    /// Each Execute targets a random living hero on targetSide that has active skills, then fires
    /// one of that hero's ready skills chosen at random.
    /// </summary>
    public class BattleAIController : IExecuteSystem {
        #region Fields

        public bool enableAI = true;

        protected BattleController battleController;

        protected BattleSide targetSide;

        protected List<HeroController> heroControllers = new List<HeroController>();

        protected HeroController selectedHeroController;

        protected Skill selectedSkill;

        #endregion Fields

        public BattleAIController(BattleController battleController, BattleSide side) {
            this.battleController = battleController;
            targetSide = side;
        }

        public virtual void StartBattleAI() {
            Cleanup();
            SelectTargetHero();
        }

        protected virtual void SelectTargetHero() {
            selectedHeroController = null;
            heroControllers.Clear();
            heroControllers.AddRange(battleController.GetAllAssignedHeros(targetSide));
            // Dead heroes and heroes without active skills are filtered out, so a selected hero
            // always has skills to choose from.
            heroControllers.RemoveAll(h => h.HeroState == BattleHeroDead.BATTLE_HERO_DEAD || h.ActiveSkills.Count == 0);

            if (heroControllers.Count != 0) {
                // The int overload excludes the upper bound, so the index is 0 to Count-1.
                selectedHeroController = heroControllers[Random.Range(0, heroControllers.Count)];
            }
        }

        public virtual void Execute() {
            if (!enableAI || !battleController.CanTriggerSkill()) return;

            // The previous skill belonged to the old hero, so it is dropped before choosing a new
            // hero.
            if (selectedHeroController == null || selectedHeroController.HeroState == BattleHeroDead.BATTLE_HERO_DEAD) {
                selectedSkill = null;
                SelectTargetHero();
                if (selectedHeroController == null) return;
            }

            if (selectedSkill == null) {
                SelectNewSkill();
            }

            TryActivateSkill();
        }

        protected virtual void SelectNewSkill() {
            List<Skill> readySkills = selectedHeroController.ActiveSkills.FindAll(o => o.CanExecute());
            // With no ready skill, selectedSkill stays null and the next Execute tries again.
            if (readySkills.Count == 0) return;

            selectedSkill = readySkills[Random.Range(0, readySkills.Count)];
            selectedHeroController.NextSkill = selectedSkill;
        }

        protected virtual void TryActivateSkill() {
            if (selectedHeroController == null || selectedSkill == null) return;

            if (battleController.ActivateSkill(selectedHeroController.UniqueId, selectedSkill.GetSkillId())) {
                // After a successful cast a new hero is chosen. A failed cast keeps the same hero
                // and skill for the next frame.
                selectedSkill = null;
                SelectTargetHero();
            }
        }

        public virtual void Cleanup() {
            selectedHeroController = null;
            selectedSkill = null;
            heroControllers.Clear();
        }
    }
}
