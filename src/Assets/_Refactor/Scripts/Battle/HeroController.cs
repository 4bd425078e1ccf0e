/*
 * Runs one combatant in a battle: Init spawns its entity, builds Skill objects from its CombatData
 * and seats it on a BattleSlot, after which OnUpdate is called each frame to start base attacks,
 * tick skills and effectors, and update the state machine. At most one skill is current at a time;
 * ActivateSkill starts it, and animation events arriving through HeroEventController, mainly
 * OnSkillEndEvent, finish it. Health, mana and death go through BattleController, and the buff and
 * shield getters sum the applied effectors into multipliers. Init must run first, as the entity,
 * state machine and skills exist only after it.
 */
using Entitas;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static Easing;
using BrataRen.Framework;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Battle.Effectors;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.States;


namespace BrataRen.MergeKingdom.Battle
{
    public class HeroController : IDisposable
    {
        public HeroStats heroStats;
        protected DataProvider dataProvider;
        protected ObjectFactory objectFactory;
        protected BattleController battleController;
        private float currHealth;
        private Animator heroAnimator;
        /// <summary>
        /// Every skill built from combatData.skill, in list order, base attack included, with one
        /// Skill instance per listed id.
        /// </summary>
        private List<Skill> availableSkills = new List<Skill>();
        private List<Effector> appliedEffectors = new List<Effector>();
        /// <summary>
        /// Skills other than the base attack, filled by Init.
        /// </summary>
        private List<Skill> activeSkills = new List<Skill>();
        private BattleFXController battleFxController;
        public StateMachine heroStateMachine;
        private ActionController actionController;
        /// <summary>
        /// While true, OnUpdate returns at once, so skills, effectors and the state machine stop
        /// ticking.
        /// </summary>
        private bool heroPaused = false;
        /// <summary>
        /// The one skill currently running, or null when the hero is free to start another;
        /// ActivateSkill sets it and OnSkillEndEvent clears it.
        /// </summary>
        private Skill currActiveSkill;
        private List<ExpeditionItem> expeditionItems;
        private Skill nextSkill;
        public ObjectDataVO ObjectDataVo;

        public HeroController(BattleController battleController, List<ExpeditionItem> allExpeditionItems,
            RemoteCombatData remoteCombatData = null)
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            this.battleController = battleController;
            this.remoteCombatData = remoteCombatData;
            expeditionItems = allExpeditionItems;
        }

        public List<Skill> AvailableSkills => availableSkills;

        public List<Skill> ActiveSkills => activeSkills;

        /// <summary>
        /// Each assignment, null included, also refreshes the boss skill icon in BattleController.
        /// </summary>
        public Skill NextSkill {
            get => nextSkill;
            set {
                nextSkill = value;
                battleController.UpdateBossSkillIcon(this, nextSkill);
            }
        }

        public CombatData combatData { get; protected set; }
        public RemoteCombatData remoteCombatData { get; protected set; }
        public BattleSide BattleSide { get; protected set; }

        /// <summary>
        /// Reads and writes go through the state machine. Once the hero is in the dead state,
        /// assignments are ignored, so nothing routed through this setter can leave it;
        /// OnBattleControllerProcessDead calls the state machine directly instead.
        /// </summary>
        public String HeroState
        {
            set
            {
                if (HeroState == BattleHeroDead.BATTLE_HERO_DEAD) return;
                heroStateMachine.SetState(value);
            }
            get => heroStateMachine.GetCurrStateName();
        }

        /// <summary>
        /// Scaled by DamageMod, e.g. maxHP 200 with a difficultyMod of 1.5 gives 300.
        /// </summary>
        public float MaxHealth => heroStats.maxHP * DamageMod;
        public Entity HeroEntity { get; private set; }
        public long UniqueId { get; private set; }
        public long HutUniqueId { get; private set; }
        public ObjectViewController heroOVC { get; private set; }

        private HeroController targetHero;
        public BattleSlot targetSlot;

