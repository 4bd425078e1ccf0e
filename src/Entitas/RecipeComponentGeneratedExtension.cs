/*
 * Adds typed recipe accessors to Entity, all keyed by GameComponentIds.Recipe: a getter, a
 * presence flag, and add, replace and remove calls that wrap the base component methods and return
 * the entity so calls can be chained.
 */
namespace Entitas {

    public partial class Entity {

        /// <summary>
        /// The getter reads and casts without a presence check, so callers test hasRecipe first.
        /// </summary>
        public BrataRen.MergeKingdom.Components.RecipeComponent recipe { get { return (BrataRen.MergeKingdom.Components.RecipeComponent)GetComponent(GameComponentIds.Recipe); } }

        public bool hasRecipe { get { return HasComponent(GameComponentIds.Recipe); } }

        public Entity AddRecipe(System.Collections.Generic.List<BrataRen.MergeKingdom.Components.Ingredient> newIngredients, BrataRen.MergeKingdom.Data.RecipeState newCurrentState, float newCooldown) {
            var component = new BrataRen.MergeKingdom.Components.RecipeComponent();
            component.ingredients = newIngredients;
            component.currentState = newCurrentState;
            component.cooldown = newCooldown;
            return AddComponent(GameComponentIds.Recipe, component);
        }

        /// <summary>
        /// Builds a new component instead of changing the stored one. The ingredients list is
        /// stored by reference, so later edits to the caller's list show through.
        /// </summary>
        public Entity ReplaceRecipe(System.Collections.Generic.List<BrataRen.MergeKingdom.Components.Ingredient> newIngredients, BrataRen.MergeKingdom.Data.RecipeState newCurrentState, float newCooldown) {
            var component = new BrataRen.MergeKingdom.Components.RecipeComponent();
            component.ingredients = newIngredients;
            component.currentState = newCurrentState;
            component.cooldown = newCooldown;
            return ReplaceComponent(GameComponentIds.Recipe, component);
        }

        public Entity RemoveRecipe() {
            return RemoveComponent(GameComponentIds.Recipe);
        }
    }
}
