/*
 * Builds and maintains a region map where each numbered slot on layer 4 of the default level holds
 * one castle entity for a team member, or a "-1" placeholder. Entering the "region_map" system
 * subscribes to backend messages and starts a load. Normally a single bulk request returns every
 * member's map details, and each entry is placed into its slot. Live messages about joins, online
 * changes and protection only enqueue per-member requests, which Execute drains each frame. The
 * members list, the loadedMembers counter and mapDetails are shared across these paths. Once the
 * queue is empty and enough members are counted, empty slots are filled and the state switches to
 * the region map.
 */
using Entitas;
using GameSparks.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.UI.Context;
using UnityEngine;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Tutorial;
using BrataRen.Framework.Services.GameBackend;
using GameSparks.Api.Messages;

namespace BrataRen.MergeKingdom.Controllers
{
    public class RegionMapSlotController : IInitializeSystem, ICleanupSystem, IExecuteSystem
    {
        DataProvider dataProvider;
        ObjectFactory objectFactory;
        DraneDex draneDex;
        WorldController worldController;
        bool hasLoadedRegionMapData = false;
        /// <summary>
        /// Progress counter checked by CheckIsFinishedLoad against the bulk list size, or against 2
        /// in mock mode; it is increased per bulk entry, per dequeue, per request callback and when
        /// the tutorial bot spawns.
        /// </summary>
        int loadedMembers = 0;
        /// <summary>
        /// Request most recently dequeued; the error callback of LoadMemberMapDetails uses it to
        /// requeue a retry, and both callbacks clear it.
        /// </summary>
        GetTeamDetailsRequest currMemberLoad;
        IPersistencyService dataStore;
        Team teamData;
        PlayerMapDetailsRoot mapDetails;
        /// <summary>
        /// When set, the map shows only the local player plus a tutorial bot, and live backend
        /// messages are ignored.
        /// </summary>
        public bool mockMap;
        TiledDataManager tiledDataManager;
        PersistenceManager persistenceManager;
        ContextUIController contextUIController;
        TournamentTime tournamentTime;
        /// <summary>
        /// Handle of the pending 10-second refresh call, kept so a new refresh can cancel the
        /// previous one.
        /// </summary>
        LTDescr tournamentUpdate;

        /// <summary>
        /// Entities currently occupying slots, including "-1" placeholders; GetMemberInSlot
        /// searches only this list.
        /// </summary>
        List<Entity> members = new List<Entity>();
        /// <summary>
        /// Per-member loads waiting to be issued; filled by messages, mock setup and retries,
        /// drained by CheckIsFinishedLoad.
        /// </summary>
        Queue<GetTeamDetailsRequest> memberLoadQueue = new Queue<GetTeamDetailsRequest>();

        public RegionMapSlotController(
            WorldController worldController, 
            PersistenceManager persistenceManager,
            ContextUIController contextUIController)
        {
            this.worldController = worldController;
            this.persistenceManager = persistenceManager;
            this.contextUIController = contextUIController;
        }

        /// <summary>
        /// Detaches the message handler and removes every region entity, then resets the mock flag,
        /// queue, team data and counters so the next entry into the region map starts from an empty
        /// state.
        /// </summary>
        public void Cleanup()
        {
            GameSparks.Api.GSMessageHandler._AllMessages -= HandleGameSparksMessage;

            CleanupRegionMap();
            mockMap = false;
            memberLoadQueue.Clear();
            teamData = null;
            loadedMembers = 0;
            hasLoadedRegionMapData = false;
        }
        
        /// <summary>
        /// Services are resolved before CleanupRegionMap runs, because that method reads the game
        /// config and slot layout through dataProvider and tiledDataManager.
        /// </summary>
        public void Initialize()
        {
            SystemsAdapter.OnSystemChange += OnSystemChange;
            dataStore = ServiceLocator.Instance.GetService<IPersistencyService>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            tiledDataManager = ServiceLocator.Instance.GetService<TiledDataManager>();
            
            CleanupRegionMap();
        }
        
