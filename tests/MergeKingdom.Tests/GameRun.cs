/*
 * Shared helpers that start the game in a headless Host, reset static state between runs, and read
 * game state and save files. StartGame clears static fields of SystemsAdapter, ConnectionManager,
 * GestureController and UIDataContext through reflection, starts MergeKingdomMain, then steps up
 * to 200 frames until the systems reach "camp". The other helpers read services from
 * ServiceLocator, grid occupants and Entitas entities, or force a save with pause or quit commands
 * and parse playerData.json. Parallel test runs are off for the assembly, so tests that share this
 * static state run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using Entitas;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MergeKingdom.Tests
{
    public static class GameRun
    {
        /// <summary>
        /// Returns a unique path under the temp folder for each call; the folder itself is not
        /// created here.
        /// </summary>
        public static string NewSaveDir()
        {
            return Path.Combine(Path.GetTempPath(), "mk-test-" + Guid.NewGuid().ToString("N"));
        }

        public static Host.Host Start(string startClass, string saveDir = null)
        {
            // A null saveDir gets a fresh directory.
            return new Host.Host(startClass, saveDir ?? NewSaveDir());
        }

        public static Host.Host StartGame(string saveDir, bool tutorial = false)
        {
            // Tutorials are off unless the caller passes true.
            TutorialSystem.enable = tutorial;
            DataProvider.DATA_DIR = "Data/";
            ((Dictionary<string, Systems>)Static(typeof(SystemsAdapter), "systems")).Clear();
            typeof(SystemsAdapter).GetProperty("currentId").SetValue(null, null);
            typeof(SystemsAdapter).GetField("OnSystemChange", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            typeof(ConnectionManager).GetField("isConnected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            typeof(GestureController).GetField("tapUpTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
            // The indexer returns null for an unregistered id, so the context is only deregistered
            // when it exists.
            if (ContextManager.Inst[UIDataContext.CONTEXT_ID] != null)
                ContextManager.Inst.DeregisterContext(UIDataContext.CONTEXT_ID);
            typeof(UIDataContext).GetField("uiDataContext", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Host.Host host = Start("MergeKingdomMain", saveDir);
            // Steps at most 200 frames; if "camp" has not been reached by then, the assert fails.
            for (int i = 0; i < 200 && SystemsAdapter.currentId != "camp"; i++)
                host.Frame();
            Assert.Equal("camp", SystemsAdapter.currentId);
            return host;
        }

        /// <summary>
        /// Swaps Console.Out for the duration of run and restores it in finally, so only output
        /// written during run is returned, even when run throws.
        /// </summary>
        public static string LogOf(Action run)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        public static PlayerData Player()
        {
            return ServiceLocator.Instance.GetService<DataProvider>().GetData<PlayerData>("playerData");
        }

        public static string State()
        {
            return ServiceLocator.Instance.GetService<DraneDex>().currentState.state;
        }

        /// <summary>
        /// Pauses and waits half a second before reading playerData.json, then resumes; Quit does
        /// the same with quit and does not resume.
        /// </summary>
        public static JObject Save(Host.Host host, string saveDir)
        {
            host.Command("pause");
            host.Wait(0.5f);
            host.Command("resume");
            return JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")));
        }

        public static JObject Quit(Host.Host host, string saveDir)
        {
            host.Command("quit");
            host.Wait(0.5f);
            return JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")));
        }

        public static Entity At(int row, int column)
        {
            // Returns the entity occupying the grid cell; IdAt handles the null an empty cell
            // gives.
            return ServiceLocator.Instance.GetService<PersistenceManager>().gridController.GetCell(row, column).GetOccupant();
        }

        public static string IdAt(int row, int column)
        {
            Entity entity = At(row, column);
            return entity == null ? null : entity.gameObject.id;
        }

        public static int Count(string id)
        {
            // Only entities placed on a grid cell are counted.
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).Count(e => e.hasGrid && e.grid.cell != null && e.gameObject.id == id);
        }

        /// <summary>
        /// Reads a static field of any visibility; a missing field name ends in a
        /// NullReferenceException.
        /// </summary>
        public static object Static(Type type, string field)
        {
            return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }

        public static T Field<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }
    }
}
