/*
 * Tests starting a new game, saving and reloading it, migrating an older save, and recovering from
 * an unreadable save. Board contents are compared as sorted "id@row,column" strings, built from
 * the live Entitas entities on grid cells and from the first map's objects in playerData.json,
 * against the expected first-level layout. Each test uses its own save directory, and saves are
 * produced by quitting through GameRun.Quit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MergeKingdom.Tests
{
    public class GameStartTests
    {
        /// <summary>
        /// Sorted the same way as Entities and Saved, so the lists compare equal element by
        /// element.
        /// </summary>
        private static readonly List<string> FirstLevel = new[]
        {
            "pine_tree_1@2,2", "pine_tree_1@2,3", "pine_tree_1@5,2", "pine_tree_2@5,5",
            "pine_tree_2@5,6", "pine_tree_1@10,2", "pine_tree_3@14,1", "bush_0@8,1", "coin_0@8,3", "experience_0@8,5",
            "sundial_0@12,3", "hourglass_0@12,4",
            "cursed_stump@3,8", "empty_knight_hut_1@9,8", "phoenix_spirit@3,9", "phoenix_spirit@5,9", "tower_1@7,9",
            "gem_chest_30@10,12", "gem_chest@6,12", "seed_tree@2,12",
            "bush_1@5,10", "bush_2@5,11", "peasant_hut_1@2,10", "peasant_hut_1@2,11",
            "brick_1@4,13", "brick_1@6,13", "brick_1@8,13", "iron_ore_1@12,13", "iron_ore_1@14,13", "keep_1@2,13", "stone_pile_1@10,13",
            "stone_1@10,15", "stone_1@11,15", "stone_1@13,15",
            "quest_camp_0@9,7", "quest_banner_0@12,7", "hero_quest_building_0@12,6",
            "hero_hut_1@1,4", "sword_1@2,4", "armor_1@3,4", "sword_2@4,4", "hero_xp_0@5,4",
            "summoning_stone_0@6,4", "summoning_stone_0@7,4", "pedestal_0@9,5", "banner_1@10,5", "expedition_building_1@13,5", "banner_2@15,5",
            "lancer_hut_0@2,14", "archer_hut_0@4,14", "cleric_hut_0@6,14", "dungeon_campaign_0@9,14"
        }.OrderBy(s => s).ToList();

        private static PersistenceManager Persistence()
        {
            return ServiceLocator.Instance.GetService<PersistenceManager>();
        }

        private static List<string> Entities()
        {
            return Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject)
                .Where(e => e.hasGrid && e.grid.cell != null)
                .Select(e => e.gameObject.id + "@" + e.grid.cell.row + "," + e.grid.cell.column)
                .OrderBy(s => s).ToList();
        }

        private static List<string> Saved(JObject save)
        {
            // Only the first map is compared, and the saved "col" field stands for the column.
            return save["playerMapData"][0]["playerMapObjects"]
                .Select(o => (string)o["id"] + "@" + (int)o["row"] + "," + (int)o["col"])
                .OrderBy(s => s).ToList();
        }

        [Fact]
        public void NewPlayerGetsTheFirstLevelSavedAndReloadedIntoTheSameCells()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            Assert.True(Persistence().WasFreshInstall);
            Assert.Equal("game", ServiceLocator.Instance.GetService<DraneDex>().currentState.state);
            Assert.Equal(FirstLevel, Entities());
            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal(FirstLevel, Saved(save));
            Assert.Equal(50, (int)save["playerHardCurrency"]);
            Assert.Equal(256, save["playerMapData"][0]["playerCellData"].Count());

            // A second start on the same directory loads the save instead of a fresh install, and
            // the board matches.
            GameRun.StartGame(saveDir);
            Assert.False(Persistence().WasFreshInstall);
            Assert.Equal(FirstLevel, Entities());

            // Emptying version.log and restarting shows that the app version is written to it on
            // start.
            string versionLog = Path.Combine(saveDir, "version.log");
            File.WriteAllText(versionLog, "");
            GameRun.StartGame(saveDir);
            Assert.Contains(VersionManager.APP_VERSION, File.ReadAllText(versionLog));
        }

        [Fact]
        public void OlderSaveIsMigratedByTheVersionBlocksAndBackedUp()
        {
            string saveDir = GameRun.NewSaveDir();
            JObject old = GameRun.Quit(GameRun.StartGame(saveDir), saveDir);
            // Marking the save as 1.21.0, and adding a wizard_pedestal, a team of knight_0 and two
            // knight objects, gives the migration something to change: wizard_0 joins the team and
            // the pedestal is removed.
            old["saveVersion"] = "1.21.0";
            ((JArray)old["playerMapData"][0]["playerMapObjects"]).Add(JObject.FromObject(new { id = "wizard_pedestal", row = 7, col = 7, uniqueId = 94 }));
            old["teamHeroes"] = new JArray("knight_0");
            old["playerMapData"][0]["playerKnightObjects"] = JArray.FromObject(new[]
            {
                new { id = "knight_0", uniqueId = 90, homeUniqueId = 91 },
                new { id = "wizard_0", uniqueId = 92, homeUniqueId = 93 }
            });
            // The exact text written here must reappear in the backup file, so the backup holds
            // the save as it was before migration.
            string oldSave = old.ToString(Formatting.None);
            File.WriteAllText(Path.Combine(saveDir, "playerData.json"), oldSave);

            GameRun.StartGame(saveDir);
            PlayerData migrated = Persistence().playerData;
            Assert.Equal(new[] { "knight_0", "wizard_0" }, migrated.teamHeroes);
            Assert.DoesNotContain(Persistence().GetPlayerMapObjects(), o => o.id == "wizard_pedestal");
            Assert.Equal(oldSave, File.ReadAllText(Path.Combine(saveDir, "playerData_backup_1.24.0.json")));
        }

        [Fact]
        public void UnreadableSaveIsRecoveredFromTheBackup()
        {
            string saveDir = GameRun.NewSaveDir();
            GameRun.Quit(GameRun.StartGame(saveDir), saveDir);
            string savePath = Path.Combine(saveDir, "playerData.json");
            string backup = File.ReadAllText(Path.Combine(saveDir, "playerData_backup_1.24.0.json"));
            // Replaces the save with zero bytes of the same length so that it cannot be read; the
            // next start must restore the backup's text, count as a returning player, and rebuild
            // the same board.
            File.WriteAllBytes(savePath, new byte[new FileInfo(savePath).Length]);

            GameRun.StartGame(saveDir);
            Assert.False(Persistence().WasFreshInstall);
            Assert.Equal(backup, File.ReadAllText(savePath));
            Assert.Equal(FirstLevel, Entities());
        }
    }
}
