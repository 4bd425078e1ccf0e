using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MergeKingdom.Tests
{
    public static class GameRun
    {
        public static Host.Host Start(string startClass, string saveDir = null)
        {
            saveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "mk-test-" + Guid.NewGuid().ToString("N"));
            return new Host.Host(startClass, saveDir);
        }

        public static object Static(Type type, string field)
        {
            return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }
    }
}