        /// <summary>
        /// Ignored unless the active system is "region_map" and the map is not mocked. The four
        /// handled extCodes are all read as TeamJoinMessage and only enqueue their member for
        /// reloading; the actual update happens later in CheckIsFinishedLoad. Any other extCode
        /// falls through the switch with no effect.
        /// </summary>
        void HandleGameSparksMessage(GSMessage message)
        {
            if(!(SystemsAdapter.currentId == "region_map") || mockMap)
                return;
            
            var extCode = message.BaseData.GetString("extCode");
            string JSON = null;
            switch (extCode)
            {
                case "playerJoinedRegionMapMessage":
                    JSON = message.JSONString;
                    var genericTeamJoinMessage = JsonConvert.DeserializeObject<TeamJoinMessage>(JSON);
                    AddMemberToLoad(genericTeamJoinMessage.data);
                    break;
                case "playerWentOfflineMessage":
                    JSON = message.JSONString;
                    var teamOfflineMessage = JsonConvert.DeserializeObject<TeamJoinMessage>(JSON);
                    AddMemberToLoad(teamOfflineMessage.data);
                    break;
                case "playerCameOnlineMessage":
                    JSON = message.JSONString;
                    var teamOnlineMessage = JsonConvert.DeserializeObject<TeamJoinMessage>(JSON);
                    AddMemberToLoad(teamOnlineMessage.data);
                    break;
                case "playerProtectionStatusMessage":
                    JSON = message.JSONString;
                    var playerProtectionStatus = JsonConvert.DeserializeObject<TeamJoinMessage>(JSON);
                    Debug.Log("Gott player protection status message: " + JSON);
                    AddMemberToLoad(playerProtectionStatus.data);
                    break;
            }
        }
        
        public void ReloadRegionMap()
        {
            LoadRegionMap();
        }
        
        /// <summary>
        /// Subscribing here and unsubscribing in Cleanup ties message handling to the time the
        /// region map is active.
        /// </summary>
        void OnSystemChange(string id)
        {
            if (id == "region_map")
            {
                GameSparks.Api.GSMessageHandler._AllMessages += HandleGameSparksMessage;
                LoadRegionMap();
            }
        }
        
        /// <summary>
        /// Does nothing unless the backend is both available and authenticated. In mock mode the
        /// local player is enqueued with zero protection, and the bot is spawned one second later.
        /// Otherwise the counters are reset before the bulk fetch is scheduled. Without that reset,
        /// a stale count could satisfy the completion check in CheckIsFinishedLoad.
        /// setIgnoreTimeScale lets the delays elapse even while the game's time scale is zero.
        /// </summary>
        void LoadRegionMap()
        {
            if (MergeKingdomServices.GetGameBackendService().IsAvailable && MergeKingdomServices.GetGameBackendService().IsAuthenticated)
            {
                if (mockMap)
                {
                    var playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
                    AddMemberToLoad(new Member
                    {
                        id = playerId,
                        online = true,
                        protectionTime = 0.0f
                    });
                    
                    //Spawn tutorial bot with a delay
                    LeanTween.delayedCall(1.0f, SpawnTutorialBot).setIgnoreTimeScale(true);
                }
                else
                {
                    hasLoadedRegionMapData = false;
                    loadedMembers = 0;
                    LeanTween.delayedCall(0.5f, () =>
                    {
                        RemoteMessageController.GetAllPlayerMapDetails(OnGetPlayerTeamSuccess, OnGetPlayerTeamError);
                    }).setIgnoreTimeScale(true);
                }
            }
        }
        /// <summary>
        /// Only logs; the map keeps whatever entities it already had.
        /// </summary>
        void OnGetPlayerTeamError(GameBackendServiceException exception)
        {
            GGLogger.GetLogWriter("Global").Warning("Failed to load team: " + exception.Message);
        }
        
        /// <summary>
        /// Returns the first tracked entity whose slot matches, or null when the slot is not in the
        /// members list.
        /// </summary>
        Entity GetMemberInSlot(int slot)
        {
            return members.Find(o => o.regionMember.slot == slot);
        }
        /// <summary>
        /// Detaches the entity from the world grid and the members list before destroying it, so no
        /// lookup can return a destroyed entity.
        /// </summary>
        void DestroyMember(Entity member)
        {
            worldController.RemoveEntity(member);
            members.Remove(member);
            objectFactory.DestroyGameEntity(member);
        }
        
