/*
 * Game component for a pedestal: the object it contains and a charge count measured against a
 * target.
 */
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class HeroPedestalComponent : IComponent
    {
        public string containedObject;
        public int currentCharges;
        public int targetCharges;

        /// <summary>
        /// Example: 5 of 5 charges returns true, and any count above the target also returns true.
        /// </summary>
        public bool HasReachedMax()
        {
            return currentCharges >= targetCharges;
        }
    }
}
