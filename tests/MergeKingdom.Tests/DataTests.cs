/*
 * Checks that DataProvider loads the game data files, answers merge-chain lookups, reads the first
 * level's map through TiledDataManager, and throws on a missing file. LoadData points DATA_DIR at
 * "Data/", registers an A/B test service, builds a DataProvider and registers it in the service
 * locator. By the time construction ends, DATA_DIR has become "Data/default/", and the
 * missing-file message carries that same path.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Registers the A/B test service before the DataProvider is constructed, so it is already
        /// in the service locator during construction.
        /// </summary>
        private static DataProvider LoadData()
        {
            DataProvider.DATA_DIR = "Data/";
            ServiceLocator.Instance.AddService<IABTestService>(new ABTestService());
            var dataProvider = new DataProvider();
            ServiceLocator.Instance.AddService(dataProvider);
            return dataProvider;
        }

        [Fact]
        public void AwakeLoadsEveryFileFromTheDefaultDataDirectory()
        {
            var dataProvider = LoadData();
            Assert.Equal("Data/default/", DataProvider.DATA_DIR);
            // Treats every public string constant on DataProvider as a data key that must have
            // loaded data, except the four names skipped below; a new constant that is not a file
            // key has to be added to that list or this test fails.
            foreach (var field in typeof(DataProvider).GetFields())
            {
                if (field.IsLiteral && field.FieldType == typeof(string) && field.Name != "PLAYER_DATA" && field.Name != "LEVEL_DATA"
                    && field.Name != "EVENT_REWARD_TIERS" && field.Name != "QUIT_TIME_KEY")
                {
                    Assert.True(dataProvider.HasData((string)field.GetValue(null)), field.Name);
                }
            }
            Assert.Equal(50, dataProvider.GetGameConfig().initialHardCurrency);
            Assert.Equal(0, dataProvider.GetGameConfig().defaultLevelNum);
        }

        [Fact]
        public void LookupsFollowTheMergeChainToItsLastTier()
        {
            var dataProvider = LoadData();
            Assert.Equal(GameObjectType.PINE_TREE, dataProvider.GetObject("pine_tree_1").objectType);
            Assert.Equal("pine_tree_2", dataProvider.GetMergeResultObject("pine_tree_1").id);
            Assert.Equal("pine_tree_3", dataProvider.GetMergeResultObject("pine_tree_2").id);
            Assert.Null(dataProvider.GetMergeResultObject("pine_tree_3"));
            Assert.Equal(2, dataProvider.GetObjectOfTypeAndLevel(GameObjectType.PINE_TREE, 2).level);
            // For a tier-1 pine, three items can merge and two cannot; tier 3 has no merge result,
            // so even five cannot merge.
            Assert.True(dataProvider.CanMerge("pine_tree_1", 3));
            Assert.False(dataProvider.CanMerge("pine_tree_1", 2));
            Assert.False(dataProvider.CanMerge("pine_tree_3", 5));
            // Merging 4 gives 1 result and leaves 1 over; merging 5 gives 2 results and counts as
            // a bonus merge.
            Assert.Equal(1, dataProvider.GetMergeResultCount(4));
            Assert.Equal(1, dataProvider.GetMergeLeftover(4));
            Assert.Equal(2, dataProvider.GetMergeResultCount(5));
            Assert.True(dataProvider.IsBonusMerge(5));
            // The merge id maps to an FX id, which then maps to the prefab path.
            Assert.Equal("Prefabs/FX/MergeFX", dataProvider.GetParticleFXPath(dataProvider.GetFXIdForMergeId("pine_tree_1")));
        }

        [Fact]
        public void LevelMapPlacesTheFirstLevelsObjectsAndLand()
        {
            var dataProvider = LoadData();
            var tiledDataManager = new TiledDataManager();
            ServiceLocator.Instance.AddService(tiledDataManager);
            // Level 0, layer 1 holds pine_tree_1 and pine_tree_2 at the coordinates where the
            // first-level layout places them; an empty position returns null.
            Assert.Equal("pine_tree_1", tiledDataManager.GetObjectIDFromObjectLayer(0, 1, 2, 2));
            Assert.Equal("pine_tree_2", tiledDataManager.GetObjectIDFromObjectLayer(0, 1, 5, 5));
            Assert.Null(tiledDataManager.GetObjectIDFromObjectLayer(0, 1, 0, 0));
            Assert.Equal(1, tiledDataManager.GetTileIDFromTileMap(0, (int)TileMapType.ELEVATION, 3, 3));
            Assert.Equal(10f, dataProvider.GetTileDeadHPFromLevelData(0, 3, 7));
            // Level 0's first map layer has 16 rows.
            Assert.Equal(16, tiledDataManager.GetMapLayerNumRows(0, 0));
        }

        [Fact]
        public void MissingFileThrowsAndUnknownIdFindsNothing()
        {
            var dataProvider = LoadData();
            // The message carries the full path, DATA_DIR followed by the file name.
            var error = Assert.Throws<UnityException>(() => dataProvider.LoadData<GameConfig>("no_such_file"));
            Assert.Equal("File not found: Data/default/no_such_file", error.Message);
            // Unknown ids return null or false instead of throwing.
            Assert.Null(dataProvider.GetObject("no_such_object"));
            Assert.False(dataProvider.HasMergeResult("no_such_object"));
        }
    }
}
