using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.DataBinding.UnityComponents
{
    /// <summary>
    /// List item binding that adds one select button reference, for other code to wire up.
    /// </summary>
    public class TeamSelectionItemBindingComponent : ListItemComponentBinding
    {
        public Button selectButton;
    }
}
