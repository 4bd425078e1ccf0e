using System.Collections;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.User;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.MergeKingdom.States;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI.Controller;
using com.adjust.sdk;
using Entitas;
using UnityEngine;

public class MergeKingdomMain : MonoBehaviour
{
    private PersistenceManager persistenceManager;
    private WorldController worldController;
    private CraftingPanelController craftingPanelController;
    private StarterPackPanelController starterPackPanelController;

    IEnumerator Start()
    {
        ServiceLocator services = ServiceLocator.Instance;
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
        DraneDex draneDex = new DraneDex("dranedex_game_config");
        services.AddService(draneDex);
        ObjectFactory objectFactory = new ObjectFactory();
        services.AddService(objectFactory);
        new VersionManager().Init();
        EconomyTracker.Initialize();
        TrackerPayload.Initialize();
        TutorialTracker.Initialize();

        persistenceManager.SetupPlayer();
        while (!persistenceManager.IsDataLoadComplete())
            yield return null;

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
        gridRenderController.actionController = actionController;
        HarvestController harvestController = new HarvestController(worldController, actionController, contextUIController, missionController);
        QuestController questController = new QuestController(contextUIController, actionController, worldController, persistenceManager);
        objectFactory.Initialize(gridController, persistenceManager, actionController, harvestController, worldController, questController, contextUIController, containerStateController);
        GestureController gestureController = new GestureController(worldController);
        PinchController pinchController = new PinchController(cameraContainerController);
        VersionUpdateActionController versionUpdateActionController = new VersionUpdateActionController(actionController);
        MergeController mergeController = new MergeController(actionController, persistenceManager, worldController, missionController, gridRenderController);
        HighlightController highlightController = new HighlightController(gridRenderController, worldController, gridController);
        GameController gameController = new GameController(worldController, mergeController, persistenceManager, gridRenderController, highlightController);
        MergePreviewController mergePreviewController = new MergePreviewController(worldController, mergeController, gridRenderController);
        FootprintEffectController footprintEffectController = new FootprintEffectController(gridController, gridRenderController);

        draneDex.Instantiate(transform, false);
        new TopBarController(persistenceManager);
        SelectionPopupController selectionPopupController = new SelectionPopupController();
        objectFactory.vialOfKnowledgeController = new VialOfKnowledgeController(actionController, worldController, objectUITweenController);
        TotalPowerIndicatorHUDController totalPowerIndicatorHUDController = new TotalPowerIndicatorHUDController();
        new TeamSelectionPanelController();
        CraftingSlotManageController craftingSlotManageController = new CraftingSlotManageController();
        CraftingSlotCancelController craftingSlotCancelController = new CraftingSlotCancelController();
        CraftingBuyResourcesController craftingBuyResourcesController = new CraftingBuyResourcesController();
        craftingPanelController = new CraftingPanelController(persistenceManager, worldController, craftingSlotManageController, craftingSlotCancelController, craftingBuyResourcesController, actionController);
        starterPackPanelController = new StarterPackPanelController(worldController, actionController, persistenceManager);
        GearEquipController gearEquipController = new GearEquipController(worldController, contextUIController, actionController, cameraContainerController, persistenceManager, totalPowerIndicatorHUDController);
        gearEquipController.craftingPanelController = craftingPanelController;
        new HeroCardPanelController(persistenceManager, actionController, worldController, craftingPanelController, totalPowerIndicatorHUDController);
        CastlePowerHUDController castlePowerHUDController = new CastlePowerHUDController(persistenceManager, missionController);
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

        gestureController.AddTapHandler(selectionPopupController);
        gestureController.AddTapHandler(actionController);
        gestureController.AddTapHandler(healController);
        gestureController.AddTapHandler(harvestController);
        gestureController.AddTapHandler(questController);
        gestureController.AddTapHandler(gameController);
        gestureController.AddTapHandler(gearEquipController);
        gestureController.AddTapHandler(experienceItemDropController);
        gestureController.AddTapHandler(gearDetailsController);
        gestureController.AddTapHandler(heroPedestalContextController);
        gestureController.AddTapHandler(expeditionBuildingUpgradeController);
        gestureController.AddTapHandler(expeditionItemContextController);
        gestureController.AddDragHandler(selectionPopupController);
        gestureController.AddDragHandler(actionController);
        gestureController.AddDragHandler(healController);
        gestureController.AddDragHandler(harvestController);
        gestureController.AddDragHandler(mergePreviewController);
        gestureController.AddDragHandler(highlightController);
        gestureController.AddDragHandler(footprintEffectController);
        gestureController.AddDragHandler(gearEquipController);
        gestureController.AddDragHandler(experienceItemDropController);
        gestureController.AddDragHandler(gameController);
        gestureController.AddDragHandler(new DraggingController(cameraContainerController));
        gestureController.AddDragHandler(gearDetailsController);
        gestureController.AddDragHandler(heroPedestalContextController);
        gestureController.AddDragHandler(expeditionBuildingFootprintController);
        gestureController.AddDragHandler(expeditionBuildingUpgradeController);
        gestureController.AddDragHandler(expeditionItemContextController);
        gestureController.AddDoubleTapHanlder(selectionPopupController);
        gestureController.AddDoubleTapHanlder(harvestController);
        gestureController.AddPinchHandler(pinchController);

        Systems systems = new Systems()
            .Add(gridController)
            .Add(objectUITweenController)
            .Add(missionController)
            .Add(containerStateController)
            .Add(actionController)
            .Add(mergeController)
            .Add(highlightController)
            .Add(gameController)
            .Add(footprintEffectController)
            .Add(healController)
            .Add(harvestController)
            .Add(questController)
            .Add(versionUpdateActionController)
            .Add(gridRenderController)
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
        SystemsAdapter.Add("camp", systems);
        SystemsAdapter.SetCurrent("camp");
        SystemsAdapter.Initialise();
        versionUpdateActionController.ExecuteStoredActions();
        draneDex.ChangeState("game");
    }

    void Update()
    {
        SystemsAdapter.Execute();
        SystemsAdapter.Cleanup();
        if (craftingPanelController != null)
            craftingPanelController.Update();
        if (starterPackPanelController != null)
            starterPackPanelController.Update();
        if (persistenceManager != null && persistenceManager.IsDataLoadComplete())
            persistenceManager.Update();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
            persistenceManager.SavePlayerData(true);
    }

    void OnApplicationQuit()
    {
        persistenceManager.SavePlayerData(true);
    }
}