        /// <summary>
        /// When the target is missing or dead, the getter first asks the targeting controller to
        /// refresh targets for this side, then returns the field as it stands afterwards, which can
        /// still be null.
        /// </summary>
        public HeroController TargetHero {
            get {
                if (targetHero == null || targetHero.HeroState == BattleHeroDead.BATTLE_HERO_DEAD)
                    battleController.battleTargetingController.RefreshTargets(BattleSide);

                return targetHero;
            }

            set => targetHero = value;
        }

        public BattleSlot TargetSlot {
            get => targetSlot;
            set => targetSlot = value;
        }

        public float DamageMod {
            get {
                // no difficulty mods for players or non stage missions
                if (battleController.memberToAttack == null || BattleSide == BattleSide.PLAYER)
                    return 1f;
                // Enemies take the difficultyMod of the attacked member, which scales both their
                // MaxHealth and their starting health.
                return battleController.memberToAttack.difficultyMod;
            }
        }

        /// <summary>
        /// Items whose validEffectorTargets contain the id; a new list on each call, empty when
        /// none match.
        /// </summary>
        public List<ExpeditionItem> GetAllExpeditionItemsForEffectorId(string effectorId)
        {
            return expeditionItems.FindAll(o => o.validEffectorTargets.Contains(effectorId));
        }

        /// <summary>
        /// Returns the list given to the constructor itself, not a copy.
        /// </summary>
        public List<ExpeditionItem> GetAllExpeditionItems()
        {
            return expeditionItems;
        }

        /// <summary>
        /// True only when more than one skill id is configured and the first one is a base attack,
        /// e.g. a base attack plus one special; with a single id the data lookup is never made.
        /// </summary>
        public bool HasSkills()
        {
            return combatData.skill.Count > 1 && dataProvider.GetHeroSkillData(combatData.skill[0]).isBaseAttack;
        }

        public Transform Transform => HeroEntity.transform;

        public BattleContextUIController ContextUI =>
            battleController.contextUIController.GetContextUI<BattleContextUIController>(this.Transform);

        /// <summary>
        /// False while any skill is current; otherwise the current state decides, and the dead,
        /// move-to-slot, ready and stunned states all refuse.
        /// </summary>
        public bool CanCurrStateTriggerSkill()
        {
            if (currActiveSkill != null) return false;
            return heroStateMachine.currentState.CanTriggerSkill();
        }

        public void SetPosition(Vector3 worldPos)
        {
            HeroEntity.transform.position = worldPos;
        }

        /// <summary>
        /// Order matters: combatData, BattleSide, heroStats and actionController are set before
        /// LoadCombatantPrefab, which reads them for the entity, DamageMod and the starting health,
        /// and skills are built only after the entity exists.
        /// </summary>
        public void Init(long uniqueId, string id, BattleSide battleSide, BattleSlot slot, BattleFXController battleFxController,
            ActionController actionController, CombatData combatData)
        {
            UniqueId = uniqueId;
            // HutUniqueId keeps the passed id, while LoadCombatantPrefab overwrites UniqueId for
            // enemies with the spawned object's id.
            HutUniqueId = uniqueId;
            this.combatData = combatData;
            BattleSide = battleSide;
            slot.occupant = this;
            TargetSlot = slot;
            heroStats = new HeroStats();
            this.battleFxController = battleFxController;
            this.actionController = actionController;
            LoadCombatantPrefab(id, slot);
            CreateSkills(combatData.skill);
            // The base attack stays only in availableSkills.
            activeSkills = availableSkills.FindAll(o => !o.IsBaseAttack());
            this.actionController = actionController;
            if(battleSide == BattleSide.PLAYER)
            {
                actionController.HandleAction(combatData.onDeployAudioAction);
            }
            PlayAnimationTrigger("Cancel");
            ObjectDataVo = dataProvider.GetObject(id);
            HeroState = BattleHeroIdle.BATTLE_HERO_IDLE;
        }

        /// <summary>
        /// Both dungeon checks dereference memberToAttack, so they need it to be set.
        /// </summary>
        public bool IsDungeonBoss()
        {
            return BattleSide == BattleSide.ENEMY && battleController.memberToAttack.IsDungeon();
        }
        public bool IsInDungeon()
        {
            return battleController.memberToAttack.IsDungeon();
        }

