/*
 * Runs the lifecycle of mission entities in the shared Entitas game pool: unlocking by player
 * level, progress from gameplay events, completion, reward collection, cooldown and replacement.
 * Initialize fetches services and config, and must run before Execute, which reads them each
 * frame. Execute checks the unlock level, counts down missions waiting in cooldown, and adds
 * elapsed time to the progress duration of every mission not in cooldown. A mission moves from in
 * progress to Completed, to Cooldown once its reward is collected, and is then destroyed and
 * replaced by ChooseNextMission. The static OnMissionUpdated event is raised after most of these
 * changes so UI bindings can refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using UnityEngine.UI;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.GUI;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Tracker;
using Cell = BrataRen.MergeKingdom.Controllers.Grid.Cell;

namespace BrataRen.MergeKingdom.Controllers
{
    public class MissionController : IInitializeSystem, IExecuteSystem
    {
        public delegate void UpdateMissions();
        /// <summary>
        /// Static, so subscribers hear updates from every instance; each raise is guarded by a null
        /// check because no handler may be attached.
        /// </summary>
        public static event UpdateMissions OnMissionUpdated;

        /// <summary>
        /// Assigned from outside and used without null checks when rewards, XP and appear actions
        /// are handled or reward cells are chosen.
        /// </summary>
        public ActionController actionController;
        public WorldController worldController;

        private ObjectUITweenController objectUiTweenController;

        /// <summary>
        /// Entities in Cooldown state, in the order they entered it. It is rebuilt from the pool in
        /// Initialize, appended to in CollectRewardFromMission, and counted down and emptied in
        /// UpdateMissionCooldownQueue.
        /// </summary>
        private List<Entity> missionsInCooldown;
        private DataProvider dataProvider;
        private ObjectFactory objectFactory;
        private GameConfig gameConfig;
        private DraneDex draneDex;
        
        /// <summary>
        /// Last known unlock state; CheckMissionActivation compares it with the current level so it
        /// acts only when the level crosses the threshold.
        /// </summary>
        private bool enableMissions;
        
        public MissionController(ObjectUITweenController objectUiTweenController)
        {
            missionsInCooldown = new List<Entity>();
            this.objectUiTweenController = objectUiTweenController;
        }
        
        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            
            gameConfig = dataProvider.GetData<GameConfig>("game_config");
            // For example, with unlockMissionAtPlayerLevel 5, a level 4 player starts locked and
            // level 5 or above starts unlocked.
            enableMissions = dataProvider.GetPlayerLevel() >= gameConfig.unlockMissionAtPlayerLevel;
            UIDataContext.instance.SetValue("game.ui.missions.enable", enableMissions);
            
            // The cooldown list is rebuilt before collection is scheduled, because
            // CollectRewardFromMission stacks each new cooldown on the times already in this list.
            BuildMissionCooldownQueue();
            CollectRewardForCompletedMissions();
        }

        public void Execute()
        {
            CheckMissionActivation();
            UpdateMissionCooldownQueue();
            UpdateMissionsDuration();
        }

        private void BuildMissionCooldownQueue()
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            
            foreach (var entity in entities)
            {
                if(entity.mission.currentState.Equals(MissionState.Cooldown))
                    missionsInCooldown.Add(entity);
            }

            if (OnMissionUpdated != null)
            {
                OnMissionUpdated();
            }
        }

        private void CollectRewardForCompletedMissions()
        {
            // Every completed mission gets the same 2 second delay, so their collections all fire
            // together rather than one after another.
            float delay = 2f;
            
            List<string> completeMissions = GetCompletedMissionsId();

            foreach (string missionId in completeMissions)
            {
                LeanTween.delayedCall(delay, () =>
                {
                    CollectRewardFromMission(missionId);
                });
            }
        }

        public void HandleMissionEvent(MissionType missionType, int amount, string goalObjectId, GameObjectType goalCategory, Vector3 triggerPos)
        {
            // Events that arrive while missions are locked are dropped, not stored for later.
            if (!enableMissions) return;
            
            foreach (Entity entity in Pools.sharedInstance.game.GetEntities(GameMatcher.Mission))
            {
                if (entity.mission.currentState.Equals(MissionState.Cooldown)
                    || entity.mission.currentState.Equals(MissionState.Completed)) continue;
                
                MissionDataVO missionData = dataProvider.GetMissionData(entity.mission.id);
                if (missionData == null)
                {
                    Debug.Log($"there is no mission {entity.mission.id}");
                    continue;
                }
                // An empty goalObjectId or a NONE category acts as a wildcard. For example, a
                // mission with goalObjectId "tree" and category NONE counts any event whose
                // goalObjectId is "tree", whatever its category.
                bool typeCheck = entity.mission.missionType.Equals(missionType);
                bool goalCheck = string.IsNullOrEmpty(missionData.goalObjectId) || missionData.goalObjectId.Equals(goalObjectId);
                bool categoryCheck = missionData.goalCategoryId.Equals(GameObjectType.NONE) || missionData.goalCategoryId.Equals(goalCategory);
                // Zero or negative amounts never move progress, even when every other check
                // matches.
                if (typeCheck && goalCheck && categoryCheck && amount > 0)
                {
                    entity.mission.currentGoalCount += amount;
                    float missionVisualDuration = 2f;
                    // The FX plays on every progress step, not only on completion; the HUD
                    // position it returns becomes the origin of the XP reward, or Vector3.zero if
                    // the mission has no HUD item.
                    Vector3 missionWorldPos = FloatFXToMissionHUD(missionData.id, triggerPos, missionVisualDuration);
                    
                    // Overshoot is kept: with goalCount 5, currentGoalCount 3 and amount 4, the
                    // count becomes 7 and the mission completes.
                    if (entity.mission.currentGoalCount >= missionData.goalCount)
                    {
                        // mission completed
                        entity.mission.currentState = MissionState.Completed;
                        dataProvider.AddCompletedMission(missionData.id);
                        // GetMissionCount counts Completed and Cooldown entities too, so this
                        // completed mission still fills its slot and a new mission is added only
                        // if the pool holds fewer than activeMissionAmount entities.
                        TryAddMission();

                        if (missionData.onCompleteXp > 0)
                        {
                            ActionData actionData = new ActionData
                            {
                                id = "mission_xp_reward",
                                resultCount = missionData.onCompleteXp,
                                type = ActionType.EXPERIENCE,
                                destroyTrigger = false
                            };
                            actionController.HandleAction(actionData, null, missionWorldPos);
                        }
                        GameTracker.TrackMissionReward(missionData.id, "complete", missionData.missionType, missionData.displayLoot, entity.mission.progressDuration, missionData.onCompleteXp);
                        // The reset happens after tracking. UpdateMissionsDuration keeps counting
                        // while the mission is Completed, so the later collect event reports the
                        // wait between completion and collection.
                        entity.mission.progressDuration = 0;
                        
                        // The delay equals missionVisualDuration, so collection follows the FX
                        // flight to the HUD.
                        LeanTween.delayedCall(missionVisualDuration, () =>
                        {
                            CollectRewardFromMission(missionData.id);
                        });
                    }
                }
            }
        }
        
        private Vector3 FloatFXToMissionHUD(string missionId, Vector3 triggerPos, float animationLength)
        {
            // The HUD item for a mission is found by reading the id bound under each list item's
            // context path and comparing it with missionId.
            GameObject binding = draneDex.GetPanelView("top_bar").GetView("listComponentBindingRect").gameObject;
            ListItemComponentBinding[] itemInList = binding.GetComponentsInChildren<ListItemComponentBinding>();
            foreach (ListItemComponentBinding lic in itemInList)
            {
                string id = UIDataContext.instance.GetValue<string>($"{lic.ContextPath}.id");
                if (string.Equals(id, missionId))
                {
                    GameObject fx = objectFactory.CreateParticleFX("missionUpdateFX", triggerPos);

                    // On arrival the FX is hidden, a hit FX spawns at the HUD item and
                    // OnMissionUpdated is raised, so the HUD counter refreshes only once the FX
                    // lands.
                    objectUiTweenController.MoveToUI(fx.transform, lic.transform.GetComponent<RectTransform>(), string.Empty, 10f, 0f, 1.3f, MovementType.Bezier, () =>
                    {
                        fx.SetActive(false);
                        objectFactory.CreateParticleFX("missionHitFX", lic.transform.position);

                        if (OnMissionUpdated != null)
                        {
                            OnMissionUpdated();
                        }
                    });
                    
                    // Returns at once with the HUD position; the tween callback runs later.
                    return lic.transform.position;
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Fills the free slots up to activeMissionAmount. Only the pass with index
        /// activeMissionAmount - 1 takes a pooled mission; with activeMissionAmount 3 and 1
        /// existing mission, passes 0 and 1 both pick chained missions. The id lists are read again
        /// each pass, after the previous pass's CreateMissionObject call.
        /// </summary>
        public void TryAddMission()
        {
            int missionCount = GetMissionCount();
            for (int i = 0; i < gameConfig.activeMissionAmount - missionCount; i++)
            {
                bool useChainedMission = i != gameConfig.activeMissionAmount - 1; 
                List<string> activeMissions = GetActiveMissionsId();
                List<string> activeChains = GetActiveChainsId();
                MissionDataVO nextMission = useChainedMission ? dataProvider.GetMissionInAChain(activeMissions, activeChains) : dataProvider.GetPooledMission(activeMissions);
                if (nextMission == null)
                {
                    // Stops filling at the first slot with no candidate; LogMissionState raises
                    // OnMissionUpdated itself, which replaces the raise skipped at the end of this
                    // method.
                    LogMissionState();
                    return;
                }
                objectFactory.CreateMissionObject(nextMission);
                GameTracker.TrackMissionReward(nextMission.id, "new_mission", nextMission.missionType, nextMission.displayLoot, -1, -1);
            }
            if (OnMissionUpdated != null)
            {
                OnMissionUpdated();
            }
        }

        public void CollectRewardFromMission(string missionId)
        {
            List<string> activeMissions = GetActiveMissionsId();
            List<string> completeMissions = GetCompletedMissionsId();
            
            // Every Completed mission also appears in the active list, so this passes only for a
            // mission in Completed state.
            if (activeMissions.Contains(missionId) && completeMissions.Contains(missionId))
            {
                Entity missionEntity = GetMissionEntity(missionId);

                // Collection can be scheduled twice for one mission, for example by Initialize and
                // by HandleMissionEvent; a mission already in the queue is only logged.
                if (!missionsInCooldown.Contains(missionEntity))
                {
                    // Cooldowns stack so replacements arrive one after another: with a base
                    // cooldown of 60 and two queued missions with 10 and 30 left, this mission
                    // waits 100.
                    float cooldown = dataProvider.GetMissionCooldown();
                    foreach (var entity in missionsInCooldown)
                    {
                        cooldown += entity.mission.cooldownTime;
                    }

                    missionEntity.mission.cooldownTime = cooldown;
                    missionEntity.mission.currentState = MissionState.Cooldown;
                    
                    missionsInCooldown.Add(missionEntity);

                    MissionDataVO missionData = dataProvider.GetMissionData(missionId);
                    // The reward goes to a random empty cell, or to the healed cell closest to (0,
                    // 0) when no cell is empty.
                    Cell cell = worldController.GetRandomEmptyCell();
                    if (cell == null)
                    {
                        cell = worldController.GetClosestHealedCell(0, 0);
                    }
                    Vector3 cellPos = worldController.GetWorldPosOfCell(cell);
                    actionController.HandleAction(missionData.onCompleteAction, cell, cellPos);
                    
                    if (OnMissionUpdated != null)
                    {
                        OnMissionUpdated();
                    }
                    GameTracker.TrackMissionReward(missionData.id, "collect", missionData.missionType, missionData.displayLoot, missionEntity.mission.progressDuration, -1);
                    missionEntity.mission.progressDuration = 0;
                }
                else
                {
                    Debug.Log($"[MissionController] Tryied to collect reward from an mission in cooldown: {missionId}");
                }
            }
            else
            {
                Debug.Log($"[MissionController] Tryied to collect reward for a mission that is not active or complete: {missionId}");
            }
        }
        
        private void CheckMissionActivation()
        {
            // Recomputed every frame; a drop below the threshold updates the UI flag but leaves
            // existing missions in place.
            bool missionEnable = dataProvider.GetPlayerLevel() >= gameConfig.unlockMissionAtPlayerLevel;
            if (missionEnable != enableMissions)
            {
                enableMissions = missionEnable;
                UIDataContext.instance.SetValue("game.ui.missions.enable", enableMissions);
                
                // A first set is created only when the player has no mission outside cooldown, so
                // missions restored from save are kept.
                if (enableMissions && GetActiveMissionsId().Count == 0)
                {
                    CreateFirstSetOfMissions();
                    if (OnMissionUpdated != null)
                    {
                        OnMissionUpdated();
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates activeMissionAmount missions: every slot but the last takes a chained mission
        /// and the last takes a pooled one. Unlike TryAddMission, a null candidate is passed
        /// straight to CreateMissionObject.
        /// </summary>
        private void CreateFirstSetOfMissions()
        {
            int missionAmount = gameConfig.activeMissionAmount;
            for (int i = 0; i < missionAmount; i++)
            {
                bool useChainedMission = i != missionAmount - 1; 
                List<string> activeMissions = GetActiveMissionsId();
                List<string> activeChains = GetActiveChainsId();
                MissionDataVO nextMission = useChainedMission ? dataProvider.GetMissionInAChain(activeMissions, activeChains) : dataProvider.GetPooledMission(activeMissions);
                objectFactory.CreateMissionObject(nextMission);
                GameTracker.TrackMissionReward(nextMission.id, "new_mission", nextMission.missionType, nextMission.displayLoot, -1, -1);
            }
        }

        private void UpdateMissionCooldownQueue()
        {
            bool updateBindings = false;
            // Iterates backwards so RemoveAt(i) does not shift entries that are still to be
            // visited.
            for (int i = missionsInCooldown.Count - 1; i >= 0; --i)
            {
                Entity entity = missionsInCooldown[i];
                // The whole-second values let the event fire only when the displayed countdown
                // changes: 4.9 to 4.7 raises nothing, 4.1 to 3.9 raises once.
                int prevTime = (int)entity.mission.cooldownTime;
                entity.mission.cooldownTime -= Time.deltaTime;
                int nextTime = (int)entity.mission.cooldownTime;
                
                if(prevTime != nextTime && !updateBindings)
                    updateBindings = true;
                
                if (entity.mission.cooldownTime < 0)
                {
                    // The id is read before the entity is destroyed, because ChooseNextMission
                    // needs it to find the next mission in the chain.
                    string id = entity.mission.id;
                    objectFactory.DestroyGameEntity(entity);
                    ChooseNextMission(id);
                    missionsInCooldown.RemoveAt(i);
                }
            }

            if (updateBindings && OnMissionUpdated != null)
                OnMissionUpdated();
        }
        
        private void UpdateMissionsDuration()
        {
            foreach (Entity entity in Pools.sharedInstance.game.GetEntities(GameMatcher.Mission))
            {
                // Completed missions keep accruing time until their reward is collected and they
                // enter cooldown.
                if (entity.mission.currentState.Equals(MissionState.Cooldown)) continue;
                entity.mission.progressDuration += Time.deltaTime;
            }
        }

        private void ChooseNextMission(string oldMissionId)
        {
            List<string> activeMissions = GetActiveMissionsId();
            bool isChained = dataProvider.IsMissionChained(oldMissionId);
            // A chained mission is followed by the next mission of its chain; any other is
            // replaced from the pool. Both exclude ids already active.
            MissionDataVO nextMission = isChained ? dataProvider.GetNextMissionData(oldMissionId, activeMissions) : dataProvider.GetPooledMission(activeMissions);
            
            if (nextMission == null)
            {
                LogMissionState();
                return;
            }
            objectFactory.CreateMissionObject(nextMission);
            // Plays the new mission's appear action, passing cell (0, 0) and the world origin as
            // its target.
            actionController.HandleAction(nextMission.onAppearAudioAction, worldController.GetCell(0, 0), Vector3.zero);
            GameTracker.TrackMissionReward(nextMission.id, "new_mission", nextMission.missionType, nextMission.displayLoot, -1, -1);
            
            if (OnMissionUpdated != null)
            {
                OnMissionUpdated();
            }
        }

        public int GetMissionCount()
        {
            // Counts every mission entity, whatever its state, so Completed and Cooldown missions
            // take up slots.
            return Pools.sharedInstance.game.GetEntities(GameMatcher.Mission).Length;
        }
        
        public List<string> GetActiveMissionsId()
        {
            List<string> activeMissions = new List<string>();

            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            foreach (Entity entity in entities)
            {
                // Missions in cooldown are not active missions
                if (entity.mission.currentState.Equals(MissionState.Cooldown)) continue;
                
                activeMissions.Add(entity.mission.id);
            }
            
            return activeMissions;
        }

        public List<string> GetCompletedMissionsId()
        {
            List<string> completedMissions = new List<string>();

            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            foreach (Entity entity in entities)
            {
                if (entity.mission.currentState.Equals(MissionState.Completed))
                {
                    completedMissions.Add(entity.mission.id);
                }
            }
            
            return completedMissions;
        }

        /// <summary>
        /// Includes missions in cooldown, so their chains still count as taken; one entry per
        /// mission, and duplicates are possible.
        /// </summary>
        public List<string> GetActiveChainsId()
        {
            List<string> activeChains = new List<string>();
            
            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            foreach (Entity entity in entities)
            {
                MissionDataVO missionData = dataProvider.GetMissionData(entity.mission.id);
                activeChains.Add(missionData.chainId);
            }

            return activeChains;
        }
        
        /// <summary>
        /// Returns the first entity with a matching id, or null after logging when none matches.
        /// </summary>
        public Entity GetMissionEntity(string missionId)
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            foreach (Entity entity in entities)
            {
                if (entity.mission.id.Equals(missionId))
                {
                    return entity;
                }
            }
            
            Debug.Log($"[MissionController] No holder was found with mission: {missionId}");
            
            return null;
        }

        /// <summary>
        /// Only the goal count and state change. No XP, tracking or delayed collection follows, so
        /// the reward waits for a CollectRewardFromMission call, such as the one Initialize
        /// schedules.
        /// </summary>
        public void ForceComplete(string missionId)
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            foreach (Entity entity in entities)
            {
                if (!entity.mission.id.Equals(missionId) || entity.mission.currentState.Equals(MissionState.Cooldown) || entity.mission.currentState.Equals(MissionState.Completed)) continue;
                
                MissionDataVO missionData = dataProvider.GetMissionData(entity.mission.id);
                entity.mission.currentGoalCount = missionData.goalCount;
                entity.mission.currentState = MissionState.Completed;
                if (OnMissionUpdated != null)
                    OnMissionUpdated();
                break;
            }
        }

        public void OverrideRandomMission(string newMissionId)
        {
            Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);
            // Any mission entity can be picked, whatever its state. It is removed from the
            // cooldown list first, so it is not counted down after it is destroyed.
            Entity entity = entities[UnityEngine.Random.Range(0, entities.Length)];
            missionsInCooldown.Remove(entity);
            objectFactory.DestroyGameEntity(entity);
            MissionDataVO missionData = dataProvider.GetMissionData(newMissionId);
            objectFactory.CreateMissionObject(missionData);
            if (OnMissionUpdated != null)
                OnMissionUpdated();
        }
        
        private void LogMissionState()
        {
            List<string> missionIds = GetActiveMissionsId();
            // Each id is prefixed with ", ", so the logged list starts with a separator.
            string ids = string.Empty;
            foreach (string s in missionIds)
            {
                ids += $", {s}";
            }

            Debug.LogError($"Current mission state: {ids} {dataProvider.GetPlayerLevel()}");
            if (OnMissionUpdated != null)
            {
                OnMissionUpdated();
            }
        }
    }
}
