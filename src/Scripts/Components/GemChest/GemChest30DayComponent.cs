/*
 * Game component for a gem chest, holding its current pack value, days left and GEM_CHEST_STATE.
 */
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class GemChest30DayComponent : IComponent
    {
        public int currentPackValue;
        public int dayLeft;
        public GEM_CHEST_STATE gemChestState;
    }
}