        /// <summary>
        /// Destroys the spawned entity and disposes every skill; afterwards GetEffectAnchorPosition
        /// returns zero because HeroEntity is null.
        /// </summary>
        public void Dispose()
        {
            objectFactory.DestroyGameEntity(HeroEntity);
            HeroEntity = null;
            SetAnimationBool("Dead", false);
            foreach (Skill skill in availableSkills)
            {
                skill.Dispose();
            }
        }

        /// <summary>
        /// An effector already in the list is ignored. Only effectors with a duration of at least 1
        /// get an icon in the context UI; shorter ones are still tracked for the buff getters but
        /// not shown.
        /// </summary>
        public void AddEffector(Effector effector, bool fromAlly)
        {
            if (appliedEffectors.Contains(effector)) return;
            appliedEffectors.Add(effector);
            if (effector.effectorData.duration >= 1)
            {
                ContextUI.battleEffectorUIController.AddEffector(effector, fromAlly);
            }
        }

        /// <summary>
        /// Removes from both the list and the UI, and does nothing when the effector isn't applied.
        /// </summary>
        public void RemoveEffector(Effector effector)
        {
            if (!appliedEffectors.Contains(effector)) return;
            appliedEffectors.Remove(effector);
            ContextUI.battleEffectorUIController.RemoveEffector(effector);
        }

        /// <summary>
        /// Counts by effectorData.id, unlike HasEffectorWithIdApplied, which matches through
        /// Effector.CompareTo.
        /// </summary>
        public int GetNumEffectorsWithID(string id)
        {
            return appliedEffectors.FindAll(o => o.effectorData.id == id).Count;
        }

        /// <summary>
        /// A repeated id yields two separate instances, of which GetSkillById finds only the first.
        /// </summary>
        private void CreateSkills(List<string> skills)
        {
            foreach (String skillId in skills)
            {
                HeroSkillData skillData = dataProvider.GetHeroSkillData(skillId);
                GGLogger.GetLogWriter("Global")
                    .Info("Creating skill with id: " + skillData.id);
                Skill skill = new Skill();
                skill.Init(battleController, skillData, this,
                    objectFactory, combatData, battleFxController, actionController);
                availableSkills.Add(skill);
            }
        }

        public Skill GetSkillById(string skillId)
        {
            return availableSkills.Find(o => o.GetSkillId() == skillId);
        }

        /// <summary>
        /// Builds and initialises a Skill the same way as CreateSkills but doesn't add it to
        /// availableSkills.
        /// </summary>
        private Skill CreateNewSkillInstance(string skillId)
        {
            HeroSkillData skillData = dataProvider.GetHeroSkillData(skillId);
            GGLogger.GetLogWriter("Global")
                .Info("Creating skill with id: " + skillData.id);
            Skill skill = new Skill();
            skill.Init(battleController, skillData, this,
                objectFactory, combatData, battleFxController, actionController);
            return skill;
        }

        /// <summary>
        /// Uses the first skill with that id; false when the hero has none.
        /// </summary>
        public bool CanSkillBeTriggered(string skillId)
        {
            foreach (Skill availableSkill in availableSkills)
            {
                if (availableSkill.GetSkillId() == skillId)
                {
                    return availableSkill.CanExecute();
                }
            }

            return false;
        }

        /// <summary>
        /// Starts a skill if the hero owns it and its side has enough mana. Any current skill is
        /// exited and cleaned up first without being reported to BattleController, then mana is
        /// spent and the new skill gets OnAwake and OnEnter; non-base skills also switch the hero
        /// to the use-skill state. On refusal it returns SKILL and nothing changes.
        /// </summary>
        public BattlePauseFinishedType ActivateSkill(string skillId)
        {
            Skill skill = GetSkillById(skillId);
            if (skill != null && HasEnoughManaToTriggerSkill(skillId))
            {
                if (currActiveSkill != null)
                {
                    currActiveSkill.OnExit();
                    currActiveSkill.OnCleanUp();
                }

                currActiveSkill = skill;
                ConsumeManaForSkill(skillId);
                skill.OnAwake();
                skill.OnEnter();
                if(!skill.IsBaseAttack())
                {
                    HeroState = BattleHeroUseSkill.BATTLE_HERO_USE_SKILL;
                }
                return skill.GetSkillPauseFinishType();
            }

            return BattlePauseFinishedType.SKILL;
        }
        
