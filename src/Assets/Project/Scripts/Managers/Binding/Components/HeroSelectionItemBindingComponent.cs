/*
 * List item binding that adds deploy and info button references, for other code to wire up.
 */
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.DataBinding.UnityComponents
{
    public class HeroSelectionItemBindingComponent : ListItemComponentBinding
    {
        public Button deploy;
        public Button info;
    }
}