        /// <summary>
        /// Every request starts at tryCount 0; LoadMemberMapDetails counts retries from there.
        /// </summary>
        void AddMemberToLoad(Member member)
        {
            var getTeamDetailsRequest = new GetTeamDetailsRequest
            {
                target = member,
                tryCount = 0
            };
            memberLoadQueue.Enqueue(getTeamDetailsRequest);
        }
        
        /// <summary>
        /// A protection time of zero or less shows the trophies UI, and a positive one shows the
        /// protection UI. The tutorial bot's -Epsilon therefore gets trophies. The existing UI is
        /// disabled first so only one context UI stays attached.
        /// </summary>
        void UpdateContextUIForRegionMember(Entity member)
        {
            if (member.regionMember.protectionTime <= 0.0f)
            {
                contextUIController.DisableContextUI(member.transform);
                contextUIController.AssignContextUI<TrophiesContextUI>("memberTrophies", member.transform);
            }
            else
            {
                contextUIController.DisableContextUI(member.transform);
                contextUIController.AssignContextUI<ProtectionContextUI>("memberProtection", member.transform);
            }
        }
        
        /// <summary>
        /// Each entry in the bulk response is counted before it is placed. With 3 entries and a
        /// counter reset to 0 by LoadRegionMap, loadedMembers reaches 3, which equals
        /// mapDetails.mapDetails.Count and lets the completion check pass.
        /// </summary>
        void OnGetPlayerTeamSuccess(GSData gsData)
        {
            var defaultLevelNum = dataProvider.GetGameConfig().defaultLevelNum;
            hasLoadedRegionMapData = true;
            mapDetails = JsonConvert.DeserializeObject<PlayerMapDetailsRoot>(gsData.JSON);

            foreach (var memberMapDetails in mapDetails.mapDetails)
            {
                loadedMembers++;
                LoadMapMember(memberMapDetails, defaultLevelNum);
            }
        }
        
        /// <summary>
        /// Clears in three passes: the tracked members, then anything standing on a slot position
        /// of layer 4 of the default level, then every entity carrying the RegionMember component,
        /// which also catches the tutorial bot.
        /// </summary>
        void CleanupRegionMap()
        {
            foreach (var member in members)
            {
                if (member != null)
                {
                    worldController.RemoveEntity(member);
                    objectFactory.DestroyGameEntity(member);
                }
            }
            
            members.Clear();
            var defaultLevelNum = dataProvider.GetGameConfig().defaultLevelNum;
            var slotsId = tiledDataManager.GetSlotsId(defaultLevelNum, 4);
            foreach(var slotId in slotsId)
            {
                var position = tiledDataManager.GetSlotPosAtLayer(slotId, defaultLevelNum, 4);
                var entityAt = worldController.GetEntityAt(position.x, position.y);
                if(entityAt != null)
                {
                    worldController.RemoveEntity(entityAt);
                    objectFactory.DestroyGameEntity(entityAt);
                }
            }
            
            //Cleanup tutorial bot (if any)
            Entity[] tutorialBot = Pools.sharedInstance.game.GetEntities(GameMatcher.RegionMember);
            foreach(var bot in tutorialBot)
            {
                worldController.RemoveEntity(bot);
                objectFactory.DestroyGameEntity(bot);
            }
        }
        
        /// <summary>
        /// Puts a "loading_castle" placeholder with id "-1" and the name "Mystery Guest" into each
        /// slot that has no tracked entity. Occupied slots are left alone, so repeated calls only
        /// fill gaps.
        /// </summary>
        void LoadDefaultSlotMembers()
        {
            var defaultLevelNum = dataProvider.GetGameConfig().defaultLevelNum;
            var slotsId = tiledDataManager.GetSlotsId(defaultLevelNum, 4);
            foreach(var slotId in slotsId)
            {
                var position = tiledDataManager.GetSlotPosAtLayer(slotId, defaultLevelNum, 4);
                var member = GetMemberInSlot(slotId);
                if(member == null)
                {
                    var objdata = dataProvider.GetObject("loading_castle");
                    var memberEntity = objectFactory.CreateGridEntity(objdata);
                    memberEntity.AddRegionMember("-1", "Mystery Guest", false, 0, 0.0f, false, slotId, 1);
                    worldController.SetEntityPosition(memberEntity, position.x, position.y, null);
                    members.Add(memberEntity);
                }
            }
        }

