/*
 * Unity component that holds a shop item category on its GameObject.
 */
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.UI
{
	public class ShopItemToggleGroupCategoryData : MonoBehaviour
	{
		public ShopItemCategory category;
	}
}
