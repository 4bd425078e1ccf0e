/*
 * Gives Entity typed access to the CoinBag component, keyed by GameComponentIds.CoinBag, which
 * stores a held amount as a double. Add and Replace build a new component for each call.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.CoinBagComponent coinBag { get { return (BrataRen.MergeKingdom.Components.CoinBagComponent)GetComponent(GameComponentIds.CoinBag); } }

        public bool hasCoinBag { get { return HasComponent(GameComponentIds.CoinBag); } }

        public Entity AddCoinBag(double newHeldAmount) {
            var component = new BrataRen.MergeKingdom.Components.CoinBagComponent();
            component.heldAmount = newHeldAmount;
            return AddComponent(GameComponentIds.CoinBag, component);
        }

        /// <summary>
        /// Changing the amount goes through a new component rather than editing the old one, so the
        /// earlier instance keeps its value.
        /// </summary>
        public Entity ReplaceCoinBag(double newHeldAmount) {
            var component = new BrataRen.MergeKingdom.Components.CoinBagComponent();
            component.heldAmount = newHeldAmount;
            return ReplaceComponent(GameComponentIds.CoinBag, component);
        }

        public Entity RemoveCoinBag() {
            return RemoveComponent(GameComponentIds.CoinBag);
        }
    }
}