        /// <summary>
        /// Both callbacks advance loadedMembers. On failure the current request is requeued while
        /// its tryCount is below 3. A request therefore goes 0→1, 1→2 and 2→3 across failures and
        /// is dropped on the failure at 3, giving at most four attempts.
        /// </summary>
        void LoadMemberMapDetails(string id, bool online)
        {
            Debug.Log("Attempting member map load");
            var defaultLevelNum = dataProvider.GetGameConfig().defaultLevelNum;
            RemoteMessageController.GetPlayerMapDetails(
                id, 
                gsData =>
                {
                    // The counter advances before the map data is applied.
                    loadedMembers++;
                    var JSON = gsData.JSON;
                    HandleMemberMapLoad(JSON, defaultLevelNum, id, online);
                    currMemberLoad = null;
                }, 
                ex =>
                {
                    loadedMembers++;
                    GGLogger.GetLogWriter("Global").Info("Error: Failed to load member map details: "  + ex.Message + " " + ex.StackTrace);
                    if (currMemberLoad != null && currMemberLoad.tryCount < 3)
                    {
                        currMemberLoad.tryCount++;
                        memberLoadQueue.Enqueue(currMemberLoad);
                    }

                    currMemberLoad = null;
                });
        }
        
        /// <summary>
        /// Runs every frame from Execute and does nothing until the backend is available and
        /// authenticated. While requests are queued, one is dequeued and issued per call. Once the
        /// queue is empty, completion requires loadedMembers to reach 2 in mock mode, or the size
        /// of the bulk list otherwise.
        /// </summary>
        void CheckIsFinishedLoad()
        {
            if (MergeKingdomServices.GetGameBackendService().IsAvailable && MergeKingdomServices.GetGameBackendService().IsAuthenticated)
            {
                if (memberLoadQueue.Count == 0)
                {
                    if ((mockMap && loadedMembers >= 2) || (mapDetails != null && loadedMembers >= mapDetails.mapDetails.Count))
                    {
                        if(!mockMap)
                        {
                            // Placeholders fill the slots not returned by the backend; mock mode
                            // skips this.
                            LoadDefaultSlotMembers();
                        }
                        
                        // The state change and tutorial notification fire only when the DraneDex
                        // is in neither the attack wheel nor the region map state.
                        if(!draneDex.currentState.state.Equals("attack_wheel") && !draneDex.currentState.state.Equals("region_map"))
                        {
                            draneDex.ChangeState("region_map");
                            var tutorialData = dataProvider.GetData<TutorialEvents>("tutorial_events");
                            TutorialSystem.Notify(tutorialData.enterRegionMap);
                        }
                    }
                }
                else
                {
                    // A dequeued request counts toward the completion threshold immediately, and
                    // its callback counts again.
                    loadedMembers++;
                    currMemberLoad = memberLoadQueue.Dequeue();
                    GGLogger.GetLogWriter("Global").Info(string.Format("Attempting to load: {0}", currMemberLoad.target.id));
                    LoadMemberMapDetails(currMemberLoad.target.id, currMemberLoad.target.online);
                }
            }
        }

