/*
 * Empty list-item binding for one crafting resource entry.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using Framework.DataBinding.UnityComponents;

    public class CraftingResourceComponent : ListItemComponentBinding
    {
    }
}
