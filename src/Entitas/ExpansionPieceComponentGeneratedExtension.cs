/*
 * Exposes the ExpansionPiece flag component as a bool property: true adds a single static instance
 * that every flagged entity shares, and false removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly BrataRen.MergeKingdom.Components.ExpansionPieceComponent expansionPieceComponent = new BrataRen.MergeKingdom.Components.ExpansionPieceComponent();

        public bool isExpansionPiece {
            get { return HasComponent(GameComponentIds.ExpansionPiece); }
            set {
                // Assigning the current value does nothing, which keeps the add and remove calls
                // from repeating.
                if (value != isExpansionPiece) {
                    if (value) {
                        AddComponent(GameComponentIds.ExpansionPiece, expansionPieceComponent);
                    } else {
                        RemoveComponent(GameComponentIds.ExpansionPiece);
                    }
                }
            }
        }
    }
}
