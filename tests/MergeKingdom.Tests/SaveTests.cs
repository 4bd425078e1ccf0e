using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MergeKingdom.Tests
{
    public class SaveTests
    {
        private static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "mk-save-" + Guid.NewGuid().ToString("N"));
        }

        private static PersistenceManager LoadPlayer(string saveDir)
        {
            var host = GameRun.Start("DraneDexMain", saveDir);
            DataProvider.DATA_DIR = "Data/";
            ServiceLocator.Instance.AddService<IAnalyticsService>(new AnalyticsService());
            ServiceLocator.Instance.AddService<IABTestService>(new ABTestService());
            ServiceLocator.Instance.AddService<IPersistencyService>(new PersistencyService());
            var persistenceManager = new PersistenceManager();
            ServiceLocator.Instance.AddService(persistenceManager);
            ServiceLocator.Instance.AddService(new DataProvider());
            ServiceLocator.Instance.AddService(new TiledDataManager());
            persistenceManager.SetupPlayer();
            var clock = Stopwatch.StartNew();
            while (!persistenceManager.IsDataLoadComplete() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                host.Frame();
                Thread.Sleep(1);
            }
            Assert.True(persistenceManager.IsDataLoadComplete());
            return persistenceManager;
        }

        private static string Saved(PlayerData playerData)
        {
            return JsonConvert.SerializeObject(playerData, Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore });
        }

        private static List<string> Placed(PersistenceManager persistenceManager)
        {
            return persistenceManager.GetPlayerMapObjects().Select(o => o.id + "@" + o.row + "," + o.col).ToList();
        }

        [Fact]
        public void NewPlayerSaveIsWrittenAndLoadsBackEqual()
        {
            string saveDir = NewSaveDir();
            var first = LoadPlayer(saveDir);
            Assert.True(first.WasFreshInstall);
            string savePath = Path.Combine(saveDir, "playerData.json");
            string written = File.ReadAllText(savePath);
            Assert.Equal("1.24.0", first.playerData.saveVersion);
            Assert.Equal(50, first.playerData.playerHardCurrency);
            Assert.Contains("pine_tree_1@", string.Join(" ", Placed(first)));
            Assert.Equal(64, first.GetPlayerCellData().Count);

            var second = LoadPlayer(saveDir);
            Assert.False(second.WasFreshInstall);
            Assert.Equal(written, Saved(second.playerData));
            Assert.Equal(Placed(first), Placed(second));
            Assert.Equal(written, File.ReadAllText(Path.Combine(saveDir, "playerData_backup_1.24.0.json")));
        }

        [Fact]
        public void OlderSaveIsMigratedByTheVersionBlocksAndBackedUp()
        {
            string saveDir = NewSaveDir();
            LoadPlayer(saveDir);
            string savePath = Path.Combine(saveDir, "playerData.json");
            var old = JObject.Parse(File.ReadAllText(savePath));
            old["saveVersion"] = "1.21.0";
            ((JArray)old["playerMapData"][0]["playerMapObjects"]).Add(JObject.FromObject(new { id = "wizard_pedestal", row = 7, col = 7, uniqueId = 94 }));
            old["teamHeroes"] = new JArray("knight_0");
            old["playerMapData"][0]["playerKnightObjects"] = JArray.FromObject(new[]
            {
                new { id = "knight_0", uniqueId = 90, homeUniqueId = 91 },
                new { id = "wizard_0", uniqueId = 92, homeUniqueId = 93 }
            });
            string oldSave = old.ToString(Formatting.None);
            File.WriteAllText(savePath, oldSave);

            var migrated = LoadPlayer(saveDir);
            Assert.Equal(new[] { "knight_0", "wizard_0" }, migrated.playerData.teamHeroes);
            Assert.Contains("@7,7", Placed(migrated));
            Assert.DoesNotContain("wizard_pedestal@7,7", Placed(migrated));
            Assert.Equal(oldSave, File.ReadAllText(Path.Combine(saveDir, "playerData_backup_1.24.0.json")));
        }

        [Fact]
        public void ZeroFilledSaveIsRecoveredFromTheBackup()
        {
            string saveDir = NewSaveDir();
            var first = LoadPlayer(saveDir);
            string savePath = Path.Combine(saveDir, "playerData.json");
            string backup = File.ReadAllText(Path.Combine(saveDir, "playerData_backup_1.24.0.json"));
            File.WriteAllBytes(savePath, new byte[new FileInfo(savePath).Length]);

            var recovered = LoadPlayer(saveDir);
            Assert.False(recovered.WasFreshInstall);
            Assert.Equal(backup, File.ReadAllText(savePath));
            Assert.Equal(Placed(first), Placed(recovered));
        }
    }
}
