/*
 * Converts between world positions and grid coordinates on an isometric grid whose tiles are 1
 * unit wide and 0.5 high.
 */
using UnityEngine;

namespace BrataRen.Framework.IsoMath
{
	public class IsoTransform
	{
		private const float TILE_WIDTH = 1f;
		private const float TILE_HEIGHT = 0.5f;

		public Vector2 ScreenToCart(Vector2 screenPos)
		{
			return WorldToCart(Camera.main.ScreenToWorldPoint(screenPos));
		}

		public Vector2 WorldToCart(Vector3 worldPos)
		{
			float x = worldPos.x / TILE_WIDTH;
			float y = worldPos.y / TILE_HEIGHT;
			// This is the inverse of CartToIso. For example, world (1, 0.5) gives x 1 and y 1, so
			// grid (0, 2), and CartToIso maps (0, 2) back to (1, 0.5).
			return new Vector2(x - y, x + y);
		}

		private Vector2 CartToIso(Vector2 cartPos)
		{
			return new Vector2((cartPos.x + cartPos.y) * TILE_WIDTH / 2f, (cartPos.y - cartPos.x) * TILE_HEIGHT / 2f);
		}

		public Vector2 CartToIsoCenter(int row, int column)
		{
			// Adding 0.5 targets the tile's centre rather than its corner.
			return CartToIso(new Vector2(row + 0.5f, column + 0.5f));
		}

		public Vector2 CartToIsoCenter(Vector2 cartPos)
		{
			return CartToIsoCenter(Mathf.FloorToInt(cartPos.x), Mathf.FloorToInt(cartPos.y));
		}
	}
}