        /// <summary>
        /// Calls OnEnter again on the current skill, whatever skillId holds; DoBaseAttackUpdate
        /// calls it straight after ActivateSkill.
        /// </summary>
        public void TriggerCurrSkill(string skillId)
        {
            if (currActiveSkill == null) return;
            if (currActiveSkill != null)
            {
                currActiveSkill.OnEnter();
            }
        }

        /// <summary>
        /// Mana is pooled per side, not per hero. Example: with 30 player mana, a skill costing 25
        /// passes and one costing 40 fails; an unknown id fails too.
        /// </summary>
        public bool HasEnoughManaToTriggerSkill(string skillId)
        {
            Skill skill = GetSkillById(skillId);
            float amountOfMana = BattleSide == BattleSide.PLAYER
                ? battleController.playerBattleMana
                : battleController.opponentBattleMana;
            return (skill != null) && (amountOfMana >= skill.GetManaCost());
        }

        /// <summary>
        /// Rechecks the mana, so nothing is deducted when the pool is too low.
        /// </summary>
        public void ConsumeManaForSkill(string skillId)
        {
            if (HasEnoughManaToTriggerSkill(skillId))
            {
                Skill skill = GetSkillById(skillId);
                battleController.ConsumeMana(skill.GetManaCost(), BattleSide);
            }
        }

        private bool GetSkillActiveById(string skillId)
        {
            if (currActiveSkill == null)
            {
                return false;
            }

            return currActiveSkill.GetSkillId() == skillId;
        }

        private Skill GetBaseAttack()
        {
            return availableSkills.Find(o => o.IsBaseAttack());
        }

        /// <summary>
        /// Each frame: maybe start a base attack, tick every skill, tick the effectors, then the
        /// current state.
        /// </summary>
        public void OnUpdate()
        {
            if (heroPaused) return;
            DoBaseAttackUpdate();
            int index = availableSkills.Count;
            while (index-- > 0)
            {
                Skill skill = availableSkills[index];
                skill.OnUpdate();
            }

            // Iterates from the end because finished effectors are removed inside the loop;
            // removing index i leaves the lower, unvisited indices in place.
            int effectorIndex = appliedEffectors.Count;
            
            while (effectorIndex-- > 0)
            {
                Effector effector = appliedEffectors[effectorIndex];
                effector.OnUpdate();
                // An effector is dropped only when both it and its skill are complete, and OnEnd
                // runs before the removal.
                if (effector.IsComplete && effector.IsSkillComplete)
                {
                    effector.OnEnd();
                    appliedEffectors.Remove(effector);
                }
            }

            heroStateMachine.currentState.OnUpdate();
        }

        /// <summary>
        /// Starts the base attack only when the battle allows skills, no skill is current, the
        /// attack is ready (CanExecute and NextAttackTime at or below 0), the state allows
        /// triggering and the target is alive. Reading TargetHero here may refresh targeting as a
        /// side effect.
        /// </summary>
        private void DoBaseAttackUpdate()
        {
            if (battleController.CanTriggerSkill())
            {
                Skill baseAttack = GetBaseAttack();
                if (currActiveSkill == null && baseAttack != null && baseAttack.CanExecute()
                    && baseAttack.NextAttackTime <= 0f && this.CanCurrStateTriggerSkill()
                    && !GetSkillActiveById(baseAttack.GetSkillId()) && TargetHero != null && TargetHero.HeroState != BattleHeroDead.BATTLE_HERO_DEAD)
                {
                    ActivateSkill(baseAttack.GetSkillId());
                    TriggerCurrSkill(baseAttack.GetSkillId());
                    GGLogger.GetLogWriter("Global")
                        .Info(heroStateMachine.currentState.GetName() + " " + baseAttack.GetSkillId());
                }
            }
        }

