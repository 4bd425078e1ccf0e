/*
 * Shows a details panel for gear entities tapped on the grid. TapUp on a gear writes its name,
 * power, minimum hero level, type icon and the icon and description of each property into the UI
 * data context, then attaches the "gearDetails" context UI to the gear's transform. TapDown and
 * StartDrag hide the panel of the last selected gear first. Every handler returns false, so the
 * gesture still reaches other handlers.
 */
using System;
using Entitas;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class GearDetailsController : IInitializeSystem, DragHandler, TapHandler
    {

        DataProvider dataProvider;
        ContextUIController contextUiController;

        /// <summary>
        /// The gear whose panel is open; null when none is shown, which makes hiding a no-op.
        /// </summary>
        Entity selected;


        public GearDetailsController(ContextUIController contextUiController)
        {
            this.contextUiController = contextUiController;
        }

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }


        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            HideGearDetailsForSelected();
            return false;
        }

        public bool Drag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            // Any press hides the current panel; on release only a gear opens a new one.
            HideGearDetailsForSelected();
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            ShowGearDetails(tapped);      
            return false;
        }

        void ShowGearDetails(Entity gear)
        {
            if (gear != null && gear.hasGameObject && gear.gameObject.type == GameObjectType.GEAR)
            {
                selected = gear;
                var gearData = dataProvider.GetGearData(gear.gameObject.id);
                var gameObjectDataVO = dataProvider.GetObject(gear.gameObject.id);
                UIDataContext.instance.SetValue("game.grid.gear.name", gameObjectDataVO.displayName);
                UIDataContext.instance.SetValue("game.grid.gear.level", gearData.gearPower);
                UIDataContext.instance.SetValue("game.grid.gear.minHeroLevel", gearData.minHeroLevel);
                UIDataContext.instance.SetValue("game.grid.gear.type.image", gearData.typeIcon);

                // propertyType.Count sets how many properties are shown, so propertyIcon,
                // propertyDescription and value need at least as many entries.
                for (int i = 0; i < gearData.propertyType.Count; i++) {
                    var icon = gearData.propertyIcon[i];
                    var description = gearData.propertyDescription[i];

                    var iconKey = "game.grid.gear.properties." + i + ".image";
                    var descKey = "game.grid.gear.properties." + i + ".description";

                    UIDataContext.instance.SetValue(iconKey, icon);
                    // Each description is used as a format string, with the matching value as its
                    // only argument.
                    UIDataContext.instance.SetValue(descKey, String.Format(description, gearData.value[i]));
                }

                // The list is built from the properties key prefix and the property count and
                // stored under that same prefix.
                var propList = UIDataContext.BuildCommaSeparatedList("game.grid.gear.properties", gearData.propertyType.Count);
                UIDataContext.instance.SetValue("game.grid.gear.properties", propList);

                contextUiController.AssignContextUI("gearDetails", selected.transform);
            }
        }

        void HideGearDetailsForSelected()
        {
            if (selected != null)
            {
                contextUiController.DisableContextUI(selected.transform);
                selected = null;
            }
        }

    }
}