        /// <summary>
        /// Starts or continues a refresh loop: each successful fetch updates the end-time text and
        /// schedules this method again 10 seconds later. A failure only logs, which ends the loop.
        /// </summary>
        void UpdateRemainingTime()
        {
            RemoteMessageController.GetTournamentData(
                gsData =>
                {
                    tournamentTime = JsonConvert.DeserializeObject<TournamentTime>(gsData.JSON);
                    UpdateLocalTime(tournamentTime);
                    
                },
                exception =>
                {
                    Debug.LogError(exception.Message);
                });
        }
        void UpdateLocalTime(TournamentTime tournamentTime)
        {
            var endText = MergeKingdomUtils.GetTournamentEndString(tournamentTime);
            UIDataContext.instance.SetValue(
                "game.ui.inbox.remainingTime",
                endText
            );
            
            // Cancelling any pending call keeps at most one scheduled refresh alive.
            if (tournamentUpdate != null)
            {
                LeanTween.cancel(tournamentUpdate.uniqueId);
                tournamentUpdate = null;
            }
            tournamentUpdate = LeanTween.delayedCall(10.0f, UpdateRemainingTime);
        }
        
        /// <summary>
        /// A null or empty objectId falls back to "keep_0".
        /// </summary>
        string GetKeepID(MemberMapDetails memberMapDetails)
        {
            return string.IsNullOrEmpty(memberMapDetails.objectId) ? "keep_0" : memberMapDetails.objectId;   
        }
        void HandleMemberMapLoad(string json, int defaultLevelNum, string id, bool online)
        {
            string finalJson = json;
            var memberMapDetails = JsonConvert.DeserializeObject<MemberMapDetails>(finalJson);
            // Mock data is forced into slot 4 with a 100-trophy reward, whatever the backend
            // returned.
            if (mockMap)
            {
                memberMapDetails.slot = 4;
                memberMapDetails.trophiesReward = 100;
            }
            
            LoadMapMember(memberMapDetails, defaultLevelNum);
        }
        
        /// <summary>
        /// Places or updates one member in its slot. A "-1" placeholder is replaced by a fresh keep
        /// entity. The same member id with a different object id is destroyed and recreated. The
        /// same id and object keeps the entity and replaces its RegionMember data. A different id
        /// only logs critically and leaves the slot as it is.
        /// </summary>
        void LoadMapMember(MemberMapDetails memberData, int defaultLevelNum)
        {
            var keepPos = tiledDataManager.GetSlotPosAtLayer(memberData.slot, defaultLevelNum, 4);
            var playerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();

            // The local player's trophies are pushed to the UI before the slot lookup, so they are
            // shown even if the slot cannot be found.
            if (string.Equals(playerId, memberData.id))
                UIDataContext.instance.SetValue("game.ui.player.trophies", memberData.trophiesReward);
            
            var memberInSlot = GetMemberInSlot(memberData.slot);
            // A slot absent from the members list triggers the placeholder fill so the lookup can
            // succeed. A slot id not in the tiled layout stays null, and the member is skipped.
            if (memberInSlot == null)
            {
                LoadDefaultSlotMembers();
                memberInSlot = GetMemberInSlot(memberData.slot);
            }
            if (memberInSlot != null)
            {
                if (memberData.id == playerId)
                {
                    dataStore.SetInt("playerTrophies", memberData.trophiesReward);
                }

                if (memberInSlot.regionMember.id == "-1")
                {
                    //This slot is empty so just replace with the new member.
                    DestroyMember(memberInSlot);
                    var memberObj = dataProvider.GetObject(GetKeepID(memberData));
                    var memberEntity = objectFactory.CreateGridEntity(memberObj);
                    // The local player is labelled "You" and flagged as the player; other members
                    // keep their own name.
                    memberEntity.AddRegionMember(memberData.id, (memberData.id == playerId ? "You" : memberData.name),
                        memberData.online, memberData.trophiesReward, memberData.protectionTime,
                        (memberData.id == playerId),
                        memberData.slot, memberData.leaderboardRank);
                    worldController.SetEntityPosition(memberEntity, keepPos.x, keepPos.y, null);
                    members.Add(memberEntity);
                    memberInSlot = memberEntity;
                }
                else
                {
                    if (string.Equals(memberData.id, memberInSlot.regionMember.id))
                    {
                        if (memberInSlot.gameObject.id != memberData.objectId)
                        {
                            DestroyMember(memberInSlot);
                            var memberObj = dataProvider.GetObject(GetKeepID(memberData));
                            var memberEntity = objectFactory.CreateGridEntity(memberObj);
                            memberEntity.AddRegionMember(memberData.id, (memberData.id == playerId ? "You" : memberData.name),
                                memberData.online, memberData.trophiesReward, memberData.protectionTime,
                                (memberData.id == playerId),
                                memberData.slot, memberData.leaderboardRank);
                            worldController.SetEntityPosition(memberEntity, keepPos.x, keepPos.y, null);
                            members.Add(memberEntity);
                            memberInSlot = memberEntity;
                        }
                        else
                        {
                            memberInSlot.ReplaceRegionMember(memberData.id, (memberData.id == playerId ? "You" : memberData.name),
                                memberData.online, memberData.trophiesReward, memberData.protectionTime,
                                (memberData.id == playerId),
                                memberData.slot, memberData.leaderboardRank);
                        }
                    }
                    else
                    {
                        GGLogger.GetLogWriter("Global").Critical(
                            string.Format("Another member with a different id already exists in slot: {0}", 
                                memberData.slot));
                    }
                }
                
                // Runs for every branch that reaches here, including the conflicting-id case,
                // where it refreshes the existing occupant.
                UpdateContextUIForRegionMember(memberInSlot);
            }
        }
        