        /// <summary>
        /// While paused, only the current skill keeps ticking, through its paused update.
        /// </summary>
        public void OnUpdatePaused()
        {
            if (currActiveSkill == null) return;
            currActiveSkill.OnUpdatePaused();
        }

        /// <summary>
        /// The skill is cancelled only if it allows it, but the Cancel trigger plays whenever a
        /// skill is current; currActiveSkill itself isn't cleared here.
        /// </summary>
        public void CancelSkillExecution()
        {
            if (currActiveSkill == null) return;
            if (currActiveSkill.CanCancelSkill())
            {
                currActiveSkill.OnCancel();
            }

            PlayAnimationTrigger("Cancel");
        }

        /// <summary>
        /// Only the current skill is killed, and the field stays set.
        /// </summary>
        public void KillAllActiveSkills()
        {
            if (currActiveSkill == null) return;
            currActiveSkill.KillSkillExecution();
        }

        /// <summary>
        /// Reports an ENDED current skill to BattleController, cleans it up and frees the slot for
        /// the next skill.
        /// </summary>
        private void CleanupCompleteSkills()
        {
            if (currActiveSkill != null && currActiveSkill.state == SkillState.ENDED)
            {
                battleController.OnSkillFinished(this.BattleSide, currActiveSkill);
                currActiveSkill.OnCleanUp();
                currActiveSkill = null;
            }
        }

        /// <summary>
        /// The dungeon flag passed to the factory is true only for an enemy in a dungeon battle.
        /// Health starts at heroStats.currHP scaled by DamageMod. The animator is fetched last, so
        /// animation calls made before that are no-ops.
        /// </summary>
        private void LoadCombatantPrefab(string id, BattleSlot slot)
        {
            ObjectDataVO objectData = dataProvider.GetObject(id);
            HeroEntity = objectFactory.CreateBattleHeroEntity(objectData, this, null, null,
                combatData,
                battleController.memberToAttack != null && battleController.memberToAttack.IsDungeon() && this.BattleSide == BattleSide.ENEMY);
            if (BattleSide == BattleSide.ENEMY)
            {
                UniqueId = HeroEntity.gameObject.uniqueId;
            }

            // Links the view's event component back here, so animation events reach this
            // controller.
            HeroEntity.viewObject.GetComponent<HeroEventController>().HeroController = this;
            BattleResolverController.InitHero(this);
            heroStateMachine = HeroEntity.state.stateMachine;
            heroOVC = HeroEntity.viewObject.GetComponent<ObjectViewController>();
            // Battle entities are kept out of saved data.
            HeroEntity.gameObject.excludeFromSave = true;
            SetPosition(slot.transform.position);
            SetHealth(heroStats.currHP * DamageMod);
            heroStateMachine.SetState("BattleHeroReady");
            heroAnimator = HeroEntity.viewObject.GetComponentInChildren<Animator>();
        }

        public void ClearAllAnimBools()
        {
            SetAnimationBool("Move", false);
            SetAnimationBool("Victory", false);
            SetAnimationBool("Attack", false);
            SetAnimationBool("Special", false);
        }

        /// <summary>
        /// In a tutorial, a player hero ignores non-positive values and keeps its health. Otherwise
        /// the value is clamped to 0..MaxHealth: with MaxHealth 300, 350 stores 300 and -20 stores
        /// 0. Every call that stores 0 reports a death and plays the death audio, not only the
        /// first, and all health displays are refreshed afterwards.
        /// </summary>
        public void SetHealth(float health)
        {
            if (battleController.IsTutorial && health <= 0 && BattleSide == BattleSide.PLAYER)
            {
                return;
            }
            
            currHealth = health;
            currHealth = Mathf.Clamp(currHealth, 0, MaxHealth);

            if (currHealth <= 0)
            {
                battleController.OnHeroDied(this);
                actionController.HandleAction(combatData.onDeathAudioAction);
            }

            battleController.UpdateAllCombatantHealth();
        }

        public void OnHeroEffectorTick(Effector effector)
        {
            battleController.OnHeroEffectorTick(effector);
        }

