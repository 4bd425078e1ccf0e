/*
 * Tags a UI object with the crafting category and type it stands for.
 */
namespace BrataRen.MergeKingdom.UI
{
    using Data;
    using Meta;

    using UnityEngine;


    public class CraftingToggleGroupCategoryData : MonoBehaviour
    {
		public CraftingCategory category;
        public CraftingType type;
    }
}
