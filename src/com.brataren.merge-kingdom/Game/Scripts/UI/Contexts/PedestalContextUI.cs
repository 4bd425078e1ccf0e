/*
 * Fill bar whose icon sprite is replaced by the atlas sprite found for the given image bind path.
 */
using BrataRen.Framework.DataBinding.Core;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Context
{
    public class PedestalContextUI : FillBarContextUI
    {
        public Image iconImage;

        public void SetIcon(string iconPath)
        {
            Sprite icon = BrataRenAtlasManager.GetSpriteWithImageBindPath(iconPath);
            iconImage.sprite = icon;
        }
    }
}
