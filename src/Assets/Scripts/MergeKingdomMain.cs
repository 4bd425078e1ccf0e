/*
 * Starts up the game in a Unity coroutine: it registers services in the ServiceLocator, waits
 * until the player's saved data has loaded, then builds the controllers and links those that need
 * each other. Next it registers gesture handlers and groups the Entitas systems into sets named
 * "camp", "region_map" and "battle_system", which are handed to SystemsAdapter with camp as the
 * current set. Update runs the current set and the connection manager every frame and ticks the
 * panel controllers that are not systems. Pausing or quitting the application saves player data
 * and game time.
 */
using System.Collections;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GDPR;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.User;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.Pathfinding;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.States;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using com.adjust.sdk;
using Entitas;
using Game.Scripts.Controllers.UI.HeroQuest;
using UnityEngine;

/// <summary>
/// Stays attached to a scene object for the whole session; only the controllers that Update or the
/// pause and quit handlers need are kept as fields, and all the others are locals of Start.
/// </summary>
public class MergeKingdomMain : MonoBehaviour
{
    /// <summary>
    /// Set in Start before the first yield, so it is already assigned while the data load is still
    /// running and Update is being called.
    /// </summary>
    private PersistenceManager persistenceManager;
    private WorldController worldController;
    private ConnectionManager connectionManager;
    /// <summary>
    /// These panel fields are all assigned after the load loop, so they stay null for every frame
    /// in which Start is still waiting.
    /// </summary>
    private CraftingPanelController craftingPanelController;
    private ShopPanelController shopPanelController;
    private StarterPackPanelController starterPackPanelController;
    private HeroQuestPanelController heroQuestPanelController;
    private BattleUIPanelController battleUIPanelController;
    private DungeonBattleUIPanelController dungeonBattleUIPanelController;

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so Update starts being called while this
    /// method waits in the load loop; after that loop there is no further yield, so everything
    /// below it finishes within a single frame.
    /// </summary>
    IEnumerator Start()
    {
        ServiceLocator services = ServiceLocator.Instance;
        // Pools are set up before any service or controller is created.
        Pools.sharedInstance.SetAllPools();
        services.AddService<IAnalyticsService>(new AnalyticsService(new AdjustAnalyticsAdapter()));
        services.AddService<IABTestService>(new ABTestService());
        services.AddService<IPersistencyService>(new PersistencyService());
        services.AddService<IUserService>(new UserService());
        services.AddService(new IsoTransform());
        persistenceManager = new PersistenceManager();
        services.AddService(persistenceManager);
        services.AddService(new DataProvider());
        services.AddService(new AudioService());
        services.AddService(new TiledDataManager());
        services.AddService<IGameBackendService>(new GameBackendService());
        // StoreProvider is built from the store currency data read through DataProvider, so
        // DataProvider has to be registered first.
        services.AddService(new StoreProvider(services.GetService<DataProvider>().GetData<StoreItemDataRoot>(DataProvider.STORE_CURRENCY_ITEM).root));
        services.AddService<IGDPRClientService>(new GDPRClientService());
        ContextManager.Inst.RegisterContext(UIDataContext.instance);
        DraneDex draneDex = new DraneDex("dranedex_game_config");
        services.AddService(draneDex);
        // Registered now, but the factory only gets its collaborators through Initialize once the
        // controllers exist.
        ObjectFactory objectFactory = new ObjectFactory();
        services.AddService(objectFactory);
        // Created and registered before the load wait, because Update calls
        // connectionManager.Execute on every frame, including the frames spent waiting.
        connectionManager = new ConnectionManager();
        services.AddService(connectionManager);
        new VersionManager().Init();
        EconomyTracker.Initialize();
        TrackerPayload.Initialize();
        TutorialTracker.Initialize();
        MultiplayerTracker.Initialize();

        // Starts loading the player, then yields one frame at a time until the load reports
        // complete; every controller below is built only after the data is available.
        persistenceManager.SetupPlayer();
        while (!persistenceManager.IsDataLoadComplete())
            yield return null;

        // FindObjectOfType returns the first active CameraContainerController in the loaded
        // scenes, or null if there is none; the same instance is shared with the pinch, dragging,
        // shop and other controllers below.
        CameraContainerController cameraContainerController = FindObjectOfType<CameraContainerController>();
        GridController gridController = new GridController();
        worldController = new WorldController(gridController);
        ContextUIController contextUIController = new ContextUIController();
        GridRenderController gridRenderController = new GridRenderController(gridController, contextUIController, worldController);
        ObjectUITweenController objectUITweenController = new ObjectUITweenController();
        MissionController missionController = new MissionController(objectUITweenController);
        HealController healController = new HealController(gridController, gridRenderController, worldController, missionController, persistenceManager);
        ContainerStateController containerStateController = new ContainerStateController(gridRenderController, gridController);
        ActionController actionController = new ActionController(worldController, gridController, healController, missionController, containerStateController, persistenceManager, gridRenderController, objectUITweenController);
        // ActionController needed gridRenderController and missionController in its constructor,
        // so the reverse links are assigned afterwards as fields to close these circular
        // references.
        gridRenderController.actionController = actionController;
        missionController.actionController = actionController;
        missionController.worldController = worldController;
        HarvestController harvestController = new HarvestController(worldController, actionController, contextUIController, missionController);
        QuestController questController = new QuestController(contextUIController, actionController, worldController, persistenceManager);
        // Called only once every collaborator it takes has been constructed.
        objectFactory.Initialize(gridController, persistenceManager, actionController, harvestController, worldController, questController, contextUIController, containerStateController);
        GestureController gestureController = new GestureController(worldController);
        PinchController pinchController = new PinchController(cameraContainerController);
        VersionUpdateActionController versionUpdateActionController = new VersionUpdateActionController(actionController);
        MergeController mergeController = new MergeController(actionController, persistenceManager, worldController, missionController, gridRenderController);
        HighlightController highlightController = new HighlightController(gridRenderController, worldController, gridController);
        GameController gameController = new GameController(worldController, mergeController, persistenceManager, gridRenderController, highlightController);
        MergePreviewController mergePreviewController = new MergePreviewController(worldController, mergeController, gridRenderController);
        FootprintEffectController footprintEffectController = new FootprintEffectController(gridController, gridRenderController);
        // HealController was created before ActionController, which itself takes healController,
        // so the action controller is handed back to it here.
        healController.actionController = actionController;
        CloudController cloudController = new CloudController(contextUIController, gridController);
        SessionTracker.Initialize(gridController, cloudController);
        TowerHealController towerHealController = new TowerHealController(worldController, actionController, persistenceManager);
        // Runs the game setup as a separate coroutine and passes
        // towerHealController.LoadDamagedTowers as its first callback; Start continues straight on
        // without waiting for it.
        StartCoroutine(connectionManager.SetupGame(towerHealController.LoadDamagedTowers, null));
        KnightHealController knightHealController = new KnightHealController(contextUIController);
        TimedActionController timedActionController = new TimedActionController(actionController);
        UnlockTimedChestContextUIController unlockTimedChestContextUIController = new UnlockTimedChestContextUIController(contextUIController);
        UnlockChestContextUIController unlockChestContextUIController = new UnlockChestContextUIController(contextUIController, actionController, unlockTimedChestContextUIController);
        SpeedUpContextUIController speedUpContextUIController = new SpeedUpContextUIController(contextUIController);
        GemChest30DayController gemChest30DayController = new GemChest30DayController(actionController, contextUIController);
        FeatherSpawnSystem featherSpawnSystem = new FeatherSpawnSystem(actionController);
        PathFinderController pathFinderController = new PathFinderController(gridController);
        ObjectRecipeController objectRecipeController = new ObjectRecipeController(actionController, contextUIController, cameraContainerController, worldController, gridController, persistenceManager);
        BattleFXController battleFXController = new BattleFXController();
        BattleController battleController = new BattleController(worldController, actionController, battleFXController, contextUIController);
        BattleRemoteController battleRemoteController = new BattleRemoteController(persistenceManager);
        // The standard and dungeon AI controllers both drive the same BattleController on the
        // ENEMY side.
        BattleAIController battleAIController = new BattleAIController(battleController, BattleSide.ENEMY);
        DungeonBattleAIController dungeonBattleAIController = new DungeonBattleAIController(battleController, BattleSide.ENEMY);

        draneDex.Instantiate(transform, false);
        TopBarController topBarController = new TopBarController(persistenceManager);
        SelectionPopupController selectionPopupController = new SelectionPopupController();
        VialOfKnowledgeController vialOfKnowledgeController = new VialOfKnowledgeController(actionController, worldController, objectUITweenController);
        // The vial controller needs actionController, so it is built late and injected into the
        // factory and the heal controller, which were created earlier.
        objectFactory.vialOfKnowledgeController = vialOfKnowledgeController;
        healController.vialOfKnowledgeController = vialOfKnowledgeController;
        // The new object is not stored here, so it stays reachable only through references its own
        // constructor hands out; the other bare new statements below work the same way.
        new KeepFootprintExplanationPanelController();
        new RefillHarvesterActionPopupController(actionController);
        new WorkerExplanationPanelController();
        TokenPanelController tokenPanelController = new TokenPanelController();
        DiscoveryJournalHUDController discoveryJournalHUDController = new DiscoveryJournalHUDController();
        DiscoveryJournalSummaryPanelController discoveryJournalSummaryPanelController = new DiscoveryJournalSummaryPanelController();
        new DiscoveryJournalObjectDetailsPanelController();
        new DiscoverPanelController();
        new DiscoveryJournalChainPanelController(discoveryJournalHUDController, discoveryJournalSummaryPanelController, vialOfKnowledgeController);
        TotalPowerIndicatorHUDController totalPowerIndicatorHUDController = new TotalPowerIndicatorHUDController();
        new TeamSelectionPanelController();
        CraftingSlotManageController craftingSlotManageController = new CraftingSlotManageController();
        CraftingSlotCancelController craftingSlotCancelController = new CraftingSlotCancelController();
        CraftingBuyResourcesController craftingBuyResourcesController = new CraftingBuyResourcesController();
        craftingPanelController = new CraftingPanelController(persistenceManager, worldController, craftingSlotManageController, craftingSlotCancelController, craftingBuyResourcesController, actionController);
        // This panel needs an explicit Initialize call right after construction, unlike the other
        // panels built here.
        new ShopCurrencyPanelController(worldController, cameraContainerController, actionController).Initialize();
        new ShopHUDController();
        shopPanelController = new ShopPanelController(worldController, actionController, cameraContainerController, persistenceManager);
        starterPackPanelController = new StarterPackPanelController(worldController, actionController, persistenceManager);
        DupeController dupeController = new DupeController(contextUIController);
        DupePopupController dupePopupController = new DupePopupController(actionController);
        new QuestPanelController(contextUIController, missionController, actionController);
        MissionHUDController missionHUDController = new MissionHUDController(missionController);
        new MissionDetailsPopupController(missionController, missionHUDController);
        new GenericPanelPopupController();
        HeroQuestContextController heroQuestContextController = new HeroQuestContextController(worldController, contextUIController);
        heroQuestPanelController = new HeroQuestPanelController(worldController, actionController, shopPanelController);
        GearEquipController gearEquipController = new GearEquipController(worldController, contextUIController, actionController, cameraContainerController, persistenceManager, totalPowerIndicatorHUDController);
        // The crafting panel reference is assigned after construction instead of being passed to
        // the constructor.
        gearEquipController.craftingPanelController = craftingPanelController;
        new HeroCardPanelController(persistenceManager, actionController, worldController, craftingPanelController, totalPowerIndicatorHUDController);
        CastlePowerHUDController castlePowerHUDController = new CastlePowerHUDController(persistenceManager, missionController);
        // The starter pack panel is passed to the castle power HUD as a field after construction.
        castlePowerHUDController.starterPackPanelController = starterPackPanelController;
        ExperienceItemDropController experienceItemDropController = new ExperienceItemDropController(contextUIController, worldController, persistenceManager, totalPowerIndicatorHUDController);
        GearDetailsController gearDetailsController = new GearDetailsController(contextUIController);
        HeroPedestalContextController heroPedestalContextController = new HeroPedestalContextController(contextUIController);
        HACK_heroStoneController hackHeroStoneController = new HACK_heroStoneController();
        DefenceValueHUDController defenceValueHUDController = new DefenceValueHUDController();
        ExpeditionBuildingFootprintController expeditionBuildingFootprintController = new ExpeditionBuildingFootprintController(worldController, gridController);
        ExpeditionBuildingUpgradeController expeditionBuildingUpgradeController = new ExpeditionBuildingUpgradeController(worldController, actionController, contextUIController, cameraContainerController, gridRenderController, expeditionBuildingFootprintController);
        ExpeditionItemContextController expeditionItemContextController = new ExpeditionItemContextController(contextUIController);
        new HeroDiscoveryPanelController();
        new PedestalExplanationPanelController();
        new GearExplanationPanelController();
        new ExpeditionBuildingExplanationPanelController();
        BattleRewardPanelController battleRewardPanelController = new BattleRewardPanelController(actionController, battleController, battleRemoteController, persistenceManager, topBarController);
        battleUIPanelController = new BattleUIPanelController(worldController, battleController, battleRewardPanelController, battleAIController, actionController, persistenceManager, battleAIController);
        DungeonCampaignPanelController dungeonCampaignPanelController = new DungeonCampaignPanelController(battleController);
        DungeonCampaignRewardPanelController dungeonCampaignRewardPanelController = new DungeonCampaignRewardPanelController(actionController, worldController, battleRemoteController, dungeonCampaignPanelController);
        dungeonBattleUIPanelController = new DungeonBattleUIPanelController(worldController, battleController, battleRewardPanelController, dungeonBattleAIController, actionController, persistenceManager, dungeonCampaignRewardPanelController, battleRemoteController);
        DungeonCampaignDailyRewardController dungeonCampaignDailyRewardController = new DungeonCampaignDailyRewardController(worldController, contextUIController, actionController);
        DungeonCampaignDailyRewardPanel dungeonCampaignDailyRewardPanel = new DungeonCampaignDailyRewardPanel();
        DungeonCampaignLevelRewardPanel dungeonCampaignLevelRewardPanel = new DungeonCampaignLevelRewardPanel();
        new TeamCombatLogPanelController();
        RegionMapSlotController regionMapSlotController = new RegionMapSlotController(worldController, persistenceManager, contextUIController);
        FindOpponentDialogController findOpponentDialogController = new FindOpponentDialogController(battleController);
        // Takes references to the many controllers that tutorial steps act on, so it can only be
        // built once all of them exist; TutorialSystem is then initialized with the tutorial
        // config and this handler.
        MKTutorialActionHandler tutorialActionHandler = new MKTutorialActionHandler(persistenceManager, gridController, worldController, harvestController, featherSpawnSystem, gestureController, healController, actionController, objectRecipeController, regionMapSlotController, selectionPopupController, findOpponentDialogController, battleRewardPanelController, battleAIController, craftingPanelController, dungeonCampaignPanelController, shopPanelController);
        TutorialSystem.Initialize(services.GetService<DataProvider>().GetData<TutorialConfig>(DataProvider.TUTORIAL_CONFIG), tutorialActionHandler);
        new KingdomNamePopupController(persistenceManager);
        new SettingsPopupController();
        new AskForReviewController();
        new ResetGamePanelController();
        new DebugController(worldController, actionController, gridRenderController, cloudController, featherSpawnSystem, objectRecipeController, persistenceManager, mergeController);
        SROptions.Init_Gameplay(gridController, gridRenderController, actionController, featherSpawnSystem, cloudController, missionController, worldController, mergeController, objectRecipeController, persistenceManager, battleController, healController);
        new MapSwitchHUDController(cameraContainerController, persistenceManager);
        new RankPanelController(persistenceManager);
        new OnEnterRankPanelController(persistenceManager, actionController);
        new LeaderboardPanelController();
        new InboxPanelController(persistenceManager);
        new ChatController(persistenceManager);
        new TournamentEndPanelController(actionController);
        new UpdateVersionPopupController();

        // Tap, drag, double-tap and pinch handlers go into separate lists, and one controller can
        // sit in several of them: selectionPopupController is added for tap, drag and double tap,
        // while pinchController is only a pinch handler.
        gestureController.AddTapHandler(cloudController);
        gestureController.AddTapHandler(selectionPopupController);
        gestureController.AddTapHandler(actionController);
        gestureController.AddTapHandler(healController);
        gestureController.AddTapHandler(harvestController);
        gestureController.AddTapHandler(questController);
        gestureController.AddTapHandler(gameController);
        gestureController.AddTapHandler(unlockTimedChestContextUIController);
        gestureController.AddTapHandler(unlockChestContextUIController);
        gestureController.AddTapHandler(speedUpContextUIController);
        gestureController.AddTapHandler(gemChest30DayController);
        gestureController.AddTapHandler(objectRecipeController);
        gestureController.AddTapHandler(dupeController);
        gestureController.AddTapHandler(heroQuestContextController);
        gestureController.AddTapHandler(gearEquipController);
        gestureController.AddTapHandler(experienceItemDropController);
        gestureController.AddTapHandler(gearDetailsController);
        gestureController.AddTapHandler(heroPedestalContextController);
        gestureController.AddTapHandler(expeditionBuildingUpgradeController);
        gestureController.AddTapHandler(expeditionItemContextController);
        gestureController.AddTapHandler(battleUIPanelController);
        gestureController.AddTapHandler(dungeonBattleUIPanelController);
        gestureController.AddTapHandler(dungeonCampaignDailyRewardController);
        gestureController.AddDragHandler(selectionPopupController);
        gestureController.AddDragHandler(actionController);
        gestureController.AddDragHandler(healController);
        gestureController.AddDragHandler(harvestController);
        gestureController.AddDragHandler(mergePreviewController);
        gestureController.AddDragHandler(highlightController);
        gestureController.AddDragHandler(footprintEffectController);
        gestureController.AddDragHandler(objectRecipeController);
        gestureController.AddDragHandler(gearEquipController);
        gestureController.AddDragHandler(experienceItemDropController);
        gestureController.AddDragHandler(gameController);
        gestureController.AddDragHandler(unlockTimedChestContextUIController);
        gestureController.AddDragHandler(unlockChestContextUIController);
        gestureController.AddDragHandler(speedUpContextUIController);
        // DraggingController is created inline and used only as a drag handler, driving the shared
        // camera container.
        gestureController.AddDragHandler(new DraggingController(cameraContainerController));
        gestureController.AddDragHandler(gearDetailsController);
        gestureController.AddDragHandler(heroPedestalContextController);
        gestureController.AddDragHandler(expeditionBuildingFootprintController);
        gestureController.AddDragHandler(expeditionBuildingUpgradeController);
        gestureController.AddDragHandler(expeditionItemContextController);
        gestureController.AddDoubleTapHanlder(selectionPopupController);
        gestureController.AddDoubleTapHanlder(harvestController);
        gestureController.AddDoubleTapHanlder(objectRecipeController);
        gestureController.AddPinchHandler(pinchController);

        // Entitas Systems run their children in the order they were added, so this chain sets the
        // per-frame order for the camp set, e.g. gridController runs before actionController and
        // gestureController runs near the end.
        Systems systems = new Systems()
            .Add(gridController)
            .Add(objectUITweenController)
            .Add(containerStateController)
            .Add(actionController)
            .Add(mergeController)
            .Add(highlightController)
            .Add(gameController)
            .Add(footprintEffectController)
            .Add(objectRecipeController)
            .Add(healController)
            .Add(harvestController)
            .Add(heroQuestContextController)
            .Add(versionUpdateActionController)
            .Add(timedActionController)
            .Add(unlockTimedChestContextUIController)
            .Add(unlockChestContextUIController)
            .Add(speedUpContextUIController)
            .Add(gemChest30DayController)
            .Add(dupeController)
            .Add(dupePopupController)
            .Add(gridRenderController)
            .Add(cloudController)
            .Add(towerHealController)
            .Add(knightHealController)
            .Add(missionController)
            .Add(questController)
            .Add(gearEquipController)
            .Add(castlePowerHUDController)
            .Add(experienceItemDropController)
            .Add(gearDetailsController)
            .Add(heroPedestalContextController)
            .Add(hackHeroStoneController)
            .Add(defenceValueHUDController)
            .Add(expeditionBuildingFootprintController)
            .Add(expeditionBuildingUpgradeController)
            .Add(new GameBackgroundController())
            .Add(contextUIController)
            .Add(gestureController)
            .Add(pinchController)
            .Add(new TweenController())
            .Add(new StateMachineController());
        // More systems are appended to the same camp set after the main chain, so they run after
        // StateMachineController.
        systems.Add(featherSpawnSystem)
            .Add(tokenPanelController)
            .Add(pathFinderController);
        systems.Add(dungeonCampaignPanelController)
            .Add(dungeonCampaignDailyRewardController)
            .Add(dungeonCampaignDailyRewardPanel)
            .Add(dungeonCampaignLevelRewardPanel);
        // Registers the camp set under the name "camp", which SetCurrent uses below.
        SystemsAdapter.Add("camp", systems);
        // The region map set holds its own controllers; RegionMapBackgroundController takes the
        // slot controller that also belongs to this set.
        Systems regionMapSystems = new Systems()
            .Add(regionMapSlotController)
            .Add(new RegionMapBackgroundController(regionMapSlotController))
            .Add(new MembersContextUIController(contextUIController))
            .Add(new LiveEventController());
        SystemsAdapter.Add("region_map", regionMapSystems);
        // This battle set gets its own TweenController instance, separate from the one in the camp
        // set.
        Systems battleSystems = new Systems()
            .Add(battleFXController)
            .Add(battleController)
            .Add(battleAIController)
            .Add(dungeonBattleAIController)
            .Add(new TweenController());
        // Initialize runs before contextUIController and gestureController are added, so it
        // initializes only the five systems above; those two shared controllers are also members
        // of the camp set.
        battleSystems.Initialize();
        battleSystems.Add(contextUIController)
            .Add(gestureController);
        SystemsAdapter.Add("battle_system", battleSystems);
        // Makes the camp set current before SystemsAdapter is initialised, so Update executes camp
        // systems from then on.
        SystemsAdapter.SetCurrent("camp");
        SystemsAdapter.Initialise();
        // The region map set is initialized directly here, as the battle set was above.
        regionMapSystems.Initialize();
        // Stored version-update actions run only after the systems they may depend on have been
        // initialized.
        versionUpdateActionController.ExecuteStoredActions();
        draneDex.ChangeState("game");
        // The enterGame tutorial event is sent last, after every system and controller is ready.
        TutorialSystem.Notify(services.GetService<DataProvider>().GetData<TutorialEvents>(DataProvider.TUTORIAL_EVENTS).enterGame);
    }

