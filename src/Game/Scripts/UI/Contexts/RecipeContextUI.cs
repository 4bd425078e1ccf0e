/*
 * Recipe panel: binds the Complete button to one callback, clearing earlier listeners so repeated
 * calls do not stack, and subscribes callers to the ingredient list's item-created event.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static BrataRen.Framework.DataBinding.UnityComponents.ListComponentBinding;

namespace BrataRen.MergeKingdom.UI.Context {
    public class RecipeContextUI : ContextUI
    {
        public Button Complete;
        public ListComponentBinding ingredientListBinding;

        public void AddCallbackToComplete(UnityAction callback)
        {
            Complete.onClick.RemoveAllListeners();
            Complete.onClick.AddListener(callback);
        }

        public void AddCallbackToItemAdd(OnListItemsCreatedDelegate callback)
        {
            ingredientListBinding.OnListItemsCreatedEvent += callback;
        }
    }
}
