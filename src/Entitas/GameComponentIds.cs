/// <summary>
/// Gives each game-pool component a fixed integer index and keeps two arrays, names and types,
/// lined up with those indices. Pools.CreateGamePool hands the count and both arrays to the new
/// pool. Every GameMatcher property builds its matcher from one of these constants plus the name
/// array. Because the constants are positions in the arrays, adding or removing a component shifts
/// every later index, and the constants, TotalComponents and both arrays must change together.
/// </summary>
public static class GameComponentIds {

    /// <summary>
    /// Indices start at 0 and rise by one with no gaps, so each constant is also a position in
    /// componentNames and componentTypes.
    /// </summary>
    public const int BattleKnight = 0;
    public const int Cloud = 1;
    public const int CoinBag = 2;
    public const int DirtyCloud = 3;
    public const int DirtyObject = 4;
    public const int DirtyTween = 5;
    public const int DungeonBoss = 6;
    public const int DungeonCampaign = 7;
    public const int Dupe = 8;
    public const int EntityIsHealed = 9;
    public const int ExpansionPiece = 10;
    public const int ExpeditionItem = 11;
    public const int ExperienceValueItem = 12;
    public const int Floating = 13;
    public const int Footprint = 14;
    public const int GameObject = 15;
    public const int Gear = 16;
    public const int GearHolder = 17;
    public const int GemChest30Day = 18;
    public const int Grid = 19;
    public const int Harvestable = 20;
    public const int Harvester = 21;
    public const int HeroController = 22;
    public const int HeroLevel = 23;
    public const int HeroPedestal = 24;
    public const int HeroQuestBuilding = 25;
    public const int Hut = 26;
    public const int Knight = 27;
    public const int LootContainer = 28;
    public const int Mission = 29;
    public const int ObjectContainer = 30;
    public const int PathFinder = 31;
    public const int Phoenix = 32;
    /// <summary>
    /// Worked lookup: Position is 33, so componentNames[33] is "Position" and componentTypes[33] is
    /// the PositionComponent type.
    /// </summary>
    public const int Position = 33;
    public const int QuestActor = 34;
    /// <summary>
    /// Quest (35) follows QuestActor (34), so the order is not strictly alphabetical and a new
    /// entry's index cannot be worked out from its name alone.
    /// </summary>
    public const int Quest = 35;
    public const int Recipe = 36;
    public const int RegionMember = 37;
    public const int ShowUnselectSpeedUpHUD = 38;
    public const int State = 39;
    public const int TapSequenceAction = 40;
    public const int TimedAction = 41;
    public const int TimedChest = 42;
    public const int Tween = 43;
    /// <summary>
    /// View has the highest index, 44, one less than TotalComponents.
    /// </summary>
    public const int View = 44;

    /// <summary>
    /// Component count handed to the Pool constructor; it equals the highest index plus one (44 + 1
    /// = 45) and the length of each array below.
    /// </summary>
    public const int TotalComponents = 45;

    /// <summary>
    /// Display names in index order, one per constant, each spelled like its constant; GameMatcher
    /// attaches this whole array to every matcher it builds.
    /// </summary>
    public static readonly string[] componentNames = {
        "BattleKnight",
        "Cloud",
        "CoinBag",
        "DirtyCloud",
        "DirtyObject",
        "DirtyTween",
        "DungeonBoss",
        "DungeonCampaign",
        "Dupe",
        "EntityIsHealed",
        "ExpansionPiece",
        "ExpeditionItem",
        "ExperienceValueItem",
        "Floating",
        "Footprint",
        "GameObject",
        "Gear",
        "GearHolder",
        "GemChest30Day",
        "Grid",
        "Harvestable",
        "Harvester",
        "HeroController",
        "HeroLevel",
        "HeroPedestal",
        "HeroQuestBuilding",
        "Hut",
        "Knight",
        "LootContainer",
        "Mission",
        "ObjectContainer",
        "PathFinder",
        "Phoenix",
        "Position",
        "QuestActor",
        "Quest",
        "Recipe",
        "RegionMember",
        "ShowUnselectSpeedUpHUD",
        "State",
        "TapSequenceAction",
        "TimedAction",
        "TimedChest",
        "Tween",
        "View"
    };