    /// <summary>
    /// Runs on every frame, including the frames while Start is still waiting for data; the null
    /// and load-complete checks below keep panel updates from running before Start has assigned
    /// them.
    /// </summary>
    void Update()
    {
        SystemsAdapter.Execute();
        connectionManager.Execute();
        // The persistence manager is updated only once its data load is complete.
        if (persistenceManager != null && persistenceManager.IsDataLoadComplete())
            persistenceManager.Update();
        if (craftingPanelController != null)
            craftingPanelController.Update();
        // starterPackPanelController is assigned right after shopPanelController with no yield
        // between them, so checking the shop panel covers both.
        if (shopPanelController != null)
        {
            shopPanelController.Update();
            starterPackPanelController.Update();
        }
        if (heroQuestPanelController != null)
            heroQuestPanelController.Update();
        // Both battle panels are assigned in the same synchronous step, and only one of them is
        // ticked per frame: the dungeon panel when DraneDex is in the "dungeon_battle" state,
        // otherwise the regular battle panel.
        if (battleUIPanelController != null)
        {
            if (ServiceLocator.Instance.GetService<DraneDex>().currentState.state == "dungeon_battle")
                dungeonBattleUIPanelController.Update();
            else
                battleUIPanelController.Update();
        }
    }

    /// <summary>
    /// Saves only when the application is being paused (pauseStatus true); resuming does nothing.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            persistenceManager.SavePlayerData(true);
            ServiceLocator.Instance.GetService<DataProvider>().SaveGameTime();
        }
    }

    /// <summary>
    /// Uses the same save sequence as pausing: player data first, then game time.
    /// </summary>
    void OnApplicationQuit()
    {
        persistenceManager.SavePlayerData(true);
        ServiceLocator.Instance.GetService<DataProvider>().SaveGameTime();
    }
}
