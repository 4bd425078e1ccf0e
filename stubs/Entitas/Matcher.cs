// Stand-in for Entitas' IMatcher and Matcher: all-of, any-of and none-of sets of component indices;
// matchers with the same sets are equal, so a pool keeps one group for them.
using System.Collections.Generic;
using System.Linq;

namespace Entitas
{
    public interface IMatcher
    {
        int[] indices { get; }
        bool Matches(Entity entity);
    }

    public class Matcher : IMatcher
    {
        private int[] allOfIndices = new int[0];
        private int[] anyOfIndices = new int[0];
        private int[] noneOfIndices = new int[0];
        private int[] indicesCache;

        public string[] componentNames;

        public int[] indices
        {
            get
            {
                if (indicesCache == null)
                {
                    indicesCache = allOfIndices.Concat(anyOfIndices).Concat(noneOfIndices).Distinct().OrderBy(i => i).ToArray();
                }
                return indicesCache;
            }
        }

        private Matcher()
        {
        }

        public static Matcher AllOf(params int[] indices)
        {
            return new Matcher { allOfIndices = Distinct(indices) };
        }

        public static Matcher AllOf(params IMatcher[] matchers)
        {
            return Named(AllOf(MergeIndices(matchers)), matchers);
        }

        public static Matcher AnyOf(params IMatcher[] matchers)
        {
            return Named(new Matcher { anyOfIndices = MergeIndices(matchers) }, matchers);
        }

        public Matcher NoneOf(params IMatcher[] matchers)
        {
            var matcher = new Matcher
            {
                allOfIndices = allOfIndices,
                anyOfIndices = anyOfIndices,
                noneOfIndices = MergeIndices(matchers),
                componentNames = componentNames
            };
            return Named(matcher, matchers);
        }

        public bool Matches(Entity entity)
        {
            return entity.HasComponents(allOfIndices)
                && (anyOfIndices.Length == 0 || entity.HasAnyComponent(anyOfIndices))
                && !entity.HasAnyComponent(noneOfIndices);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Matcher;
            return other != null
                && allOfIndices.SequenceEqual(other.allOfIndices)
                && anyOfIndices.SequenceEqual(other.anyOfIndices)
                && noneOfIndices.SequenceEqual(other.noneOfIndices);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (int index in allOfIndices) hash = hash * 31 + index;
            hash = hash * 31 + 1;
            foreach (int index in anyOfIndices) hash = hash * 31 + index;
            hash = hash * 31 + 2;
            foreach (int index in noneOfIndices) hash = hash * 31 + index;
            return hash;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (allOfIndices.Length > 0) parts.Add("AllOf(" + Names(allOfIndices) + ")");
            if (anyOfIndices.Length > 0) parts.Add("AnyOf(" + Names(anyOfIndices) + ")");
            if (noneOfIndices.Length > 0) parts.Add("NoneOf(" + Names(noneOfIndices) + ")");
            return string.Join(".", parts);
        }

        private string Names(int[] indices)
        {
            return string.Join(", ", indices.Select(i => componentNames != null && i < componentNames.Length ? componentNames[i] : i.ToString()));
        }

        private static int[] Distinct(IEnumerable<int> indices)
        {
            return indices.Distinct().OrderBy(i => i).ToArray();
        }

        private static int[] MergeIndices(IMatcher[] matchers)
        {
            // Entitas requires each given matcher to hold exactly one index and throws a
            // MatcherException otherwise. This stub merges every index of every matcher without
            // that check.
            return Distinct(matchers.SelectMany(m => m.indices));
        }

        private static Matcher Named(Matcher matcher, IMatcher[] matchers)
        {
            if (matcher.componentNames == null)
            {
                matcher.componentNames = matchers.OfType<Matcher>().Select(m => m.componentNames).FirstOrDefault(n => n != null);
            }
            return matcher;
        }
    }
}
