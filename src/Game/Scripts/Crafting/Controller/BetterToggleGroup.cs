/*
 * Makes a set of child Toggles behave as a radio group and reports the newly active one. The
 * toggles are collected once, lazily, and each gets a listener; when one turns on, the others are
 * switched off and OnChange fires. The Set methods pick a toggle by a data component on it and
 * turn it on, which runs through that same path.
 */
namespace BrataRen.MergeKingdom.UI
{
    using System.Collections.Generic;
    using Data;
    using UnityEngine;
    using UnityEngine.UI;

    public class BetterToggleGroup : MonoBehaviour
    {
        public delegate void ChangedEventHandler(Toggle newActive);

        public event ChangedEventHandler OnChange;

        /// <summary>
        /// Null until the toggles are first collected. After that the list is fixed, so toggles
        /// added later are not tracked.
        /// </summary>
        private List<Toggle> toggles;

        private void Awake()
        {
            this.GetToggles();
        }

        private List<Toggle> GetToggles()
        {
            if (this.toggles != null) return this.toggles;

            // The true argument includes inactive children, so tabs hidden at startup are still
            // grouped.
            this.toggles = new List<Toggle>(this.GetComponentsInChildren<Toggle>(true));
            foreach (var toggle in this.toggles)
            {
                var current = toggle;
                current.onValueChanged.AddListener(delegate(bool isOn)
                {
                    if (isOn)
                    {
                        this.OnToggleOn(current);
                    }
                });
            }

            return this.toggles;
        }

        /// <summary>
        /// Switching the other toggles off fires their listeners with false, which are ignored, so
        /// the method does not recurse.
        /// </summary>
        private void OnToggleOn(Toggle active)
        {
            foreach (var toggle in this.GetToggles())
            {
                if (toggle != active)
                {
                    toggle.isOn = false;
                }
            }

            if (this.OnChange != null)
            {
                this.OnChange(active);
            }
        }

        public void SetShopActiveToggle(ShopItemCategory category)
        {
            var target = this.GetToggles().Find(o =>
            {
                var data = o.GetComponent<ShopItemToggleGroupCategoryData>();
                return data != null && data.category == category;
            });

            if (target != null)
            {
                target.isOn = true;
            }
        }

        public void SetActiveToggle(CraftingCategory category, CraftingType type)
        {
            var toggleList = this.GetToggles();

            var target = toggleList.Find(o =>
            {
                var data = o.GetComponent<CraftingToggleGroupCategoryData>();
                return data != null && data.category == category && data.type == type;
            });

            // When no toggle matches both category and type, falls back to the first toggle whose
            // category matches.
            if (target == null)
            {
                target = toggleList.Find(o =>
                {
                    var data = o.GetComponent<CraftingToggleGroupCategoryData>();
                    return data != null && data.category == category;
                });
            }

            if (target != null)
            {
                target.isOn = true;
            }
        }

        public void SetTabsInteractable(bool isInteractable)
        {
            foreach (var toggle in this.GetToggles())
            {
                toggle.interactable = isInteractable;
            }
        }
    }
}
