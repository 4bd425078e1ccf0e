/*
 * Game component holding a list of loot ids.
 */
using System.Collections.Generic;
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class LootContainer : IComponent
    {
        public List<string> loot;
    }
}
