/*
 * Marker component with no fields; its presence on an entity is the whole signal.
 */
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class ExpansionPieceComponent : IComponent
    {
    }
}
