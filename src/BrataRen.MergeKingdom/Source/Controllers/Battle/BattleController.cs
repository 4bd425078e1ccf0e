/*
 * Runs a battle between player and enemy heroes as an Entitas system. Initialize finds the scene's
 * BattleSlot objects and wires the resolver; Execute advances the fight each frame while the state
 * is BATTLE. Setup places heroes into the first free unlocked slots and queues the rest as
 * reserves, and StartBattle compacts both sides and starts the timer and mana. Deaths are queued
 * and handled in ProcessDeadHeroes, which frees slots, shuffles survivors forward, pulls in
 * reserves and checks whether a side is out of heroes. A non-base skill pauses everyone but its
 * caster until it ends, and Cleanup returns everything to NONE.
 */
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Battle.Effectors;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.States;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class BattleController : IInitializeSystem, IExecuteSystem
    {
        /// <summary>
        /// NONE before a battle and after Cleanup; BATTLE is the only state in which Execute runs,
        /// skills trigger and reserves are pulled; ROUND_END once a winner is set; CONNECTION_LOST
        /// is entered only from BATTLE.
        /// </summary>
        public enum BattleState
        {
            NONE,
            BATTLE,
            ROUND_END,
            CONNECTION_LOST
        }

        public const string BATTLE_CONTEXT_UI = "battleHero";

        /// <summary>
        /// Raised once for each reserve hero brought onto the field. idx is always 0, the reserve
        /// position the hero was taken from.
        /// </summary>
        public delegate void OnUseReserveDelegate(int idx, BattleSide side);
        public event OnUseReserveDelegate OnUseReserveEvent;

        /// <summary>
        /// Raised from Execute once the swap timer started by an animated shuffle has run out.
        /// </summary>
        public delegate void OnShuffleCompleteDelegate();
        public event OnShuffleCompleteDelegate OnShuffleCompleteEvent;

        public MemberAttackDetails memberToAttack;
        public int currentDungeonCampaingLevel;
        public bool debugHeroesInBattle;

        /// <summary>
        /// The mana pools fill in Execute at manaGainedPerSecond, up to maxBattleMana. They drop
        /// only through ConsumeMana, which floors them at 0.
        /// </summary>
        public float playerBattleMana;
        public float opponentBattleMana;
        /// <summary>
        /// Seconds left in the round. The timer counts down only while unpaused, and reaching 0
        /// ends the round with ENEMY as winner.
        /// </summary>
        public float currentBattleTime;

        public List<BattleSlot> allSlots = new List<BattleSlot>();
        public List<Entity> playerReserves = new List<Entity>();
        public List<RemoteCombatData> enemyReserves = new List<RemoteCombatData>();

        public BattleTargetingController battleTargetingController;
        public ContextUIController contextUIController;

        private WorldController worldController;
        private ActionController actionController;
        private BattleFXController battleFxController;
        private DataProvider dataProvider;
        private GameConfig gameConfig;

        /// <summary>
        /// heroes keeps every hero created this battle, dead or alive, until RemoveHeroFromSlot or
        /// Cleanup. Deaths enter pendingDeadHeroes first and move to deadHeroes in
        /// ProcessDeadHeroes.
        /// </summary>
        private List<HeroController> heroes = new List<HeroController>();
        private List<HeroController> pendingDeadHeroes = new List<HeroController>();
        private List<HeroController> deadHeroes = new List<HeroController>();
        private List<ExpeditionItem> playerExpeditionItems = new List<ExpeditionItem>();
        private List<ExpeditionItem> enemyExpeditionItems = new List<ExpeditionItem>();

        private BattleState battleState = BattleState.NONE;
        /// <summary>
        /// ENEMY until EndRound sets it.
        /// </summary>
        private BattleSide winner = BattleSide.ENEMY;

        /// <summary>
        /// While paused, only pausingHero gets normal updates. pauseFinishType decides whether
        /// OnSkillFinished may lift the pause.
        /// </summary>
        private bool battlePaused;
        private HeroController pausingHero;
        private BattlePauseFinishedType pauseFinishType;

        /// <summary>
        /// shuffleTimeLeft counts down in Execute after an animated shuffle.
        /// </summary>
        private bool shuffling;
        private float shuffleTimeLeft;

        public BattleController(WorldController worldController, ActionController actionController,
            BattleFXController battleFxController, ContextUIController contextUIController)
        {
            this.worldController = worldController;
            this.actionController = actionController;
            this.battleFxController = battleFxController;
            this.contextUIController = contextUIController;
            battleTargetingController = new BattleTargetingController(this);
        }

        public BattleFXController BattleFxController => battleFxController;

        public List<ExpeditionItem> PlayerExpeditionItems => playerExpeditionItems;

        public List<ExpeditionItem> EnemyExpeditionItems => enemyExpeditionItems;

        public List<RemoteCombatData> EnemyReserves => enemyReserves;

        public bool IsTutorial => TutorialSystem.IsTutorialActive();

        /// <summary>
        /// Must run before setup calls, because gameConfig and dataProvider are set here and used
        /// by AssignOpponentHeroes, StartBattle and Execute.
        /// </summary>
        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            gameConfig = dataProvider.GetGameConfig();
            FindBattleSlots();
            BattleResolverController.Init(dataProvider, worldController, battleTargetingController);
            ConnectionManager.OnConnectionLost += OnConnectionLost;
        }

        private void FindBattleSlots()
        {
            allSlots.Clear();
            allSlots.AddRange(UnityEngine.Object.FindObjectsOfType<BattleSlot>());
        }

        private void OnConnectionLost()
        {
            // Only a running battle is marked; moving the state away from BATTLE makes Execute
            // return at once.
            if (battleState == BattleState.BATTLE)
            {
                battleState = BattleState.CONNECTION_LOST;
            }
        }

        public BattleState GetBattleState()
        {
            return battleState;
        }

        public BattleSide GetWinner()
        {
            return winner;
        }

        /// <summary>
        /// Sorted by slotNum, so index 0 is the lowest-numbered slot. The "first free" lookups and
        /// shuffle order depend on this.
        /// </summary>
        public List<BattleSlot> GetAllBattleSlots(BattleSide side)
        {
            return allSlots.FindAll(s => s.battleSide == side).OrderBy(s => s.slotNum).ToList();
        }

        public BattleSlot GetSlotBySlotNum(BattleSide side, int slotNum)
        {
            return allSlots.Find(s => s.battleSide == side && s.slotNum == slotNum);
        }

        /// <summary>
        /// Returns occupants in slot order, including heroes sitting in locked slots.
        /// </summary>
        public List<HeroController> GetAllAssignedHeros(BattleSide side)
        {
            return GetAllBattleSlots(side).FindAll(s => s.occupant != null).Select(s => s.occupant).ToList();
        }

        public List<HeroController> GetAllHerosOnSide(BattleSide side)
        {
            return heroes.FindAll(h => h.BattleSide == side);
        }

        /// <summary>
        /// A side's stars are the opposing heroes that have died; two dead enemies give the player
        /// 2.
        /// </summary>
        public int GetStars(BattleSide side)
        {
            return deadHeroes.FindAll(h => h.BattleSide != side).Count;
        }

        /// <summary>
        /// The maximum stars are every opposing hero created so far plus opposing reserves not yet
        /// used. A used reserve moves from the reserve list into heroes, so the total stays the
        /// same: 3 enemies on the field and 2 in reserve give the player 5.
        /// </summary>
        public int GetTotalStars(BattleSide side)
        {
            return heroes.FindAll(h => h.BattleSide != side).Count + (side == BattleSide.PLAYER ? enemyReserves.Count : playerReserves.Count);
        }

        public int GetNumSlotsOccupied(BattleSide side)
        {
            return allSlots.FindAll(s => s.battleSide == side && s.occupant != null).Count;
        }

        public int GetNumFreeSlots(BattleSide side)
        {
            // Locked slots never count as free, though an occupied locked slot still counts as
            // occupied above.
            return allSlots.FindAll(s => s.battleSide == side && s.occupant == null && !s.isLocked).Count;
        }

        private BattleSlot GetFirstFreeSlot(BattleSide side)
        {
            return GetAllBattleSlots(side).Find(s => s.occupant == null && !s.isLocked);
        }

        /// <summary>
        /// Does nothing if the entity is unknown or every unlocked slot is taken.
        /// </summary>
        public void AssignHeroToSlot(long uniqueId, BattleSide side)
        {
            Entity heroEntity = worldController.GetEntityByUniqueId(uniqueId);
            BattleSlot slot = GetFirstFreeSlot(side);
            if (heroEntity == null || slot == null)
            {
                return;
            }

            CreateHero(uniqueId, heroEntity.gameObject.id, side, slot, null);
        }

        /// <summary>
        /// Frees the slot, disposes the hero and drops it from heroes, so it no longer counts
        /// toward star totals.
        /// </summary>
        public void RemoveHeroFromSlot(long uniqueId, BattleSide side)
        {
            HeroController heroController = heroes.Find(h => h.BattleSide == side && h.UniqueId == uniqueId);
            if (heroController == null)
            {
                return;
            }

            BattleSlot slot = allSlots.Find(s => s.occupant == heroController);
            if (slot != null)
            {
                slot.occupant = null;
            }

            DestroyHero(heroController);
            heroes.Remove(heroController);
        }

        public void AssignHeroToReserve(long uniqueId, BattleSide side)
        {
            // Only the player side keeps entity reserves; enemy reserves come from
            // AssignOpponentHeroes. A unique id already in reserve is ignored.
            if (side != BattleSide.PLAYER || GetHeroInReserve(uniqueId))
            {
                return;
            }

            Entity heroEntity = worldController.GetEntityByUniqueId(uniqueId);
            if (heroEntity != null)
            {
                playerReserves.Add(heroEntity);
            }
        }

        public bool GetHeroInReserve(long uniqueId)
        {
            return playerReserves.Exists(e => e.hasGameObject && e.gameObject.uniqueId == uniqueId);
        }

        public void ClearPlayerReserves()
        {
            playerReserves.Clear();
        }

        public void ClearEnemyReserves()
        {
            enemyReserves.Clear();
        }

        /// <summary>
        /// Remote entries fill free enemy slots in order until no slot is free or
        /// maxEnemiesInBattle is reached, and every later entry becomes a reserve. For example, 7
        /// entries with 5 free slots and a cap of 3 place the first 3 and reserve the other 4.
        /// </summary>
        public void AssignOpponentHeroes()
        {
            if (allSlots.Count == 0)
            {
                FindBattleSlots();
            }

            // Reserves are rebuilt from scratch on every call, even when there is no member to
            // attack.
            enemyReserves.Clear();
            if (memberToAttack == null || memberToAttack.combatData == null)
            {
                return;
            }

            foreach (RemoteCombatData data in memberToAttack.combatData)
            {
                BattleSlot slot = GetFirstFreeSlot(BattleSide.ENEMY);
                if (slot != null && GetNumSlotsOccupied(BattleSide.ENEMY) < gameConfig.maxEnemiesInBattle)
                {
                    CreateHero(data.uniqueId, data.id, BattleSide.ENEMY, slot, data);
                }
                else
                {
                    enemyReserves.Add(data);
                }
            }
        }

        public void SetupAllExpeditionItems()
        {
            // The lists are cleared in place rather than replaced, so the list objects handed to
            // HeroController in CreateHero are the same ones refilled here.
            playerExpeditionItems.Clear();
            enemyExpeditionItems.Clear();
            AddExpeditionItems(playerExpeditionItems, dataProvider.GetPlayerExpeditionItems());
            if (memberToAttack != null)
            {
                AddExpeditionItems(enemyExpeditionItems, memberToAttack.expedition_items);
            }
        }

        private void AddExpeditionItems(List<ExpeditionItem> items, List<string> itemIds)
        {
            // A null id list adds nothing, and ids with no item data are skipped.
            if (itemIds == null)
            {
                return;
            }

            foreach (string itemId in itemIds)
            {
                ExpeditionItem item = dataProvider.GetExpeditionItemData(itemId);
                if (item != null)
                {
                    items.Add(item);
                }
            }
        }

        private HeroController CreateHero(long uniqueId, string id, BattleSide side, BattleSlot slot, RemoteCombatData remoteCombatData)
        {
            // Enemies in a dungeon read boss combat data; every other hero reads regular combat
            // data for its id.
            bool isDungeonBoss = side == BattleSide.ENEMY && memberToAttack != null && memberToAttack.IsDungeon();
            CombatData combatData = isDungeonBoss ? dataProvider.GetBossCombatData(id) : dataProvider.GetCombatData(id);
            HeroController heroController = new HeroController(this,
                side == BattleSide.PLAYER ? playerExpeditionItems : enemyExpeditionItems, remoteCombatData);
            // The hero is added before Init, so it is already in the list while it initializes and
            // when health bars are refreshed below.
            heroes.Add(heroController);
            heroController.Init(uniqueId, id, side, slot, battleFxController, actionController, combatData);
            contextUIController.AssignContextUI<BattleContextUIController>(BATTLE_CONTEXT_UI, heroController.Transform);
            UpdateAllCombatantHealth();
            return heroController;
        }

        private void DestroyHero(HeroController heroController)
        {
            if (heroController.HeroEntity == null)
            {
                return;
            }

            contextUIController.DisableContextUI(heroController.Transform);
            heroController.Dispose();
        }

        public void StartBattle()
        {
            if (memberToAttack != null && memberToAttack.IsDungeon())
            {
                // The campaign level is captured here, so end-of-battle dungeon tracking reports
                // the level this fight started at.
                currentDungeonCampaingLevel = dataProvider.GetCurrPlayerDungeonCampaignLevel();
            }

            // The shuffles run before battleState is set to BATTLE. When starting from NONE,
            // heroes snap into place without animation and no reserves are drawn. Targets are
            // refreshed only after positions are final.
            ShuffleSide(BattleSide.PLAYER, false);
            ShuffleSide(BattleSide.ENEMY, false);

            playerBattleMana = 0;
            opponentBattleMana = 0;
            currentBattleTime = gameConfig.battleTime;
            battlePaused = false;
            pausingHero = null;
            battleState = BattleState.BATTLE;

            battleTargetingController.RefreshTargets(BattleSide.PLAYER);
            battleTargetingController.RefreshTargets(BattleSide.ENEMY);

            foreach (HeroController heroController in heroes)
            {
                heroController.OnBattleStart();
            }
        }

        public bool CanTriggerSkill()
        {
            return battleState == BattleState.BATTLE && !battlePaused;
        }

        public bool ActivateSkill(long uniqueId, string skillId)
        {
            // Returns false unless the battle is running and unpaused, the hero is alive and not
            // pending death, its state allows skills, it has enough mana, and the skill exists and
            // can execute.
            if (!CanTriggerSkill())
            {
                return false;
            }

            HeroController heroController = heroes.Find(h => h.UniqueId == uniqueId && !deadHeroes.Contains(h) && !pendingDeadHeroes.Contains(h));
            if (heroController == null || !heroController.heroStateMachine.currentState.CanTriggerSkill()
                || !heroController.HasEnoughManaToTriggerSkill(skillId))
            {
                return false;
            }

            Skill skill = heroController.GetSkillById(skillId);
            if (skill == null || !skill.CanExecute())
            {
                return false;
            }

            BattlePauseFinishedType finishType = heroController.ActivateSkill(skillId);
            // Base attacks never pause the battle; any other skill pauses every hero except the
            // caster.
            if (!skill.IsBaseAttack())
            {
                StartBattlePause(heroController, finishType);
            }

            return true;
        }

        public void ConsumeMana(float amount, BattleSide side)
        {
            if (side == BattleSide.PLAYER)
            {
                playerBattleMana = Mathf.Max(0f, playerBattleMana - amount);
            }
            else
            {
                opponentBattleMana = Mathf.Max(0f, opponentBattleMana - amount);
            }
        }

        private void StartBattlePause(HeroController heroController, BattlePauseFinishedType finishType)
        {
            battlePaused = true;
            pausingHero = heroController;
            pauseFinishType = finishType;
            foreach (HeroController other in heroes)
            {
                other.SetPauseHero(other != heroController);
            }
        }

        private void EndBattlePause()
        {
            // Returns at once when not paused, so EndRound and Cleanup can call it
            // unconditionally.
            if (!battlePaused)
            {
                return;
            }

            battlePaused = false;
            pausingHero = null;
            foreach (HeroController heroController in heroes)
            {
                heroController.SetPauseHero(false);
                // Dead heroes are unpaused but do not get the pause-end callback.
                if (!deadHeroes.Contains(heroController))
                {
                    heroController.OnBattlePauseEnd();
                }
            }
        }

        public void OnSkillFinished(BattleSide side, Skill skill)
        {
            // Only the pausing hero's own non-base skill ends the pause here, and only with finish
            // type SKILL. With any other finish type, the pause lasts until the caster dies, the
            // round ends or Cleanup runs.
            if (battlePaused && skill != null && skill.heroController == pausingHero && !skill.IsBaseAttack()
                && pauseFinishType == BattlePauseFinishedType.SKILL)
            {
                EndBattlePause();
            }
        }

        public void OnTargetEffectEvent(BattleSide side, Skill skill)
        {
            // Deaths caused by a skill's effect are resolved immediately rather than waiting for
            // the end of Execute.
            ProcessDeadHeroes();
        }

        public void OnHeroDied(HeroController heroController)
        {
            // Deaths are only queued here. A hero already queued or dead is ignored, so duplicate
            // notifications count once.
            if (deadHeroes.Contains(heroController) || pendingDeadHeroes.Contains(heroController))
            {
                return;
            }

            pendingDeadHeroes.Add(heroController);
        }

        public void KillHeroInSlot(BattleSide side, int slotNum)
        {
            BattleSlot slot = GetSlotBySlotNum(side, slotNum);
            if (slot != null && slot.occupant != null)
            {
                slot.occupant.ForceKill();
            }
        }

        public void OnHeroEffectorTick(Effector effector)
        {
            HeroController target = effector.GetAffected();
            // Only effectors with a positive max shield update the shield bar.
            if (target == null || target.HeroEntity == null || effector.GetMaxShieldPower() <= 0f)
            {
                return;
            }

            BattleContextUIController contextUI = target.ContextUI;
            if (contextUI != null)
            {
                contextUI.SetShieldFill(effector.GetShieldPower(), effector.GetMaxShieldPower());
            }
        }

        public void UpdateAllCombatantHealth()
        {
            foreach (HeroController heroController in heroes)
            {
                if (heroController.HeroEntity == null)
                {
                    continue;
                }

                BattleContextUIController contextUI = heroController.ContextUI;
                if (contextUI != null)
                {
                    contextUI.SetFill(heroController.GetHealth(), heroController.MaxHealth);
                }
            }
        }

        public void UpdateBossSkillIcon(HeroController heroController, Skill nextSkill)
        {
            if (!heroController.IsDungeonBoss())
            {
                return;
            }

            UIDataContext.instance.SetValue("game.ui.battle.boss.nextSkillIcon", nextSkill != null ? nextSkill.GetSkillIconPath() : null);
        }

        private void ProcessDeadHeroes()
        {
            if (pendingDeadHeroes.Count == 0)
            {
                return;
            }

            // The pending list is copied and cleared first, so deaths raised by the callbacks
            // below are queued for a later pass instead of changing the list being walked.
            List<HeroController> died = new List<HeroController>(pendingDeadHeroes);
            pendingDeadHeroes.Clear();
            List<BattleSide> sides = new List<BattleSide>();
            foreach (HeroController deadHero in died)
            {
                deadHeroes.Add(deadHero);
                // Every hero in the list, including ones already dead, is told about each death.
                foreach (HeroController heroController in heroes)
                {
                    heroController.OnHeroDied(deadHero);
                }

                deadHero.OnBattleControllerProcessDead();
                if (deadHero == pausingHero)
                {
                    EndBattlePause();
                }

                BattleSlot slot = allSlots.Find(s => s.occupant == deadHero);
                if (slot != null)
                {
                    slot.occupant = null;
                }

                if (deadHero.HeroEntity != null)
                {
                    contextUIController.DisableContextUI(deadHero.Transform);
                }

                if (!sides.Contains(deadHero.BattleSide))
                {
                    sides.Add(deadHero.BattleSide);
                }
            }

            // Each side that lost a hero is compacted once; movement is animated only during
            // BATTLE.
            foreach (BattleSide side in sides)
            {
                ShuffleSide(side, battleState == BattleState.BATTLE);
            }

            battleTargetingController.RefreshTargets(BattleSide.PLAYER);
            battleTargetingController.RefreshTargets(BattleSide.ENEMY);
            // The check runs after the whole batch, so simultaneous deaths on both sides are
            // judged together.
            CheckRoundEnd();
        }

        /// <summary>
        /// Moves assigned heroes, in slot order, into the lowest-numbered unlocked slots. For
        /// example, with unlocked slots 0, 1 and 2 and heroes in 1 and 2, the hero in 1 moves to 0,
        /// then the hero in 2 moves into the just-freed slot 1.
        /// </summary>
        private void ShuffleSide(BattleSide side, bool animate)
        {
            List<BattleSlot> slots = GetAllBattleSlots(side).FindAll(s => !s.isLocked);
            List<HeroController> assigned = GetAllAssignedHeros(side);
            bool moved = false;
            for (int i = 0; i < assigned.Count && i < slots.Count; i++)
            {
                HeroController heroController = assigned[i];
                BattleSlot slot = slots[i];
                if (slot.occupant == heroController)
                {
                    continue;
                }

                BattleSlot oldSlot = allSlots.Find(s => s.occupant == heroController);
                if (oldSlot != null)
                {
                    oldSlot.occupant = null;
                }

                slot.occupant = heroController;
                heroController.TargetSlot = slot;
                if (animate)
                {
                    heroController.HeroState = BattleHeroMoveToSlot.BATTLE_HERO_MOVE_TO_SLOT;
                }
                else
                {
                    heroController.SetPosition(slot.transform.position);
                }

                moved = true;
            }

            if (battleState == BattleState.BATTLE)
            {
                // During BATTLE, reserves fill free slots one at a time until no slot is free, the
                // enemy cap is reached or the side's reserve is empty.
                while (GetNumFreeSlots(side) > 0
                    && (side != BattleSide.ENEMY || GetNumSlotsOccupied(BattleSide.ENEMY) < gameConfig.maxEnemiesInBattle)
                    && UseReserve(side))
                {
                    moved = true;
                }
            }

            if (moved && animate)
            {
                // The swap timer starts only when something moved and animation was requested.
                shuffling = true;
                shuffleTimeLeft = gameConfig.battleSwapTime;
            }
        }

        private bool UseReserve(BattleSide side)
        {
            // Reserves are taken first in, first out. The free slot is found by the same criteria
            // GetNumFreeSlots uses, which the caller has just checked. Returns false when the
            // side's reserve is empty.
            BattleSlot slot = GetFirstFreeSlot(side);
            HeroController heroController = null;
            if (side == BattleSide.PLAYER && playerReserves.Count > 0)
            {
                Entity reserve = playerReserves[0];
                playerReserves.RemoveAt(0);
                heroController = CreateHero(reserve.gameObject.uniqueId, reserve.gameObject.id, side, slot, null);
            }
            else if (side == BattleSide.ENEMY && enemyReserves.Count > 0)
            {
                RemoteCombatData data = enemyReserves[0];
                enemyReserves.RemoveAt(0);
                heroController = CreateHero(data.uniqueId, data.id, side, slot, data);
            }

            if (heroController == null)
            {
                return false;
            }

            // The new hero is started here, because StartBattle has already run for the others.
            heroController.OnBattleStart();
            OnUseReserveEvent?.Invoke(0, side);
            return true;
        }

        private void CheckRoundEnd()
        {
            if (battleState != BattleState.BATTLE)
            {
                return;
            }

            // A side is beaten only when it has no slotted heroes and no reserves; if both are
            // beaten at once, the enemy wins.
            bool playerDefeated = GetAllAssignedHeros(BattleSide.PLAYER).Count == 0 && playerReserves.Count == 0;
            bool enemyDefeated = GetAllAssignedHeros(BattleSide.ENEMY).Count == 0 && enemyReserves.Count == 0;
            if (playerDefeated || enemyDefeated)
            {
                EndRound(enemyDefeated && !playerDefeated ? BattleSide.PLAYER : BattleSide.ENEMY);
            }
        }

        private void EndRound(BattleSide winnerSide)
        {
            // Lifts any pause first. Surviving heroes then have their skills and animation flags
            // cleared; winners enter the victory state and losers go idle.
            EndBattlePause();
            winner = winnerSide;
            battleState = BattleState.ROUND_END;
            foreach (HeroController heroController in heroes)
            {
                if (deadHeroes.Contains(heroController))
                {
                    continue;
                }

                heroController.CancelSkillExecution();
                heroController.KillAllActiveSkills();
                heroController.ClearAllAnimBools();
                heroController.HeroState = heroController.BattleSide == winnerSide ? "BattleHeroVictory" : BattleHeroIdle.BATTLE_HERO_IDLE;
            }
        }

        public void Execute()
        {
            if (battleState != BattleState.BATTLE)
            {
                return;
            }

            // Dead heroes and heroes without an entity are skipped.
            List<HeroController> active = heroes.FindAll(h => h.HeroEntity != null && !deadHeroes.Contains(h));
            if (battlePaused)
            {
                // While paused, the timer and mana are frozen and only the pausing hero fully
                // updates.
                foreach (HeroController heroController in active)
                {
                    if (heroController == pausingHero)
                    {
                        heroController.OnUpdate();
                    }
                    else
                    {
                        heroController.OnUpdatePaused();
                    }
                }
            }
            else
            {
                currentBattleTime -= Time.deltaTime;
                // With 1 mana per second and a 0.5 s frame, each pool gains 0.5 unless it is
                // already at maxBattleMana.
                playerBattleMana = Mathf.Min(playerBattleMana + gameConfig.manaGainedPerSecond * Time.deltaTime, gameConfig.maxBattleMana);
                opponentBattleMana = Mathf.Min(opponentBattleMana + gameConfig.manaGainedPerSecond * Time.deltaTime, gameConfig.maxBattleMana);
                foreach (HeroController heroController in active)
                {
                    heroController.OnUpdate();
                }
            }

            // Deaths from this frame's updates are resolved before the timer check, so a last kill
            // on the final frame ends the round as a player win and the timeout below is skipped.
            ProcessDeadHeroes();

            if (shuffling)
            {
                shuffleTimeLeft -= Time.deltaTime;
                if (shuffleTimeLeft <= 0f)
                {
                    shuffling = false;
                    OnShuffleCompleteEvent?.Invoke();
                }
            }

            if (battleState == BattleState.BATTLE && currentBattleTime <= 0f)
            {
                // Running out of time counts as an enemy win.
                EndRound(BattleSide.ENEMY);
            }

            if (debugHeroesInBattle)
            {
                foreach (HeroController heroController in active)
                {
                    GGLogger.GetLogWriter("Global").Info(string.Format("{0} {1} slot {2} state {3} hp {4}/{5}",
                        heroController.BattleSide, heroController.HeroEntity.gameObject.id,
                        heroController.TargetSlot != null ? heroController.TargetSlot.slotNum : -1,
                        heroController.HeroState, heroController.GetHealth(), heroController.MaxHealth));
                }
            }
        }

        public void Cleanup()
        {
            // Lifts any pause, disposes every hero, empties slots, reserves and death lists, then
            // returns to NONE. memberToAttack and the expedition item lists are left as they are.
            EndBattlePause();
            foreach (HeroController heroController in heroes)
            {
                DestroyHero(heroController);
            }

            heroes.Clear();
            pendingDeadHeroes.Clear();
            deadHeroes.Clear();
            foreach (BattleSlot slot in allSlots)
            {
                slot.occupant = null;
            }

            playerReserves.Clear();
            enemyReserves.Clear();
            battleTargetingController.Cleanup();
            shuffling = false;
            playerBattleMana = 0;
            opponentBattleMana = 0;
            currentBattleTime = 0;
            battleState = BattleState.NONE;
        }
    }
}