        /// <summary>
        /// Same steps as SetHealth(0) but without the tutorial exemption, so even a tutorial player
        /// hero dies.
        /// </summary>
        internal void ForceKill()
        {
            currHealth = 0;
            currHealth = Mathf.Clamp(currHealth, 0, MaxHealth);

            if (currHealth <= 0)
            {
                battleController.OnHeroDied(this);
                actionController.HandleAction(combatData.onDeathAudioAction);
            }

            battleController.UpdateAllCombatantHealth();
        }

        /// <summary>
        /// Effectors are cancelled and the skill killed before entering the dead state; the state
        /// machine is set directly because the HeroState setter refuses changes once the hero is
        /// dead.
        /// </summary>
        public void OnBattleControllerProcessDead()
        {
            EndAllEffectors();
            KillAllActiveSkills();
            heroStateMachine.SetState(BattleHeroDead.BATTLE_HERO_DEAD);
            ClearAllAnimBools();
            SetAnimationBool("Dead", true);
        }

        /// <summary>
        /// Iterates from the end so that an effector leaving the list during OnCancel doesn't shift
        /// the ones still to be visited.
        /// </summary>
        private void EndAllEffectors()
        {
            int index = appliedEffectors.Count;
            while (index-- > 0)
            {
                Effector effector = appliedEffectors[index];
                effector.OnCancel();
            }
        }

        public float GetHealth()
        {
            return currHealth;
        }

        /// <summary>
        /// Fraction of MaxHealth, e.g. 150 of 300 gives 0.5.
        /// </summary>
        public float GetPercentageHealth()
        {
            return (currHealth / MaxHealth);
        }

        internal void OnSkillFinished(Skill skill)
        {
        }

        /// <summary>
        /// The animation helpers do nothing until LoadCombatantPrefab has found an Animator.
        /// </summary>
        public void PlayAnimationTrigger(String animationName)
        {
            if (heroAnimator == null) return;
            heroAnimator.SetTrigger(animationName);
        }

        public void ResetAnimationTrigger(String animationName)
        {
            if (heroAnimator == null) return;
            heroAnimator.ResetTrigger(animationName);
        }

        public void SetAnimationBool(String animationName, bool state)
        {
            if (heroAnimator == null) return;
            heroAnimator.SetBool(animationName, state);
        }

        public void PlayAnimation(String animationName)
        {
            if (heroAnimator == null) return;
            heroAnimator.Play(animationName);
        }

        /// <summary>
        /// Returns zero once Dispose has cleared HeroEntity.
        /// </summary>
        public Vector3 GetEffectAnchorPosition(string anchorPoint)
        {
            if (HeroEntity == null) return Vector3.zero;
            return heroOVC.GetAnchorPointPosition(anchorPoint);
        }

        /// <summary>
        /// Pausing sets the animator speed to 0 and stops OnUpdate; unpausing always sets the speed
        /// back to 1.
        /// </summary>
        public void SetPauseHero(bool pause)
        {
            if(heroAnimator != null) 
                heroAnimator.speed = (pause) ? 0 : 1;

            heroPaused = pause;
        }

        /// <summary>
        /// These handlers are reached from HeroEventController and act on the current skill, doing
        /// nothing when there is none.
        /// </summary>
        public void OnExecutionEvent()
        {
            if (currActiveSkill == null) return;
            currActiveSkill.OnExecutionEvent();
        }

        /// <summary>
        /// Targets the base attack even when it isn't the current skill.
        /// </summary>
        public void OnBaseAttackTargetEffect()
        {
            GetBaseAttack().OnTargetEvent();
        }

        /// <summary>
        /// The skill handles the event before BattleController is told.
        /// </summary>
        public void OnTargetEffect()
        {
            if (currActiveSkill == null) return;
            currActiveSkill.OnTargetEvent();
            battleController.OnTargetEffectEvent(this.BattleSide, currActiveSkill);
        }

        public void OnBattlePauseEnd()
        {
            if (currActiveSkill == null) return;
            currActiveSkill.OnBattlePauseEnd();
        }