        /// <summary>
        /// Puts a bot into slot 5 only when that slot holds a "-1" placeholder; an absent slot does
        /// nothing. The bot's name doubles as its member id. Its -Epsilon protection makes it count
        /// as unprotected.
        /// </summary>
        void SpawnTutorialBot()
        {
            MemberMapDetails tutorialBot = new MemberMapDetails();
            tutorialBot.name = "Friendly Bot";
            tutorialBot.protectionTime = -Mathf.Epsilon;
            tutorialBot.trophiesReward = 100;
            tutorialBot.objectId = "keep_1";
            
            //Load tutorial bot within slot 5
            var memberInSlot = GetMemberInSlot(5);
            if (memberInSlot != null)
            {
                if (memberInSlot.regionMember.id == "-1")
                {
                    //This slot is empty so just replace with the tutorial bot
                    var targetCell = memberInSlot.grid.cell;
                    DestroyMember(memberInSlot);
                    var memberObj = dataProvider.GetObject(tutorialBot.objectId);
                    var memberEntity = objectFactory.CreateGridEntity(memberObj);
                    memberEntity.AddRegionMember(tutorialBot.name, tutorialBot.name, false, tutorialBot.trophiesReward,
                        tutorialBot.protectionTime, false,
                        tutorialBot.slot, tutorialBot.leaderboardRank);
                    worldController.SetEntityPosition(memberEntity, targetCell.row, targetCell.column, null);
                    members.Add(memberEntity);
                    // This is the second count that mock mode's completion threshold of 2 waits
                    // for, after the local player's.
                    loadedMembers++;
                    return;
                }
                else
                {
                    GGLogger.GetLogWriter("Global").Critical(
                        string.Format("Another member with a different id already exists in slot: {0}", 
                            tutorialBot.slot));
                }
            }
        }
        
        /// <summary>
        /// Skipped in mock mode. Otherwise it fetches the tournament and stores its id into the
        /// player data, saving through persistenceManager with the same flag each time.
        /// </summary>
        void SaveTournamentId()
        {
            if (!mockMap)
            {
                RemoteMessageController.GetTournamentData(
                    gsData =>
                    {
                        var tournament = JsonConvert.DeserializeObject<TournamentTime>(gsData.JSON);
                        var playerData = dataProvider.GetData<PlayerData>("playerData");
                        playerData.currentTournamentId = tournament.tournamentId;
                        persistenceManager.SavePlayerData(true);
                        Debug.Log("TOURNAMENT ID: " + tournament.tournamentId);
                    },
                    exception =>
                    {
                        Debug.LogError(exception.Message);
                    });
            }
        }


        /// <summary>
        /// Drives loading one step per frame: it issues a queued request or checks whether the map
        /// is finished.
        /// </summary>
        public void Execute()
        { 
            CheckIsFinishedLoad();
        }
    }

}