    /// <summary>
    /// Component types in the same index order as the names. They come from several namespaces, and
    /// a few type names (DungeonCampaign, LootContainer, QuestActor, ShowUnselectSpeedUpHUD) lack
    /// the Component suffix, so a type cannot be derived from its display name and each slot has to
    /// be kept in step with its constant.
    /// </summary>
    public static readonly System.Type[] componentTypes = {
        typeof(Game.Scripts.Components.BattleKnightComponent),
        typeof(BrataRen.MergeKingdom.Components.CloudComponent),
        typeof(BrataRen.MergeKingdom.Components.CoinBagComponent),
        typeof(Game.Scripts.Components.DirtyCloudComponent),
        typeof(Game.Scripts.Components.DirtyObjectComponent),
        typeof(Game.Scripts.Components.DirtyTweenComponent),
        typeof(Game.Scripts.Components.DungeonBossComponent),
        typeof(Game.Scripts.Components.DungeonCampaign),
        typeof(BrataRen.MergeKingdom.Components.DupeComponent),
        typeof(Game.Scripts.Components.EntityIsHealedComponent),
        typeof(BrataRen.MergeKingdom.Components.ExpansionPieceComponent),
        typeof(BrataRen.MergeKingdom.Controllers.ExpeditionItemComponent),
        typeof(BrataRen.MergeKingdom.Controllers.ExperienceValueItemComponent),
        typeof(BrataRen.MergeKingdom.Components.FloatingComponent),
        typeof(BrataRen.MergeKingdom.Components.FootprintComponent),
        typeof(BrataRen.MergeKingdom.Components.GameObjectComponent),
        typeof(BrataRen.MergeKingdom.Components.GearComponent),
        typeof(BrataRen.MergeKingdom.Components.GearHolderComponent),
        typeof(BrataRen.MergeKingdom.Components.GemChest30DayComponent),
        typeof(BrataRen.MergeKingdom.Components.GridComponent),
        typeof(BrataRen.MergeKingdom.Components.HarvestableComponent),
        typeof(BrataRen.MergeKingdom.Components.HarvesterComponent),
        typeof(BrataRen.MergeKingdom.Components.HeroControllerComponent),
        typeof(BrataRen.MergeKingdom.Components.HeroLevelComponent),
        typeof(BrataRen.MergeKingdom.Components.HeroPedestalComponent),
        typeof(Game.Scripts.Components.HeroQuestBuildingComponent),
        typeof(BrataRen.MergeKingdom.Components.HutComponent),
        typeof(BrataRen.MergeKingdom.Components.KnightComponent),
        typeof(BrataRen.MergeKingdom.Components.LootContainer),
        typeof(BrataRen.MergeKingdom.Components.MissionComponent),
        typeof(BrataRen.MergeKingdom.Components.ObjectContainerComponent),
        typeof(BrataRen.MergeKingdom.Components.PathFinderComponent),
        typeof(BrataRen.MergeKingdom.Components.PhoenixComponent),
        typeof(Game.Scripts.Components.PositionComponent),
        typeof(BrataRen.MergeKingdom.Components.QuestActor),
        typeof(BrataRen.MergeKingdom.Components.QuestComponent),
        typeof(BrataRen.MergeKingdom.Components.RecipeComponent),
        typeof(BrataRen.MergeKingdom.Components.RegionMemberComponent),
        typeof(BrataRen.MergeKingdom.Components.ShowUnselectSpeedUpHUD),
        typeof(BrataRen.MergeKingdom.Components.StateComponent),
        typeof(BrataRen.MergeKingdom.Components.TapSequenceActionComponent),
        typeof(BrataRen.MergeKingdom.Components.TimedActionComponent),
        typeof(Game.Scripts.Components.TimedChestComponent),
        typeof(BrataRen.MergeKingdom.Components.TweenComponent),
        typeof(BrataRen.MergeKingdom.Components.ViewComponent)
    };
}
