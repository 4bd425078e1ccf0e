/*
 * Shows a context panel for the expedition item the player last tapped and tracks that single
 * selection in `selected`. Tapping a different item closes the old panel before opening the new
 * one. Tapping elsewhere, or starting a drag, closes the panel and clears the selection.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ExpeditionItemContextController : TapHandler, DragHandler
    {
        private ContextUIController contextUiController;
        private DataProvider dataProvider;
        /// <summary>
        /// The only expedition item whose context UI is open. It is null when nothing is shown.
        /// </summary>
        private Entitas.Entity selected;
        public ExpeditionItemContextController(ContextUIController contextUiController)
        {
            this.contextUiController = contextUiController;
             dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public bool TapDown(UnityEngine.Vector2 touchPos, Entitas.Entity tapped)
        {
            return false;
        }

        /// <summary>
        /// Only taps on an entity with a game object of type EXPEDITION_ITEM select it. When the
        /// same item is tapped again, the close step is skipped and the panel is reassigned with
        /// its values refreshed.
        /// </summary>
        public bool TapUp(UnityEngine.Vector2 touchPos, Entitas.Entity tapped)
        {
            if(tapped != null && tapped.hasGameObject && 
               tapped.gameObject.type == GameObjectType.EXPEDITION_ITEM)
            {
                if (selected != tapped)
                {
                    DisableContextUIForSelected();
                }
                selected = tapped;
                ShowContextUIForSelected();
            }
            else
            {
                DisableContextUIForSelected();
            }
            return false;
        }

        /// <summary>
        /// Any drag closes the open item panel.
        /// </summary>
        public bool StartDrag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            DisableContextUIForSelected();

            return false;
        }
        public bool Drag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            return false;
        }
        public bool EndDrag(UnityEngine.Vector2 touchPos, Entitas.Entity dragged)
        {
            return false;
        }

        // Context UI Management -----------------------------

        private void ShowContextUIForSelected()
        {
            // The panel is assigned on the item's transform, and the name, short description and
            // level from the item's object data are written to the expedition_item UI keys.
            if (selected != null)
            {
                contextUiController.AssignContextUI("expeditionItem", selected.transform);
                var dataVO = dataProvider.GetObject(selected.gameObject.id);

                UIDataContext.instance.SetValue("game.ui.expedition_item.name", dataVO.displayName);
                UIDataContext.instance.SetValue("game.ui.expedition_item.description", dataVO.shortDescription);
                UIDataContext.instance.SetValue("game.ui.expedition_item.level", dataVO.level);
            }
        }

        private void DisableContextUIForSelected()
        {
            // Clearing `selected` after disabling makes repeated calls harmless: a second call
            // finds null and does nothing.
            if(selected != null)
            {
                contextUiController.DisableContextUI(selected.transform);
                selected = null;
            }
        }
    }
}