        /// <summary>
        /// Calls about any other hero are ignored; for this hero, each effector and the current
        /// skill are told it died.
        /// </summary>
        public void OnHeroDied(HeroController heroController)
        {
            if (heroController == this)
            {
                foreach (Effector effector in appliedEffectors)
                {
                    effector.OnTargetHeroDied();
                }

                if (currActiveSkill != null)
                {
                    currActiveSkill.OnHeroDied();
                }
            }
        }

        public void OnHeroDiedAnimEvent()
        {
        }

        /// <summary>
        /// A FIRE_AND_FORGET end event is ignored while a non-base skill is current, so that skill
        /// keeps running. Any other event finishes the current skill: exit, report to
        /// BattleController, clean up, and for a non-base skill also exit and clean up the base
        /// attack. The hero then returns to idle with its animation bools cleared, even when no
        /// skill was current; a dead hero stays dead.
        /// </summary>
        public void OnSkillEndEvent(SkillType type)
        {
            if (currActiveSkill != null && type == SkillType.FIRE_AND_FORGET && !(currActiveSkill.IsBaseAttack()))
            {
                return;
            }

            if (currActiveSkill != null)
            {
                currActiveSkill.OnExit();
                battleController.OnSkillFinished(this.BattleSide, currActiveSkill);
                currActiveSkill.OnCleanUp();
                if (currActiveSkill.IsBaseAttack() == false)
                {
                    Skill baseSkill = GetBaseAttack();
                    if (baseSkill != null)
                    {
                        baseSkill.OnExit();
                        baseSkill.OnCleanUp();
                    }
                }
                currActiveSkill = null;
            }

            ClearAllAnimBools();
            HeroState = BattleHeroIdle.BATTLE_HERO_IDLE;
        }

        /// <summary>
        /// Matching uses Effector.CompareTo against the id.
        /// </summary>
        public bool HasEffectorWithIdApplied(string id)
        {
            return appliedEffectors.FindAll(o => o.CompareTo(id) == 0).Count > 0;
        }

        public Effector GetEffectorWithId(string id)
        {
            return appliedEffectors.Find(o => o.CompareTo(id) == 0);
        }

        /// <summary>
        /// Removes only the first match, and only from the list, returning whether anything was
        /// removed.
        /// </summary>
        public bool RemoveEffectorWithId(string id)
        {
            Effector effector = appliedEffectors.Find(o => o.CompareTo(id) == 0);
            if (effector != null)
            {
                return appliedEffectors.Remove(effector);
            }

            return false;
        }

        /// <summary>
        /// True when the skill's HasEffectorType accepts the data id of any applied effector.
        /// </summary>
        public bool HasSkillTypeApplied(Skill skill)
        {
            return appliedEffectors.FindAll(e => skill.HasEffectorType(e.effectorData.id)).Count > 0;
        }

        public void OnBattleStart()
        {
            foreach (Skill skill in availableSkills)
            {
                skill.OnBattleStart();
            }
        }

        /// <summary>
        /// A fresh list on each call, empty when there is no current skill.
        /// </summary>
        public List<HeroController> GetAllAffectedByCurrSkill()
        {
            List<HeroController> heroControllers = new List<HeroController>();
            if (currActiveSkill == null) return heroControllers;
            heroControllers.AddRange(currActiveSkill.GetAllAffectedBySkill());
            return heroControllers;
        }

