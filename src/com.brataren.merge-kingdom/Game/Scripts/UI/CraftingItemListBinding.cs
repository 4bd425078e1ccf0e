/*
 * List item binding that also exposes a buy button for each crafting item.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Controller
{
    public class CraftingItemListBinding : ListItemComponentBinding
    {
        public Button buyButton;
    }
}
