/// <summary>
/// Provides one static, lazily built matcher per game component for selecting entities that hold
/// that component. On its first read, each getter asks Matcher.AllOf for a single index from
/// GameComponentIds, casts the result to the concrete Matcher, attaches the shared componentNames
/// array and caches it; later reads return the same instance. The properties are grouped by the
/// namespace of the component type rather than by index, so each index has to be read from
/// GameComponentIds, not from the position in this class. All 45 indices, 0 to 44, have exactly one
/// property.
/// </summary>
public class GameMatcher {

    /// <summary>
    /// Stays null until BattleKnight is first read; being static, one matcher serves every caller.
    /// </summary>
    static Entitas.IMatcher _matcherBattleKnight;

    /// <summary>
    /// Matches entities holding index 0, BattleKnightComponent.
    /// </summary>
    public static Entitas.IMatcher BattleKnight {
        get {
            // A null cache is the only trigger for building, so the steps below run once per
            // matcher.
            if (_matcherBattleKnight == null) {
                // AllOf with a single index needs only that one component; the cast throws
                // InvalidCastException if AllOf returns some other IMatcher type.
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.BattleKnight);
                // The matcher receives the whole name table, not one name; entry 0 of it is
                // "BattleKnight".
                matcher.componentNames = GameComponentIds.componentNames;
                // The field is written only after componentNames is set, so reads on this path
                // never get a matcher without names.
                _matcherBattleKnight = matcher;
            }
            return _matcherBattleKnight;
        }
    }

    static Entitas.IMatcher _matcherDirtyCloud;

    /// <summary>
    /// Index 3, DirtyCloudComponent, built and cached in the same steps as BattleKnight.
    /// </summary>
    public static Entitas.IMatcher DirtyCloud {
        get {
            if (_matcherDirtyCloud == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.DirtyCloud);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDirtyCloud = matcher;
            }
            return _matcherDirtyCloud;
        }
    }

    static Entitas.IMatcher _matcherDirtyObject;

    /// <summary>
    /// Index 4, DirtyObjectComponent; an entity matches as soon as it holds this one component,
    /// whatever else it has.
    /// </summary>
    public static Entitas.IMatcher DirtyObject {
        get {
            if (_matcherDirtyObject == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.DirtyObject);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDirtyObject = matcher;
            }
            return _matcherDirtyObject;
        }
    }

    static Entitas.IMatcher _matcherDirtyTween;

    /// <summary>
    /// Index 5, DirtyTweenComponent; it selects a different component from the Tween matcher at
    /// index 43.
    /// </summary>
    public static Entitas.IMatcher DirtyTween {
        get {
            if (_matcherDirtyTween == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.DirtyTween);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDirtyTween = matcher;
            }
            return _matcherDirtyTween;
        }
    }

    static Entitas.IMatcher _matcherDungeonBoss;

    /// <summary>
    /// Index 6, DungeonBossComponent.
    /// </summary>
    public static Entitas.IMatcher DungeonBoss {
        get {
            if (_matcherDungeonBoss == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.DungeonBoss);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDungeonBoss = matcher;
            }
            return _matcherDungeonBoss;
        }
    }

    static Entitas.IMatcher _matcherDungeonCampaign;

    /// <summary>
    /// Index 7; the component type is named DungeonCampaign, with no Component suffix.
    /// </summary>
    public static Entitas.IMatcher DungeonCampaign {
        get {
            if (_matcherDungeonCampaign == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.DungeonCampaign);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDungeonCampaign = matcher;
            }
            return _matcherDungeonCampaign;
        }
    }

    static Entitas.IMatcher _matcherEntityIsHealed;

    /// <summary>
    /// Index 9, EntityIsHealedComponent; index 8 (Dupe) is defined further down, in the second
    /// namespace group.
    /// </summary>
    public static Entitas.IMatcher EntityIsHealed {
        get {
            if (_matcherEntityIsHealed == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.EntityIsHealed);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherEntityIsHealed = matcher;
            }
            return _matcherEntityIsHealed;
        }
    }

    static Entitas.IMatcher _matcherHeroQuestBuilding;

    /// <summary>
    /// Index 25, HeroQuestBuildingComponent; it sits here because its type shares the namespace of
    /// the entries above, not because of its index.
    /// </summary>
    public static Entitas.IMatcher HeroQuestBuilding {
        get {
            if (_matcherHeroQuestBuilding == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.HeroQuestBuilding);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHeroQuestBuilding = matcher;
            }
            return _matcherHeroQuestBuilding;
        }
    }

    static Entitas.IMatcher _matcherPosition;

    /// <summary>
    /// Index 33, PositionComponent; componentNames[33] is "Position".
    /// </summary>
    public static Entitas.IMatcher Position {
        get {
            if (_matcherPosition == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Position);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherPosition = matcher;
            }
            return _matcherPosition;
        }
    }

    static Entitas.IMatcher _matcherTimedChest;

    /// <summary>
    /// Index 42, TimedChestComponent, last of the first namespace group.
    /// </summary>
    public static Entitas.IMatcher TimedChest {
        get {
            if (_matcherTimedChest == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.TimedChest);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherTimedChest = matcher;
            }
            return _matcherTimedChest;
        }
    }

    static Entitas.IMatcher _matcherCloud;

    /// <summary>
    /// Index 1, CloudComponent; from here down to View the properties follow rising index order and
    /// skip indices already covered above.
    /// </summary>
    public static Entitas.IMatcher Cloud {
        get {
            if (_matcherCloud == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Cloud);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherCloud = matcher;
            }
            return _matcherCloud;
        }
    }

    static Entitas.IMatcher _matcherCoinBag;

    /// <summary>
    /// Index 2, CoinBagComponent.
    /// </summary>
    public static Entitas.IMatcher CoinBag {
        get {
            if (_matcherCoinBag == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.CoinBag);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherCoinBag = matcher;
            }
            return _matcherCoinBag;
        }
    }

    static Entitas.IMatcher _matcherDupe;

    /// <summary>
    /// Index 8, DupeComponent.
    /// </summary>
    public static Entitas.IMatcher Dupe {
        get {
            if (_matcherDupe == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Dupe);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherDupe = matcher;
            }
            return _matcherDupe;
        }
    }

    static Entitas.IMatcher _matcherExpansionPiece;

    /// <summary>
    /// Index 10, ExpansionPieceComponent; indices 11 and 12 are skipped here and defined at the end
    /// of the class.
    /// </summary>
    public static Entitas.IMatcher ExpansionPiece {
        get {
            if (_matcherExpansionPiece == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.ExpansionPiece);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherExpansionPiece = matcher;
            }
            return _matcherExpansionPiece;
        }
    }

    static Entitas.IMatcher _matcherFloating;

    /// <summary>
    /// Index 13, FloatingComponent.
    /// </summary>
    public static Entitas.IMatcher Floating {
        get {
            if (_matcherFloating == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Floating);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherFloating = matcher;
            }
            return _matcherFloating;
        }
    }

    static Entitas.IMatcher _matcherFootprint;

    /// <summary>
    /// Index 14, FootprintComponent.
    /// </summary>
    public static Entitas.IMatcher Footprint {
        get {
            if (_matcherFootprint == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Footprint);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherFootprint = matcher;
            }
            return _matcherFootprint;
        }
    }

    static Entitas.IMatcher _matcherGameObject;

    /// <summary>
    /// Index 15, GameObjectComponent, reached as GameMatcher.GameObject.
    /// </summary>
    public static Entitas.IMatcher GameObject {
        get {
            if (_matcherGameObject == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.GameObject);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGameObject = matcher;
            }
            return _matcherGameObject;
        }
    }

    static Entitas.IMatcher _matcherGear;

    /// <summary>
    /// Index 16, GearComponent.
    /// </summary>
    public static Entitas.IMatcher Gear {
        get {
            if (_matcherGear == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Gear);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGear = matcher;
            }
            return _matcherGear;
        }
    }

    static Entitas.IMatcher _matcherGearHolder;

    /// <summary>
    /// Index 17, GearHolderComponent; this is a separate component from Gear, so an entity holding
    /// both matches both matchers.
    /// </summary>
    public static Entitas.IMatcher GearHolder {
        get {
            if (_matcherGearHolder == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.GearHolder);
                // GameComponentIds.GearHolder is a const, so its value 17 is compiled into this
                // class, and renumbering the ids means this code must be rebuilt too.
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGearHolder = matcher;
            }
            return _matcherGearHolder;
        }
    }

    static Entitas.IMatcher _matcherGemChest30Day;

    /// <summary>
    /// Index 18, GemChest30DayComponent.
    /// </summary>
    public static Entitas.IMatcher GemChest30Day {
        get {
            if (_matcherGemChest30Day == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.GemChest30Day);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGemChest30Day = matcher;
            }
            return _matcherGemChest30Day;
        }
    }

    static Entitas.IMatcher _matcherGrid;

    /// <summary>
    /// Index 19, GridComponent.
    /// </summary>
    public static Entitas.IMatcher Grid {
        get {
            if (_matcherGrid == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Grid);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherGrid = matcher;
            }
            return _matcherGrid;
        }
    }

    static Entitas.IMatcher _matcherHarvestable;

    /// <summary>
    /// Index 20, HarvestableComponent.
    /// </summary>
    public static Entitas.IMatcher Harvestable {
        get {
            if (_matcherHarvestable == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Harvestable);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHarvestable = matcher;
            }
            return _matcherHarvestable;
        }
    }

    static Entitas.IMatcher _matcherHarvester;

    /// <summary>
    /// Index 21, HarvesterComponent.
    /// </summary>
    public static Entitas.IMatcher Harvester {
        get {
            if (_matcherHarvester == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Harvester);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHarvester = matcher;
            }
            return _matcherHarvester;
        }
    }

    static Entitas.IMatcher _matcherHeroController;

    /// <summary>
    /// Index 22, HeroControllerComponent.
    /// </summary>
    public static Entitas.IMatcher HeroController {
        get {
            if (_matcherHeroController == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.HeroController);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHeroController = matcher;
            }
            return _matcherHeroController;
        }
    }

    static Entitas.IMatcher _matcherHeroLevel;

    /// <summary>
    /// Index 23, HeroLevelComponent.
    /// </summary>
    public static Entitas.IMatcher HeroLevel {
        get {
            if (_matcherHeroLevel == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.HeroLevel);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHeroLevel = matcher;
            }
            return _matcherHeroLevel;
        }
    }

    static Entitas.IMatcher _matcherHeroPedestal;

    /// <summary>
    /// Index 24, HeroPedestalComponent; index 25 is in the first group above.
    /// </summary>
    public static Entitas.IMatcher HeroPedestal {
        get {
            if (_matcherHeroPedestal == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.HeroPedestal);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHeroPedestal = matcher;
            }
            return _matcherHeroPedestal;
        }
    }

    static Entitas.IMatcher _matcherHut;

    /// <summary>
    /// Index 26, HutComponent.
    /// </summary>
    public static Entitas.IMatcher Hut {
        get {
            if (_matcherHut == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Hut);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherHut = matcher;
            }
            return _matcherHut;
        }
    }

    static Entitas.IMatcher _matcherKnight;

    /// <summary>
    /// Index 27, KnightComponent, separate from BattleKnight at index 0.
    /// </summary>
    public static Entitas.IMatcher Knight {
        get {
            if (_matcherKnight == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Knight);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherKnight = matcher;
            }
            return _matcherKnight;
        }
    }

    static Entitas.IMatcher _matcherLootContainer;

    /// <summary>
    /// Index 28; the type is named LootContainer, with no Component suffix.
    /// </summary>
    public static Entitas.IMatcher LootContainer {
        get {
            if (_matcherLootContainer == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.LootContainer);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherLootContainer = matcher;
            }
            return _matcherLootContainer;
        }
    }

    static Entitas.IMatcher _matcherMission;

    /// <summary>
    /// Index 29, MissionComponent.
    /// </summary>
    public static Entitas.IMatcher Mission {
        get {
            if (_matcherMission == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Mission);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherMission = matcher;
            }
            return _matcherMission;
        }
    }

    static Entitas.IMatcher _matcherObjectContainer;

    /// <summary>
    /// Index 30, ObjectContainerComponent.
    /// </summary>
    public static Entitas.IMatcher ObjectContainer {
        get {
            if (_matcherObjectContainer == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.ObjectContainer);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherObjectContainer = matcher;
            }
            return _matcherObjectContainer;
        }
    }

    static Entitas.IMatcher _matcherPathFinder;

    /// <summary>
    /// Index 31, PathFinderComponent.
    /// </summary>
    public static Entitas.IMatcher PathFinder {
        get {
            if (_matcherPathFinder == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.PathFinder);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherPathFinder = matcher;
            }
            return _matcherPathFinder;
        }
    }

    static Entitas.IMatcher _matcherPhoenix;

    /// <summary>
    /// Index 32, PhoenixComponent; index 33 (Position) is in the first group.
    /// </summary>
    public static Entitas.IMatcher Phoenix {
        get {
            if (_matcherPhoenix == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Phoenix);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherPhoenix = matcher;
            }
            return _matcherPhoenix;
        }
    }

    static Entitas.IMatcher _matcherQuestActor;

    /// <summary>
    /// Index 34; the QuestActor type also has no Component suffix.
    /// </summary>
    public static Entitas.IMatcher QuestActor {
        get {
            if (_matcherQuestActor == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.QuestActor);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherQuestActor = matcher;
            }
            return _matcherQuestActor;
        }
    }

    static Entitas.IMatcher _matcherQuest;

    /// <summary>
    /// Index 35, QuestComponent, which comes after QuestActor in index order.
    /// </summary>
    public static Entitas.IMatcher Quest {
        get {
            if (_matcherQuest == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Quest);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherQuest = matcher;
            }
            return _matcherQuest;
        }
    }

    static Entitas.IMatcher _matcherRecipe;

    /// <summary>
    /// Index 36, RecipeComponent.
    /// </summary>
    public static Entitas.IMatcher Recipe {
        get {
            if (_matcherRecipe == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Recipe);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherRecipe = matcher;
            }
            return _matcherRecipe;
        }
    }

    static Entitas.IMatcher _matcherRegionMember;

    /// <summary>
    /// Index 37, RegionMemberComponent.
    /// </summary>
    public static Entitas.IMatcher RegionMember {
        get {
            if (_matcherRegionMember == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.RegionMember);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherRegionMember = matcher;
            }
            return _matcherRegionMember;
        }
    }

    static Entitas.IMatcher _matcherShowUnselectSpeedUpHUD;

    /// <summary>
    /// Index 38; the ShowUnselectSpeedUpHUD type likewise has no suffix.
    /// </summary>
    public static Entitas.IMatcher ShowUnselectSpeedUpHUD {
        get {
            if (_matcherShowUnselectSpeedUpHUD == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.ShowUnselectSpeedUpHUD);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherShowUnselectSpeedUpHUD = matcher;
            }
            return _matcherShowUnselectSpeedUpHUD;
        }
    }

    static Entitas.IMatcher _matcherState;

    /// <summary>
    /// Index 39, StateComponent of the game pool; the States pool has no components and so no
    /// matchers here.
    /// </summary>
    public static Entitas.IMatcher State {
        get {
            if (_matcherState == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.State);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherState = matcher;
            }
            return _matcherState;
        }
    }

    static Entitas.IMatcher _matcherTapSequenceAction;

    /// <summary>
    /// Index 40, TapSequenceActionComponent.
    /// </summary>
    public static Entitas.IMatcher TapSequenceAction {
        get {
            if (_matcherTapSequenceAction == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.TapSequenceAction);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherTapSequenceAction = matcher;
            }
            return _matcherTapSequenceAction;
        }
    }

    static Entitas.IMatcher _matcherTimedAction;

    /// <summary>
    /// Index 41, TimedActionComponent; TimedChest (42) is in the first group.
    /// </summary>
    public static Entitas.IMatcher TimedAction {
        get {
            if (_matcherTimedAction == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.TimedAction);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherTimedAction = matcher;
            }
            return _matcherTimedAction;
        }
    }

    static Entitas.IMatcher _matcherTween;

    /// <summary>
    /// Index 43, TweenComponent.
    /// </summary>
    public static Entitas.IMatcher Tween {
        get {
            if (_matcherTween == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.Tween);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherTween = matcher;
            }
            return _matcherTween;
        }
    }

    static Entitas.IMatcher _matcherView;

    /// <summary>
    /// Index 44, the highest index, one below TotalComponents.
    /// </summary>
    public static Entitas.IMatcher View {
        get {
            if (_matcherView == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.View);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherView = matcher;
            }
            return _matcherView;
        }
    }

    /// <summary>
    /// Cache for index 11; this property and the next come last because their types live in a
    /// namespace apart from the rest.
    /// </summary>
    static Entitas.IMatcher _matcherExpeditionItem;

    /// <summary>
    /// Index 11, ExpeditionItemComponent.
    /// </summary>
    public static Entitas.IMatcher ExpeditionItem {
        get {
            if (_matcherExpeditionItem == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.ExpeditionItem);
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherExpeditionItem = matcher;
            }
            return _matcherExpeditionItem;
        }
    }

    static Entitas.IMatcher _matcherExperienceValueItem;

    /// <summary>
    /// Index 12, ExperienceValueItemComponent; with it every index from 0 to 44 has its matcher.
    /// </summary>
    public static Entitas.IMatcher ExperienceValueItem {
        get {
            if (_matcherExperienceValueItem == null) {
                var matcher = (Entitas.Matcher)Entitas.Matcher.AllOf(GameComponentIds.ExperienceValueItem);
                // Every matcher is given the same static array reference; none gets a copy of its
                // own.
                matcher.componentNames = GameComponentIds.componentNames;
                _matcherExperienceValueItem = matcher;
            }
            return _matcherExperienceValueItem;
        }
    }
}