        public bool HasActiveSkillId(string skillId)
        {
            if (currActiveSkill.GetSkillId() == skillId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares skillId with the base attack's id; the current skill isn't consulted.
        /// </summary>
        public bool IsActiveSkillBaseAttack(string skillId)
        {
            return GetBaseAttack().GetSkillId() == skillId;
        }

        public bool GetHasCurrActiveSkill()
        {
            return !(currActiveSkill == null);
        }

        /// <summary>
        /// Mana cost from the current skill's data, or 0 when there is none.
        /// </summary>
        public float GetManaForCurrActiveSkill()
        {
            if (currActiveSkill != null)
            {
                return currActiveSkill.HeroSkillData.manaCost;
            }

            return 0f;
        }
        
        /// <summary>
        /// Resolves the class name inside the Effectors namespace with Type.GetType and keeps
        /// effectors of exactly that type, so subclasses aren't counted. An unknown name logs a
        /// fatal message and returns null.
        /// </summary>
        private List<Effector> GetAllEffectorsByType(string klassName)
        {
            List<Effector> effectors = new List<Effector>();
            string path = "BrataRen.MergeKingdom.Battle.Effectors.";
            string typeName = path + klassName;
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                GGLogger.GetLogWriter("Global")
                    .Fatal(String.Format("Warning: CreateEffectors couldn't find effector with ID: {0}", typeName));
                return null;
            }

            foreach (Effector effector in appliedEffectors)
            {
                if (effector.GetType() == type)
                {
                    effectors.Add(effector);
                }
            }

            return effectors;
        }

        /// <summary>
        /// Starts at 1 and adds each effector's percentage divided by 100: buffs of 20 and 30 give
        /// 1.5. modAmount is passed by ref through every effector in turn.
        /// </summary>
        public float GetAllBaseAttackSpeedBuffs(ref float modAmount)
        {
            float buffAmt = 1;
            foreach (Effector effector in appliedEffectors)
            {
                buffAmt += (effector.GetBaseAttackSpeedBuff(ref modAmount) / 100);
            }

            return buffAmt;
        }

        /// <summary>
        /// The same sum without the ref: -10 and 25 give 1.15.
        /// </summary>
        public float GetAllBaseAttackDamageBuffs()
        {
            float buffAmt = 1;
            foreach (Effector effector in appliedEffectors)
            {
                buffAmt += (effector.GetBaseAttackDamageBuff() / 100);
            }

            return buffAmt;
        }
        
        /// <summary>
        /// Starts at 0 rather than 1, so 5 and 10 give 0.15, and no effectors give 0.
        /// </summary>
        public float GetAllHealthDrainPerAttack(ref float modAmount)
        {
            float buffAmt = 0;
            foreach (Effector effector in appliedEffectors)
            {
                buffAmt += (effector.GetHealthDrain(ref modAmount) / 100);
            }

            return buffAmt;
        }

        /// <summary>
        /// Only effectors of type DamageModifier count, e.g. a single modifier of -20 gives 0.8;
        /// the cast keeps the division fractional.
        /// </summary>
        public float GetAllDamageModifiers()
        {
            var deBuffs = GetAllEffectorsByType("DamageModifier");
            float modAmount = 1f;
            foreach (Effector effector in deBuffs)
            {
                modAmount += ((float) effector.GetDamageModifier() / 100);
            }

            return modAmount;
        }

        /// <summary>
        /// Sums each shield's share for this damage and clamps the total to 0..1, e.g. 0.6 and 0.7
        /// give 1.
        /// </summary>
        public float GetAllShieldDamageModifiers(float damage)
        {
            var deBuffs = GetAllEffectorsByType("Shield");
            float modAmount = 0f;
            foreach (Effector effector in deBuffs)
            {
                modAmount += (effector.GetShieldDamageMod(damage));
            }

            return Mathf.Clamp(modAmount, 0f, 1f);
        }

        /// <summary>
        /// Starts at 1 and adds the raw values, without the division by 100 used in the buff
        /// getters, so no shield gives 1.
        /// </summary>
        public float GetTotalShieldPower()
        {
            var shieldEffectors = GetAllEffectorsByType("Shield");
            float buffAmt = 1;
            foreach (Effector effector in shieldEffectors)
            {
                buffAmt += effector.GetShieldPower();
            }

            return buffAmt;
        }
        
        /// <summary>
        /// Same start and sum as GetTotalShieldPower, but from each shield's maximum.
        /// </summary>
        public float GetMaxShieldPower()
        {
            var shieldEffectors = GetAllEffectorsByType("Shield");
            float buffAmt = 1;
            foreach (Effector effector in shieldEffectors)
            {
                buffAmt += effector.GetMaxShieldPower();
            }

            return buffAmt;
        }
    }
}
