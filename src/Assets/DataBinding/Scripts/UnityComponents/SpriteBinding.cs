/*
 * Drives a SpriteRenderer from the bound Sprite. A string starting with '@' is loaded through
 * LoadResource.
 */
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{
	using UnityEngine;
	
	public class SpriteBinding : ComponentBinding<SpriteRenderer, Sprite>
	{
		/// <summary>
		/// Looks in the atlas manager first, then falls back to Resources.Load.
		/// </summary>
		protected override Sprite LoadResource(string path)
		{
			DBLogger.LogWarning("Attempting to load sprite from path: " + path + " on object: " + gameObject.name + " with context path: " + ContextPath);
			var sprite = BrataRenAtlasManager.GetSprite(path);
			if (sprite != null)
				return sprite;
			sprite = Resources.Load<Sprite>(path);
			return sprite;
		}
		
		/// <summary>
		/// A null value clears the sprite but leaves the renderer enabled.
		/// </summary>
		protected override void OnValueChanged(Sprite value)
		{
			component.sprite = value;
		}
	}
}
