/*
 * Drives the battle screen UI around a battle controller. Before a battle, the player places
 * heroes into battle slots or, once the slots are full, into a reserve card stack, while a
 * difficulty gauge compares the computed power of both teams. During the battle, each Update call
 * mirrors skill, mana and timer state into the shared UI data context. OnAppear builds the reserve
 * stacks and expedition item rows from prefabs loaded in the constructor and subscribes to
 * connection and reserve-use events, which OnDisappear unsubscribes before clearing and destroying
 * those objects. The endBattle flag latches the end sequence so it runs once, most UI changes are
 * values written under string keys in UIDataContext, and nearly every step is virtual, with
 * DoDeployPlayerTeam left empty as a hook for pre-placing a team.
 */
using System.Collections.Generic;
using Entitas;
using Game.Scripts.Controllers.Battle.ExpeditionItems;
using BrataRen.Framework;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Battle.Skills;
using BrataRen.MergeKingdom.Common;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.DataBinding.UnityComponents;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class BattleUIPanelControllerBase : IDraneDexController, TapHandler
    {
        /// <summary>
        /// Collaborators passed in by the constructor; battleController is queried throughout for
        /// slots, reserves, mana, skills and battle state, and this class reflects those in the UI.
        /// </summary>
        protected BattleController battleController;
        protected WorldController worldController;
        protected BattleRewardPanelController battleRewardPanelController;
        protected PersistenceManager persistenceManager;

        protected DataProvider dataProvider;
        protected DraneDex draneDex;
        protected DraneDexPanelView panelView;
        protected BattleAIController battleAIController;
        protected BattleAIController playerAIController;
        protected ActionController actionController;
        protected GameConfig gameConfig;

        /// <summary>
        /// Loaded once in the constructor; CreateReserveUIStacks instantiates the player and enemy
        /// stacks from it on each OnAppear, and DestroyReserveStacks destroys those copies.
        /// </summary>
        protected BattleReserveStackController stackPrefab;
        protected BattleReserveStackController playerStack;
        protected BattleReserveStackController enemyStack;

        /// <summary>
        /// Loaded once in the constructor; CreateExpeditionItemUI instantiates one player and one
        /// enemy row from it on each OnAppear.
        /// </summary>
        protected BattleExpeditionUIController expeditionUIPrefab;
        protected BattleExpeditionUIController playerExpeditionItems;
        protected BattleExpeditionUIController enemyExpeditionItems;

        /// <summary>
        /// Set by CheckBattleEnd when the round ends or the connection is lost; while true, Update
        /// skips all of its refreshes. OnAppear and OnDisappear reset it to false.
        /// </summary>
        protected bool endBattle;
        /// <summary>
        /// Counts deployments made through both DeployHero and DeployToReserveStack, so reserve
        /// placements raise it too; zeroed by OnAppear and ResetLineup and shown by
        /// UpdateNumDeployedText.
        /// </summary>
        protected int numDeployed;
        /// <summary>
        /// Holds the value last computed by UpdateBattleDifficultyGauge; the funnel tracking calls
        /// read this field rather than recomputing it.
        /// </summary>
        protected int playerTeamPower;

        public BattleUIPanelControllerBase(
            WorldController worldController,
            BattleController battleController, 
            BattleRewardPanelController battleRewardPanelController, 
            BattleAIController battleAIController,
            ActionController actionController,
            PersistenceManager persistenceManager,
            BattleAIController playerAIController)
        {
            this.worldController = worldController;
            this.battleController = battleController;
            this.battleRewardPanelController = battleRewardPanelController;
            this.battleAIController = battleAIController;
            this.actionController = actionController;
            this.persistenceManager = persistenceManager;
            this.playerAIController = playerAIController;
            // The data provider and panel system come from the service locator rather than the
            // constructor arguments, and the game config is read once here and cached for the
            // audio actions and the deploy count text.
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            gameConfig = dataProvider.GetGameConfig();

            // Both prefabs are loaded once per controller; every OnAppear instantiates fresh
            // copies from them.
            stackPrefab = Resources.Load<BattleReserveStackController>("Prefabs/UI/Panels/Battle/ReserveCombatStackRoot");
            expeditionUIPrefab = Resources.Load<BattleExpeditionUIController>("Prefabs/UI/Panels/Battle/BattleExpeditionItemRoot");
        }

        // This is called to disable reserve UI if there are no reserves that can be used upon losing every heroes.
        protected virtual void DisableReserveUIIfEmpty(BattleReserveStackController stackController)
        {
            if (stackController.IsEmpty())
                stackController.gameObject.SetActive(false);
        }

        protected virtual void CreateExpeditionItemUI()
        {
            // Two copies of the same prefab; the Init methods below then parent each copy to its
            // side's root, so this must run first.
            playerExpeditionItems = Object.Instantiate(expeditionUIPrefab);
            enemyExpeditionItems = Object.Instantiate(expeditionUIPrefab);
        }

        protected virtual void InitPlayerExpeditionItems()
        {
            // Parenting and then resetting local position and scale places the copy at the root's
            // origin at the root's own scale.
            DraneDexRectView playerExpeditionItemsRoot = panelView.GetView<DraneDexRectView>("playerExpeditionItemRoot");
            playerExpeditionItems.transform.SetParent(playerExpeditionItemsRoot.transform);
            playerExpeditionItems.transform.localPosition = Vector3.zero;
            playerExpeditionItems.transform.localScale = Vector3.one;
            playerExpeditionItems.gameObject.SetActive(true);
        }

        protected virtual void InitEnemyExpeditionItems()
        {
            DraneDexRectView enemyExpeditionItemsRoot = panelView.GetView<DraneDexRectView>("enemyExpeditionItemRoot");
            enemyExpeditionItems.transform.SetParent(enemyExpeditionItemsRoot.transform);
            enemyExpeditionItems.transform.localPosition = Vector3.zero;
            // A negative x scale mirrors the enemy row horizontally relative to the player's row;
            // InitEnemyReserve does the same for the enemy stack.
            enemyExpeditionItems.transform.localScale = new Vector3(-1,1,1);
            enemyExpeditionItems.gameObject.SetActive(true);
        }

        protected virtual void CreateReserveUIStacks()
        {
            // Each call creates new stack objects, which is why OnDisappear and CheckBattleEnd
            // destroy the previous ones through DestroyReserveStacks.
            playerStack = Object.Instantiate(stackPrefab);
            enemyStack = Object.Instantiate(stackPrefab);
        }

        protected virtual void InitPlayerReserve()
        {
            DraneDexRectView playerReserveRoot = panelView.GetView<DraneDexRectView>("playerReserveRoot");
            playerStack.transform.SetParent(playerReserveRoot.transform);
            playerStack.transform.localPosition = Vector3.zero;
            playerStack.transform.localScale = Vector3.one;
            playerStack.gameObject.SetActive(true);
        }

        protected virtual void InitEnemyReserve()
        {
            DraneDexRectView enemyReserveRoot = panelView.GetView<DraneDexRectView>("enemyReserveRoot");
            enemyStack.transform.SetParent(enemyReserveRoot.transform);
            enemyStack.transform.localPosition = Vector3.zero;
            enemyStack.transform.localScale = new Vector3(-1,1,1);
            enemyStack.gameObject.SetActive(true);
        }

        /// <summary>
        /// Undoes all pre-battle placement. Each slotted hero goes through RemoveHero, so the
        /// selection marks, slot states and gauge refresh per removal. Reserves are then cleared in
        /// both the battle controller and the card stack, and the deploy counter returns to zero.
        /// </summary>
        protected virtual void ResetLineup()
        {
            List<HeroController> allAssignedHeros = battleController.GetAllAssignedHeros(BattleSide.PLAYER);
            foreach (HeroController heroController in allAssignedHeros)
            {
                RemoveHero(heroController.UniqueId);
            }

            // Clearing the controller's reserves and the stack UI together keeps the visible cards
            // matched to what the controller holds.
            battleController.ClearPlayerReserves();
            playerStack.Clear();
            numDeployed = 0;
            UpdateNumDeployedText();
            // Rerun after the reserves are gone, because the gauge updates inside RemoveHero still
            // counted them.
            UpdateBattleDifficultyGauge();
        }

        protected virtual void SetupPlayerExpeditionItems()
        {
            // One list entry per expedition item id prepared by SetupAllExpeditionItems, which
            // OnAppear calls before this.
            List<ExpeditionItem> expeditionUIData = battleController.PlayerExpeditionItems;
            foreach (ExpeditionItem expeditionItem in expeditionUIData)
            {
                playerExpeditionItems.AddItemToList(expeditionItem.id, BattleSide.PLAYER);
            }
        }

        protected virtual void SetupEnemyExpeditionItems()
        {
            List<ExpeditionItem> expeditionUIData = battleController.EnemyExpeditionItems;
            foreach (ExpeditionItem expeditionItem in expeditionUIData)
            {
                enemyExpeditionItems.AddItemToList(expeditionItem.id, BattleSide.PLAYER);
            }
        }

        /// <summary>
        /// Binds click handlers each time the hero selection list rebuilds its items, since freshly
        /// created item objects carry no listeners.
        /// </summary>
        protected virtual void SetupHeroDeployButton()
        {
            ListComponentBinding b = panelView.GetView("heroSelection").GetComponent<ListComponentBinding>();
            b.OnListItemsCreatedEvent += () =>
            {
                Transform content = panelView.GetView<DraneDexRectView>("heroSelectionContent").transform;
                HeroSelectionItemBindingComponent[] components = content.GetComponentsInChildren<HeroSelectionItemBindingComponent>();
                for (var i = 0; i < components.Length; i++)
                {
                    HeroSelectionItemBindingComponent listItem = components[i];
        
                    Button deploy = listItem.deploy;
                    // Clearing first keeps a reused button from holding a handler from an earlier
                    // rebuild, so one tap deploys once.
                    deploy.onClick.RemoveAllListeners();
                    deploy.onClick.AddListener(() =>
                    {
                        // The hero is read at click time from the item's context path, so it is
                        // whatever entity the list has bound there at that moment.
                        Entity hero = UIDataContext.instance.GetValue<Entity>(
                            listItem.ContextPath + ".entity");
        
                        // With a free slot, the hero goes to a slot unless it is already slotted.
                        // With no free slot, it goes to the reserve stack, which makes its own
                        // duplicate checks.
                        if (battleController.GetNumFreeSlots(BattleSide.PLAYER) > 0)
                        {
                            bool found = battleController.GetAllAssignedHeros(BattleSide.PLAYER).Find(
                                hc => hero.hasGameObject && hc.UniqueId == hero.gameObject.uniqueId) !=
                                         null;
                            if (!found)
                            {
                                DeployHero(hero.gameObject.uniqueId);
                            }
                        }
                        else
                        {
                            DeployToReserveStack(hero);
                            // DeployToReserveStack does not refresh the gauge itself, so the
                            // refresh is done here after it.
                            UpdateBattleDifficultyGauge();
                        }
                        
                    });

                    Button info = listItem.info;
                    info.onClick.RemoveAllListeners();
                    info.onClick.AddListener(() =>
                    {
                        Entity hero = UIDataContext.instance.GetValue<Entity>(
                            listItem.ContextPath + ".entity");
                        // Shows the card of the hero's home building. The hero's object data names
                        // a home object id, and the first scene entity with that id is published
                        // as the selected hero before the hero_card panel opens.
                        ObjectDataVO heroData = dataProvider.GetObject(hero.gameObject.id);
                        Entity heroHutEntity = worldController.GetEntitiesInSceneFast(heroData.homeObjectId)[0];
                        UIDataContext.instance.SetValue("game.ui.hero.id", heroHutEntity);
                        UIDataContext.instance.SetValue("game.ui.hero.uniqueId", heroHutEntity.gameObject.uniqueId);

                        draneDex.OpenPanelView("hero_card");
                    });
                }
            };
        }

        /// <summary>
        /// Places a hero into the player's reserve, both in the battle controller and as a card,
        /// and increments numDeployed. Nothing happens if the hero is already slotted, the stack
        /// has no empty slot, or the stack already holds that unique id.
        /// </summary>
        protected virtual void DeployToReserveStack(Entity hero)
        {
            // Cannot deploy heroes that are already being assigned
            bool found = battleController.GetAllAssignedHeros(BattleSide.PLAYER).Find(
                             hc => hero.hasGameObject && hc.UniqueId == hero.gameObject.uniqueId) !=
                         null;
            if (found)
                return;
            
            if (playerStack.HasEmptySlot() && !playerStack.ContainsHero(hero.gameObject.uniqueId))
            {
                // Looked up by unique id so the card uses the scene instance's image and level.
                Entity heroInstance = worldController.GetEntityByUniqueId(hero.gameObject.uniqueId);
                battleController.AssignHeroToReserve(hero.gameObject.uniqueId, BattleSide.PLAYER);

                string cardSpritePath = dataProvider.GetObject(heroInstance.gameObject.id).imagePath;
                // Heroes without a level component show a star level of 1.
                playerStack.AddCardToStack(cardSpritePath, BattleSide.PLAYER,
                    hero.gameObject.uniqueId, heroInstance.hasHeroLevel ? heroInstance.heroLevel.starLevel : 1);
                numDeployed++;
                UpdateNumDeployedText();
                
                // Update Unit Selection
                UpdateUnitSelection();
            }
        }

        /// <summary>
        /// Binds each player skill card's button after the skill list rebuilds its items.
        /// </summary>
        protected virtual void SetupPlayerSkillExecutionButton()
        {
            ListComponentBinding b1 = panelView.GetView("playerSkillSelection").GetComponent<ListComponentBinding>();
            b1.OnListItemsCreatedEvent += () =>
            {
                Transform content = panelView.GetView<DraneDexRectView>("playerSkillSelection").transform;
                ListItemComponentBinding[] components = content.GetComponentsInChildren<ListItemComponentBinding>();
                for (var i = 0; i < components.Length; i++)
                {
                    ListItemComponentBinding listItem = components[i];

                    // Reset skill button state
                    UIDataContext.instance.SetValue(listItem.ContextPath + ".ready", false);
                    // Starting canTrigger at false lets UpdateSkillCardForView treat the first
                    // call where the skill can fire as a false-to-true change, which plays the
                    // ready sound.
                    UIDataContext.instance.SetValue(listItem.ContextPath + ".canTrigger", false);
                    
                    Button button = listItem.GetComponentInChildren<Button>();
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        HeroController heroController = UIDataContext.instance.GetValue<HeroController>(
                            listItem.ContextPath + ".heroController");
                        string skillId = UIDataContext.instance.GetValue<string>(
                            listItem.ContextPath + ".skillId");
                        
                        // ActivateSkill decides whether the skill fires; the trigger sound plays
                        // only when it reports true.
                        bool activated = battleController.ActivateSkill(heroController.UniqueId, skillId);

                        if (activated)
                        {
                            // Play Sound
                            actionController.HandleAction(gameConfig.battleSkillTriggerAudioAction);
                        }
                        
                        // The tutorial is notified of every tap, whether or not the skill fired.
                        TutorialSystem.Notify("trigger_skill");
                    });
                }
            };
        }

        /// <summary>
        /// Each call refreshes both skill card lists, the mana bars, the end-of-battle check and
        /// the timer, in that order. Once endBattle is set, these refreshes stop and the screen
        /// keeps its last values.
        /// </summary>
        public virtual void Update()
        {
            if (!endBattle)
            {
                // Update Skill UI
                UpdateSkillCardForView("playerSkillSelection");
                // The opponent's cards get the same refresh, but their canTrigger never becomes
                // true because that value also requires the player side.
                UpdateSkillCardForView("opponentSkillSelection");

                // Update Battle Mana UI
                UpdateBattleMana();

                // Check Battle End
                CheckBattleEnd();

                // Update Battle Time
                UpdateBattleTimer();
            }
        }

        /// <summary>
        /// Leaves the battle. It records a battle_retreat funnel event with the current trophies,
        /// the reward and both team powers, cleans up the battle controller, then switches the
        /// active systems to camp and the panel state to game.
        /// </summary>
        protected virtual void GotoCamp()
        {
            string myPlayerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            MultiplayerTracker.BattleFunnel(myPlayerId, battleController.memberToAttack.id, "battle_retreat", persistenceManager.GetNumPlayerTrophies(), 
                battleController.memberToAttack.trophiesReward, playerTeamPower, battleController.memberToAttack.teamPower);
            
            battleController.Cleanup();

            SystemsAdapter.SetCurrent("camp");
            draneDex.ChangeState("game");
        }

        /// <summary>
        /// Starts the fight only when CanBattle allows it. It hides the pre-battle controls, shows
        /// the mana bars, fills the skill lists from the heroes now assigned, and then starts the
        /// battle and the opponent AI.
        /// </summary>
        protected virtual void Battle()
        {
            if (CanBattle())
            {
                TrackBattleStart();

                SetActiveGotoCampButton(false);
                SetActiveDeployedText(false);
                SetActiveBattleButton(false);
                SetActiveResetLineupButton(false);
                SetActiveManaBar(true);

                // The skill lists are built from the assigned heroes before StartBattle, so the
                // cards already exist for the first Update after the battle starts.
                PresentAssignedHeroSkills();
                battleController.StartBattle();
                battleAIController.StartBattleAI();

                ShowBattleStartSequence();

                // All slots should beign in Battle state when the battle starts
                SetSlotToBattleState();
                
                // Disable reserve stack if necessary
                DisableReserveUIIfEmpty(playerStack);
                DisableReserveUIIfEmpty(enemyStack);
            }
        }

        /// <summary>
        /// Sends the battle_start funnel event; playerTeamPower and the target's teamPower are the
        /// values last written by UpdateBattleDifficultyGauge.
        /// </summary>
        protected virtual void TrackBattleStart()
        {
            string myPlayerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            MultiplayerTracker.BattleFunnel(
                myPlayerId, 
                battleController.memberToAttack.id, 
                "battle_start", 
                persistenceManager.GetNumPlayerTrophies(), 
                battleController.memberToAttack.trophiesReward, 
                playerTeamPower, 
                battleController.memberToAttack.teamPower);
        }

        /// <summary>
        /// Slides the battle_start banner. It jumps 20 units right, eases back over 4/6 s (about
        /// 0.67 s), holds for another 0.67 s, eases a further 20 units left over 0.67 s, and then
        /// snaps back to the saved start. The three steps take about 2 s, which matches the
        /// separate delayed call that clears game.ui.battle.start.
        /// </summary>
        protected virtual void ShowBattleStartSequence()
        {
            // Show battle start
            UIDataContext.instance.SetValue("game.ui.battle.start", true);
            GameObject rect = panelView.GetView("battle_start").gameObject;
            // Saved before any offset so the final snap restores the banner's position even though
            // the two tweens move it twice.
            Vector3 initPos = rect.transform.position;
            float offset = 20;
            rect.transform.position += new Vector3(offset, 0, 0);
            LeanTween.move(rect, rect.transform.position -  new Vector3(offset, 0, 0), 4.0f / 6.0f).setEaseOutExpo().setOnComplete(() =>
            {
                MergeKingdomUtils.DelayedCall(4.0f / 6.0f, () =>
                {
                    LeanTween.move(rect, rect.transform.position -  new Vector3(offset, 0, 0), 4.0f / 6.0f).setEaseInExpo().setOnComplete(() =>
                    {
                        rect.transform.position = initPos;
                    });
                });
            });

            // Clears the flag on its own timer, independently of the tween callbacks.
            MergeKingdomUtils.DelayedCall(2, () =>
            {
                UIDataContext.instance.SetValue("game.ui.battle.start", false);
            });
        }

        /// <summary>
        /// This setter and the ones after it each write a single flag key in the shared UI data
        /// context and nothing else.
        /// </summary>
        protected virtual void SetActiveGotoCampButton(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.camp.enable", enable);
        }

        protected virtual void SetActiveManaBar(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.battle.playerMana.enable", enable);
            UIDataContext.instance.SetValue("game.ui.battle.opponentMana.enable", enable);
        }

        /// <summary>
        /// Shows the hero picking list and hides the skill list; PresentAssignedHeroSkills flips
        /// the same two flags the other way.
        /// </summary>
        protected virtual void EnableHeroAssigment()
        {
            UIDataContext.instance.SetValue("game.ui.battle.heroAssigment.enable", true);
            UIDataContext.instance.SetValue("game.ui.battle.heroSkill.enable", false);
        }

        /// <summary>
        /// Both skill list keys are reset to null before PopulateHeroSkills writes the new item
        /// lists under them.
        /// </summary>
        protected virtual void PresentAssignedHeroSkills()
        {
            UIDataContext.instance.SetValue("game.ui.battle.heroAssigment.enable", false);
            UIDataContext.instance.SetValue("game.ui.battle.heroSkill.enable", true);
            UIDataContext.instance.SetValue("game.ui.battle.heroSkill.player", null);
            UIDataContext.instance.SetValue("game.ui.battle.heroSkill.opponent", null);
            PopulateHeroSkills("game.ui.battle.heroSkill.player", BattleSide.PLAYER);
            PopulateHeroSkills("game.ui.battle.heroSkill.opponent", BattleSide.ENEMY);
        }

        protected virtual void DisableAssignedHeroSkills()
        {
            UIDataContext.instance.SetValue("game.ui.battle.heroSkill.enable", false);
        }

        /// <summary>
        /// Counts only occupied battle slots, unlike UpdateNumDeployedText, which also counts
        /// reserve placements; with 2 slots filled and a maximum of 3 this writes "Deployed 2/3".
        /// </summary>
        protected virtual void UpdateDeployedText()
        {
            string deployed = "Deployed " + battleController.GetNumSlotsOccupied(BattleSide.PLAYER) + "/" + dataProvider.GetGameConfig().maxAssignedAttackHeroes;
            UIDataContext.instance.SetValue("game.ui.battle.deployed.text", deployed);
        }

        protected virtual void SetActiveDeployedText(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.battle.deployed.enable", enable);
        }

        /// <summary>
        /// Interactable is separate from visible. OnAppear shows the battle button but keeps it
        /// unpressable until a deploy or removal finds CanBattle true.
        /// </summary>
        protected virtual void SetBattleButtonInteractable(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.battle.interactive", enable);
        }

        protected virtual void SetActiveBattleButton(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.battle.enable", enable);
        }

        protected virtual void SetActiveResetLineupButton(bool enable)
        {
            UIDataContext.instance.SetValue("game.ui.resetlineup.enable", enable);
        }

        /// <summary>
        /// Rebuilds the screen by tearing it down and setting it up again, so event subscriptions
        /// are removed before they are added back.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            // Per-visit state is reset first; OnDisappear resets endBattle but not numDeployed.
            endBattle = false;
            numDeployed = 0;

            // Connection check
            ConnectionManager.OnConnectionFound += ConnectionManagerOnOnConnectionFound;

            // Systems are switched to battle_system here; GotoCamp switches them back to camp.
            TutorialSystem.Notify("battle_enter");
            SystemsAdapter.SetCurrent("battle_system");
            // Pre-battle layout: the battle, reset, camp and deploy count controls are visible,
            // the battle button cannot be pressed yet, the mana bars are hidden and the hero
            // picker is shown.
            SetBattleButtonInteractable(false);
            SetActiveBattleButton(true);
            SetActiveResetLineupButton(true);
            SetActiveGotoCampButton(true);
            SetActiveDeployedText(true);
            SetActiveManaBar(false);
            UpdateDeployedText();
            EnableHeroAssigment();
            UpdateHeroAssignment();
            UpdateSlotsStates();

            // Opponent heroes and expedition items are set up in the battle controller before the
            // reserve and expedition UI below read its enemy reserves and item lists.
            battleController.AssignOpponentHeroes();
            battleController.SetupAllExpeditionItems();
            UpdateNumDeployedText();
            // The stacks must be instantiated and parented before any card is added, including the
            // enemy cards from UpdateEnemyReserveUI and any reserves placed by DoDeployPlayerTeam.
            CreateReserveUIStacks();
            InitPlayerReserve();
            InitEnemyReserve();

            CreateExpeditionItemUI();
            InitPlayerExpeditionItems();
            InitEnemyExpeditionItems();
            SetupPlayerExpeditionItems();
            SetupEnemyExpeditionItems();
            UpdateEnemyReserveUI();
            // Subclass hook; the base version places nothing.
            DoDeployPlayerTeam();

            // The gauge runs after any pre-placed team, so playerTeamPower and the target's
            // teamPower are current for the prepare_battle event sent next.
            UpdateBattleDifficultyGauge();
            string myPlayerId = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
            MultiplayerTracker.BattleFunnel(myPlayerId, battleController.memberToAttack.id, "prepare_battle", persistenceManager.GetNumPlayerTrophies(), 
                battleController.memberToAttack.trophiesReward, playerTeamPower, battleController.memberToAttack.teamPower);
            // Subscribed here and removed in OnDisappear, so each reserve used during the battle
            // pops one card from its side's stack.
            battleController.OnUseReserveEvent += HandleOnUseReserveEvent;
            // Stores the trophy count as it stands before the battle under trophies_before.
            UIDataContext.instance.SetValue("game.ui.player.trophies_before", persistenceManager.GetNumPlayerTrophies());
            playerExpeditionItems.PlayAllAnim("Expedition_Item_Intro");
        }

        protected virtual void DoDeployPlayerTeam() {}

        /// <summary>
        /// Places a list of hero ids the way a deploy tap does, in list order: each into a free
        /// slot if one exists, otherwise into the reserve stack. For example, with 3 free slots and
        /// five ids found in the scene, the first three go to slots and the others go to the
        /// reserve while it has room.
        /// </summary>
        protected void DeployPlayerTeam(List<string> team)
        {
            foreach (string heroId in team)
            {
                Entity heroEntity = worldController.GetHeroInScene(heroId);
                // Ids with no hero in the scene are skipped and take no slot or reserve place.
                if (heroEntity == null) continue;
                
                if (battleController.GetNumFreeSlots(BattleSide.PLAYER) > 0)
                {
                    bool found = battleController.GetAllAssignedHeros(BattleSide.PLAYER).Find(
                                     hc => heroEntity.hasGameObject && hc.UniqueId == heroEntity.gameObject.uniqueId) !=
                                 null;
                    if (!found)
                    {
                        DeployHero(heroEntity.gameObject.uniqueId);
                    }
                }
                else
                {
                    DeployToReserveStack(heroEntity);
                    UpdateBattleDifficultyGauge();
                }
            }
        }

        /// <summary>
        /// Keeps the stacks matched to the controller. Each reserve used on a side removes the top
        /// card from that side's stack and hides the stack once it is empty.
        /// </summary>
        protected virtual void HandleOnUseReserveEvent(int idx, BattleSide side)
        {
            if (side == BattleSide.PLAYER)
            {
                playerStack.PopCardFromStack();
                DisableReserveUIIfEmpty(playerStack);
            }
            else
            {
                enemyStack.PopCardFromStack();
                DisableReserveUIIfEmpty(enemyStack);
            }
            
        }

        /// <summary>
        /// Adds one card per enemy reserve until the stack is full; reserves beyond its capacity
        /// get no card. Enemy cards are given unique id -1 and star level 1, whatever the reserve's
        /// own data holds.
        /// </summary>
        protected virtual void UpdateEnemyReserveUI()
        {
            List<RemoteCombatData> enemyReserves = battleController.EnemyReserves;
            foreach (RemoteCombatData data in enemyReserves)
            {
                if (enemyStack.HasEmptySlot())
                {
                    string cardSpritePath = dataProvider.GetObject(data.id).imagePath;
                    enemyStack.AddCardToStack(cardSpritePath, BattleSide.ENEMY, -1, 1);
                }
            }
        }

        /// <summary>
        /// Sums per-hero power for the player's heroes on the battlefield, using each controller's
        /// live stats, plus the reserves, whose stats are recomputed from experience, promotion,
        /// star level and gear. The total is also published under game.ui.battle.player.heroPower.
        /// For example, heroes worth 400 and 350 and one reserve worth 250 give 1000.
        /// </summary>
        protected virtual int CalculatePlayerTeamPower()
        {
            int myTeamPower = 0;
            foreach (HeroController heroController in battleController.GetAllHerosOnSide(BattleSide.PLAYER))
            {
                int individualHeroPower = dataProvider.GetHeroPower(
                    heroController.HeroEntity.gameObject.type,
                    heroController.heroStats.totalFlatDamage,
                    heroController.heroStats.maxHP
                );
                myTeamPower += individualHeroPower;
            }
        
            foreach (Entity reserve in battleController.playerReserves)
            {
                ObjectDataVO data = dataProvider.GetObject(reserve.gameObject.id);
                // The reserve's level and gear are read from the hut entity found by the reserve's
                // object id, not from the reserve entity itself.
                Entity heroHut = worldController.GetEntitiyHutInSceneFast(reserve.gameObject.id);
                HeroStats heroStats = dataProvider.CalculateHeroStats(
                    data.objectType,
                    heroHut.heroLevel.experience,
                    heroHut.heroLevel.promotionLevel,
                    heroHut.heroLevel.starLevel,
                    heroHut.gearHolder.GetAllGearsId()
                );
                int individualHeroPower = dataProvider.GetHeroPower(
                    data.objectType,
                    heroStats.totalFlatDamage, 
                    heroStats.maxHP
                );
                
                myTeamPower += individualHeroPower;
            }

            UIDataContext.instance.SetValue("game.ui.battle.player.heroPower", myTeamPower);
            
            return myTeamPower;
        }

        /// <summary>
        /// Mirrors the player calculation, except that reserves come as remote combat data already
        /// carrying experience, promotion, star level and equipment ids.
        /// </summary>
        protected virtual int CalculateOpponentTeamPower()
        {
            int opponentTeamPower = 0;
            
            foreach (HeroController heroController in battleController.GetAllHerosOnSide(BattleSide.ENEMY))
            {
                int individualHeroPower = dataProvider.GetHeroPower(
                    heroController.HeroEntity.gameObject.type,
                    heroController.heroStats.totalFlatDamage,
                    heroController.heroStats.maxHP
                );
                opponentTeamPower += individualHeroPower;
            }
        
            // Iterates the enemyReserves field, while UpdateEnemyReserveUI reads the EnemyReserves
            // property.
            foreach (RemoteCombatData data in battleController.enemyReserves)
            {
                ObjectDataVO dataVO = dataProvider.GetObject(data.id);
                HeroStats heroStats = dataProvider.CalculateHeroStats(
                    dataVO.objectType,
                    data.experience, 
                    data.promotionLevel,
                    data.starLevel,
                    data.equipmentIds
                );

                int individualHeroPower = dataProvider.GetHeroPower(
                    dataVO.objectType,
                    heroStats.totalFlatDamage, 
                    heroStats.maxHP
                );
                opponentTeamPower += individualHeroPower;
            }
            
            UIDataContext.instance.SetValue("game.ui.battle.opponent.heroPower", opponentTeamPower);

            return opponentTeamPower;
        }

        /// <summary>
        /// Positions the needle by the relative power gap: (opponent − player) / player is divided
        /// by 0.30 and clamped to [-1, 1], so a gap of 30% or more pins the needle to an edge. With
        /// a player power of 1000 and an opponent power of 1150, the ratio is 0.15, scaled to 0.5,
        /// and in a 400-wide container the needle x is 200 × 0.5 = 100. An opponent power of 850
        /// gives −100.
        /// </summary>
        protected virtual void UpdateBattleDifficultyGauge()
        {
            
            playerTeamPower = CalculatePlayerTeamPower();
            int opponentTeamPower = CalculateOpponentTeamPower();

            if (battleController.memberToAttack != null)
            {
                // The opponent's power is also stored on the attack target, where the funnel
                // tracking calls read it.
                battleController.memberToAttack.teamPower = opponentTeamPower;
            }
            
            int powerDiff = opponentTeamPower - playerTeamPower;
            float anchoredPosX = (float) powerDiff / (float) playerTeamPower;
            anchoredPosX /= 0.30f;
            anchoredPosX = Mathf.Clamp(anchoredPosX, -1, 1);
            RectTransform gaugeContainer = panelView.GetView<DraneDexRectView>("difficultyGaugeContainer").rectTransform;
            RectTransform gaugeNiddle = panelView.GetView<DraneDexRectView>("difficultyGaugeNiddle").rectTransform;

            // Half the container width times the clamped ratio, so the needle x ranges from minus
            // half the width to plus half the width.
            float finalNiddlePosX = gaugeContainer.GetWidth() / 2 * anchoredPosX;

            gaugeNiddle.SetX(finalNiddlePosX);
        }

        /// <summary>
        /// Acts only when the battle is in the connection-lost state, and then leaves to camp
        /// through GotoCamp.
        /// </summary>
        protected virtual void ConnectionManagerOnOnConnectionFound()
        {
            if (battleController.GetBattleState().Equals(BattleController.BattleState.CONNECTION_LOST))
            {
                battleController.Cleanup();
                GotoCamp();
            }
        }

        /// <summary>
        /// Undoes OnAppear. Both event subscriptions are removed first so no callback reaches the
        /// stacks being torn down. The mana stack counts are then zeroed, both reserve lists and
        /// all four UI objects are cleared, and the stacks are destroyed; the expedition rows are
        /// cleared here but not destroyed.
        /// </summary>
        public override void OnDisappear()
        {
            // Remove Connection Manager listener
            ConnectionManager.OnConnectionFound -= ConnectionManagerOnOnConnectionFound;
            
            battleController.OnUseReserveEvent -= HandleOnUseReserveEvent;
            endBattle = false;
            UIDataContext.instance.SetValue("game.ui.battle.manaStacks.player", 0);
            UIDataContext.instance.SetValue("game.ui.battle.manaStacks.opponent", 0);
            battleController.ClearPlayerReserves();
            battleController.ClearEnemyReserves();
            playerStack.Clear();
            enemyStack.Clear();
            playerExpeditionItems.Clear();
            enemyExpeditionItems.Clear();
            
            DestroyReserveStacks();
        }

        /// <summary>
        /// Called both from CheckBattleEnd at round end and from OnDisappear.
        /// </summary>
        protected virtual void DestroyReserveStacks()
        {
            // Destroy UI Stacks on Battle Cleanup
            if (playerStack != null)
            {
                GameObject.Destroy(playerStack.gameObject);
            }
            if (enemyStack != null)
            {
                GameObject.Destroy(enemyStack.gameObject);
            }
        }

        /// <summary>
        /// A battle needs at least one occupied player slot; reserves alone are not enough.
        /// </summary>
        protected virtual bool CanBattle()
        {
            return battleController.GetNumSlotsOccupied(BattleSide.PLAYER) > 0;
        }

        /// <summary>
        /// Assigns a hero to a player slot only when the occupied count is under
        /// maxAssignedAttackHeroes and a free slot exists. It then refreshes everything that
        /// depends on the lineup: selection marks, deployed text, hero picker, battle button, slot
        /// highlights and gauge. A hero that does not fit is ignored here, and callers send it to
        /// the reserve stack instead.
        /// </summary>
        protected virtual void DeployHero(long uniqueId)
        {
            if (battleController.GetNumSlotsOccupied(BattleSide.PLAYER) < dataProvider.GetGameConfig().maxAssignedAttackHeroes &&
                battleController.GetNumFreeSlots(BattleSide.PLAYER) > 0)
            {
                battleController.AssignHeroToSlot(uniqueId, BattleSide.PLAYER);
                UpdateUnitSelection();
                UpdateDeployedText();
                UpdateHeroAssignment();
                SetBattleButtonInteractable(CanBattle());
                UpdateSlotsStates();
                UpdateBattleDifficultyGauge();
                // The tutorial is notified only when a deploy succeeds.
                TutorialSystem.Notify("add_hero");
                numDeployed++;
                UpdateNumDeployedText();
            }
        }

        /// <summary>
        /// Shows numDeployed over the cached maximum under ui.battle.deployCount; for example, 2
        /// deployed with a maximum of 3 gives "2/3".
        /// </summary>
        protected virtual void UpdateNumDeployedText()
        {
            UIDataContext.instance.SetValue("ui.battle.deployCount", numDeployed + "/" + gameConfig.maxAssignedAttackHeroes);
        }

        /// <summary>
        /// Runs the same lineup refreshes as DeployHero after taking the hero out of its player
        /// slot.
        /// </summary>
        public virtual void RemoveHero(long uniqueId)
        {
            battleController.RemoveHeroFromSlot(uniqueId, BattleSide.PLAYER);
            UpdateUnitSelection();
            UpdateDeployedText();
            UpdateHeroAssignment();
            SetBattleButtonInteractable(CanBattle());
            UpdateSlotsStates();
            UpdateBattleDifficultyGauge();
        }

        /// <summary>
        /// Marks each hero selection item as selected when its hero is in a player slot or in the
        /// player's reserve.
        /// </summary>
        protected virtual void UpdateUnitSelection()
        {
            Transform selectContent = panelView.GetView<DraneDexRectView>("heroSelectionContent").transform;
            ListItemComponentBinding[] components = selectContent.GetComponentsInChildren<ListItemComponentBinding>();
            for(var i = 0; i < components.Length; i++)
            {
                ListItemComponentBinding listItem = components[i];

                Entity hero = UIDataContext.instance.GetValue<Entity>(
                    listItem.ContextPath + ".entity");

                string contextPath = listItem.ContextPath + ".selected";

                bool found = battleController.GetAllAssignedHeros(BattleSide.PLAYER).Find(
                                 hc => hero.hasGameObject && hc.UniqueId == hero.gameObject.uniqueId) !=
                             null;
                
                bool inReserve = battleController.GetHeroInReserve(hero.gameObject.uniqueId);
                
                UIDataContext.instance.SetValue(contextPath, found || inReserve);
            }
        }

        /// <summary>
        /// Refreshes each active skill card under the given view from its hero controller. Cards
        /// without a context path or hero are skipped, and cards whose hero is dead or whose skill
        /// id no longer resolves are hidden. The remaining cards get their health fraction,
        /// readiness, mana cost, trigger and target flags, level and star level written under their
        /// context path.
        /// </summary>
        protected virtual void UpdateSkillCardForView(string viewId)
        {
            Transform skillContent = panelView.GetView<DraneDexRectView>(viewId).transform;
            // The false argument limits the search to active children, so cards hidden on an
            // earlier call are not visited again.
            ListItemComponentBinding[] components = skillContent.GetComponentsInChildren<ListItemComponentBinding>(false);
            for (var i = 0; i < components.Length; i++)
            {
                ListItemComponentBinding listItem = components[i];
                
                if (string.IsNullOrEmpty(listItem.ContextPath)) continue;
                
                HeroController heroController = UIDataContext.instance.GetValue<HeroController>(
                    listItem.ContextPath + ".heroController");
                if (heroController == null || heroController.HeroEntity == null) continue;

                // Past this check heroIsDead is false, so the !heroIsDead terms below always hold.
                bool heroIsDead = heroController.HeroState == "BattleHeroDead";
                if (heroIsDead)
                {
                    listItem.gameObject.SetActive(false);
                    continue;
                }

                string skillId = UIDataContext.instance.GetValue<string>(
                    listItem.ContextPath + ".skillId");
                Skill skill = heroController.GetSkillById(skillId);
                if (string.IsNullOrEmpty(skillId) || skill == null)
                {
                    listItem.gameObject.SetActive(false);
                    continue;
                }

                // cachedCanTrigger is this call's full condition, and realCanTrigger is the
                // canTrigger value stored on the previous call. A false-to-true change plays the
                // ready sound once. The stored value leaves out battleController.CanTriggerSkill,
                // so a change in that battle-wide condition alone plays no sound.
                bool cachedCanTrigger = heroController.HeroEntity.state.stateMachine.currentState.CanTriggerSkill() &&
                                        !heroIsDead &&
                                        heroController.BattleSide == BattleSide.PLAYER &&
                                        battleController.CanTriggerSkill();
                bool realCanTrigger = UIDataContext.instance.GetValue<bool>(listItem.ContextPath + ".canTrigger");
                if (!realCanTrigger && cachedCanTrigger)
                {
                    // Just Became Ready
                    // Play audio notification
                    actionController.HandleAction(gameConfig.battleSkillReadyAudioAction);
                }

                // Notifies the tutorial on every call while the skill is both triggerable and
                // affordable, not only on the change.
                if (cachedCanTrigger && heroController.HasEnoughManaToTriggerSkill(skillId) && !heroIsDead)
                {
                    TutorialSystem.Notify("hero_ability_ready");
                }

                UIDataContext.instance.SetValue(listItem.ContextPath + ".hp", heroController.GetHealth() / heroController.MaxHealth);
                UIDataContext.instance.SetValue(listItem.ContextPath + ".ready", heroController.HasEnoughManaToTriggerSkill(skillId) && !heroIsDead && battleController.CanTriggerSkill());
                UIDataContext.instance.SetValue(listItem.ContextPath + ".manaCost", skill.GetManaCost());
                UIDataContext.instance.SetValue(listItem.ContextPath + ".isDead", heroIsDead);
                UIDataContext.instance.SetValue(listItem.ContextPath + ".canTrigger", heroController.HeroEntity.state.stateMachine.currentState.CanTriggerSkill() && !heroIsDead && heroController.BattleSide == BattleSide.PLAYER);
                UIDataContext.instance.SetValue(listItem.ContextPath + ".isBlocked", !battleController.CanTriggerSkill());
                // isTarget marks a hero whose target slot has slot number 0.
                UIDataContext.instance.SetValue(listItem.ContextPath + ".isTarget", heroController.TargetSlot != null && heroController.TargetSlot.slotNum == 0 && !heroIsDead);
                // The level is derived from accumulated experience through the provider's level
                // data.
                UIDataContext.instance.SetValue(listItem.ContextPath + ".level", dataProvider.GetHeroLevelData(heroController.heroStats.experience).level);
                UIDataContext.instance.SetValue(listItem.ContextPath + ".starLevel", heroController.heroStats.starLevel);
            }
        }

        /// <summary>
        /// Publishes each side's mana as a fraction of maxBattleMana and as a whole number. With a
        /// maximum of 10 and a mana of 7.5, the bar gets 0.75 and both count keys get 7, because
        /// the int cast truncates.
        /// </summary>
        protected virtual void UpdateBattleMana()
        {
            int maxMana = dataProvider.GetGameConfig().maxBattleMana;
            float playerManaPercentage = battleController.playerBattleMana / (float)maxMana;
            UIDataContext.instance.SetValue("game.ui.battle.manaPercentage.player", playerManaPercentage);
            UIDataContext.instance.SetValue("game.ui.battle.manaAmount.player", (int)battleController.playerBattleMana);
            UIDataContext.instance.SetValue("game.ui.battle.manaStacks.player", (int)battleController.playerBattleMana);

            float opponentManaPercentage = battleController.opponentBattleMana / (float)maxMana;
            UIDataContext.instance.SetValue("game.ui.battle.manaPercentage.opponent", opponentManaPercentage);
            UIDataContext.instance.SetValue("game.ui.battle.manaAmount.opponent", (int)battleController.opponentBattleMana);
            UIDataContext.instance.SetValue("game.ui.battle.manaStacks.opponent", (int)battleController.opponentBattleMana);
        }

        /// <summary>
        /// Builds the hero picker list under game.ui.battle.heroAssigment_item.N, showing one
        /// entity per hero type: the first camp hero of each type is kept and later ones of that
        /// type are dropped. For each kept hero it writes the image, a level label, the entity and
        /// whether the hero is in a player slot, then publishes a list built from the item prefix
        /// and the count.
        /// </summary>
        protected virtual void UpdateHeroAssignment()
        {
            // Create faux (distinct) lists to show
            List<Entity> displayHeroes = new List<Entity>();
            List<Entity> heroes = MergeKingdomHelpers.GetAllHeroInCamp(dataProvider, worldController);
            foreach (Entity entity in heroes)
            {
                // Searches a distinct hero.
                bool found = displayHeroes.Find(e => e.hasGameObject && e.gameObject.type == entity.gameObject.type) != null;
                if (!found)
                {
                    displayHeroes.Add(entity);
                }
            }
            

            // Setup assigned hero bind properties
            var offset = 0;
            foreach (Entity displayHero in displayHeroes)
            {
                // Entities without a game object are skipped without using an index, so the item
                // indices stay contiguous.
                if (displayHero == null || !displayHero.hasGameObject) continue;
                
                ObjectDataVO heroData = dataProvider.GetObject(displayHero.gameObject.id);
                string imagePath = "game.ui.battle.heroAssigment_item."+offset+".imagePath";
                string level = "game.ui.battle.heroAssigment_item."+offset+".level";
                string entity = "game.ui.battle.heroAssigment_item."+offset+".entity";
                string selected = "game.ui.battle.heroAssigment_item."+offset+".selected";
                
                UIDataContext.instance.SetValue(imagePath, heroData.imagePath);
                // The level label comes from the static object data, not from the hero's own level
                // component.
                UIDataContext.instance.SetValue(level, string.Format("Level {0}", heroData.level));
                UIDataContext.instance.SetValue(entity, displayHero);

                bool found = battleController.GetAllAssignedHeros(BattleSide.PLAYER).Find(
                                 hc => hc.UniqueId == displayHero.gameObject.uniqueId) !=
                             null;
                UIDataContext.instance.SetValue(selected, found);
                
                ++offset;
            }
            string listString = UIDataContext.BuildCommaSeparatedList("game.ui.battle.heroAssigment_item", offset);
            UIDataContext.instance.SetValue("game.ui.battle.heroAssigment", listString);
        }

        /// <summary>
        /// Flattens the skills of each assigned hero on a side into one list under
        /// listComponentPath.item.N, with indices continuing across heroes. For example, two heroes
        /// each with a base attack and one other skill produce items 0 and 1 and a count of 2. Each
        /// item starts as not ready and not triggerable, and it stores the hero controller that
        /// UpdateSkillCardForView and the skill button read back.
        /// </summary>
        protected virtual void PopulateHeroSkills(string listComponentPath, BattleSide battleSide)
        {
            var offset = 0;
            List<HeroController> heroes = battleController.GetAllAssignedHeros(battleSide);
            foreach (HeroController heroController in heroes)
            {
                ObjectDataVO objectData = dataProvider.GetObject(heroController.HeroEntity.gameObject.id);
                CombatData combatData = dataProvider.GetCombatData(heroController.HeroEntity.gameObject.id);
                foreach (string skId in combatData.skill)
                {
                    HeroSkillData skillData = dataProvider.GetHeroSkillData(skId);
                    
                    if (skillData != null)
                    {
                        // Base attacks and skill ids with no skill data get no card and take no
                        // index.
                        if (skillData.isBaseAttack) continue;
                        
                        string imagePath = listComponentPath+".item."+offset+".imagePath";
                        string mana = listComponentPath+".item."+offset+".mana";
                        string ready = listComponentPath+".item."+offset+".ready";
                        string entity = listComponentPath+".item."+offset+".entity";
                        string skillId = listComponentPath+".item."+offset+".skillId";
                        string canTrigger  = listComponentPath+".item."+offset+".canTrigger";
                        string isTarget  = listComponentPath+".item."+offset+".isTarget";
                        string heroControllerPath = listComponentPath+".item."+offset+".heroController";

                        UIDataContext.instance.SetValue(imagePath, objectData.imagePath);
                        UIDataContext.instance.SetValue(mana, 0.0f);
                        UIDataContext.instance.SetValue(ready, false, true);
                        UIDataContext.instance.SetValue(entity, heroController.HeroEntity);
                        UIDataContext.instance.SetValue(skillId, skillData.id);
                        UIDataContext.instance.SetValue(canTrigger, false, true);
                        UIDataContext.instance.SetValue(isTarget, false, true);
                        UIDataContext.instance.SetValue(heroControllerPath, heroController);
                        ++offset;
                    }
                }
            }
            string listString = UIDataContext.BuildCommaSeparatedList(listComponentPath+".item", offset);
            UIDataContext.instance.SetValue(listComponentPath, listString, true);
        }

        protected virtual void CheckBattleEnd()
        {
            // On round end, the battle UI shuts down once, guarded by endBattle. The winner is
            // read immediately, and the result sound, the switch to the battle_reward state, the
            // reward panel and the controller cleanup follow 3 s later.
            if (battleController.GetBattleState().Equals(BattleController.BattleState.ROUND_END))
            {
                if (!endBattle)
                {
                    DisableAssignedHeroSkills();
                    SetActiveManaBar(false);
                    // The reserve stacks are destroyed at once, without waiting for OnDisappear.
                    DestroyReserveStacks();
                    endBattle = true;
                    
                    BattleSide winner = battleController.GetWinner();
                    
                    MergeKingdomUtils.DelayedCall(3.0f, () =>
                    {
                        bool isPlayerWin = (winner == BattleSide.PLAYER);
                        // Play win / loss audio notif
                        actionController.HandleAction(
                            isPlayerWin ? gameConfig.battleVictoryAudioAction : gameConfig.battleDefeatAudioAction);
                        
                        draneDex.ChangeState("battle_reward");
                        battleRewardPanelController.ShowBattleResult(isPlayerWin);
                        battleController.Cleanup();
                    });
                    
                }
            }
            else if (battleController.GetBattleState().Equals(BattleController.BattleState.CONNECTION_LOST))
            {
                // A lost connection only freezes the battle UI; leaving is handled by
                // ConnectionManagerOnOnConnectionFound when the connection returns.
                if (!endBattle)
                {
                    DisableAssignedHeroSkills();
                    SetActiveManaBar(false);
                    endBattle = true;
                }
            }
        }

        /// <summary>
        /// The base handler takes no action on taps; both tap methods return false for any input.
        /// </summary>
        public virtual bool TapDown(Vector2 touchPos, Entity tapped)
        {
            return false;
        }

        public virtual bool TapUp(Vector2 touchPos, Entity tapped)
        {
            return false;
        }

        /// <summary>
        /// Shows currentBattleTime rounded to a whole number, so 12.6 becomes "13", and shows an
        /// empty string when the time is not positive or no battle state is set. The "#" format
        /// also yields an empty string for positive values that round to 0.
        /// </summary>
        protected virtual void UpdateBattleTimer()
        {
            UIDataContext.instance.SetValue("game.ui.battle.time",
                battleController.currentBattleTime > 0 &&
                battleController.GetBattleState() != BattleController.BattleState.NONE
                    ? battleController.currentBattleTime.ToString("#")
                    : string.Empty);
        }

        /// <summary>
        /// Gives each player slot its pre-battle state: the first empty player slot in allSlots
        /// order is POSITION_ON, occupied slots are FULL and the other empty slots are EMPTY. With
        /// four slots of which the first two are filled, the states are FULL, FULL, POSITION_ON and
        /// EMPTY.
        /// </summary>
        protected virtual void UpdateSlotsStates()
        {
            List<BattleSlot> playerSlots = battleController.allSlots.FindAll(s => s.battleSide == BattleSide.PLAYER);
            BattleSlot nextSlot = battleController.allSlots.Find(s => s.battleSide == BattleSide.PLAYER && s.occupant == null);
            foreach (BattleSlot battleSlot in playerSlots)
            {
                BattleSlotState state = BattleSlotState.EMPTY;
                if (battleSlot == nextSlot)
                {
                    state = BattleSlotState.POSITION_ON;
                }
                else if (battleSlot.occupant != null)
                {
                    state = BattleSlotState.FULL;
                }
                
                battleSlot.SetState(state);
            }
        }

        /// <summary>
        /// Switches every player slot to BATTLE, replacing the pre-battle highlights that
        /// UpdateSlotsStates set.
        /// </summary>
        protected virtual void SetSlotToBattleState()
        {
            List<BattleSlot> playerSlots = battleController.allSlots.FindAll(s => s.battleSide == BattleSide.PLAYER);

            foreach (BattleSlot battleSlot in playerSlots)
            {
                battleSlot.SetState(BattleSlotState.BATTLE);
            }
        }
    }
}
