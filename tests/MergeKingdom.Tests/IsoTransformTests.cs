/*
 * Checks IsoTransform's mapping between grid coordinates, isometric world positions and screen
 * points under a placed camera. The first test goes round trip from a cell center to screen, back
 * to cart and back to the center over a 6×6 block. It also checks that an arbitrary screen point
 * stays in the same cell after snapping to that cell's center. The second test fixes the screen
 * direction of rows and columns.
 */
using BrataRen.Framework.IsoMath;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class IsoTransformTests
    {
        [Fact]
        public void ScreenPointMapsToTheCellWhoseCenterMapsBackToIt()
        {
            GameRun.Start("DraneDexMain");
            Camera camera = Camera.main;
            // The camera is moved and resized first, so the round trip goes through a non-default
            // projection.
            camera.transform.position = new Vector3(3f, -1f, -10f);
            camera.orthographicSize = 4f;
            var iso = new IsoTransform();

            for (int row = 0; row < 6; row++)
            {
                for (int col = 0; col < 6; col++)
                {
                    Vector2 center = iso.CartToIsoCenter(row, col);
                    Vector2 cart = iso.ScreenToCart(camera.WorldToScreenPoint(center));
                    // The center of cell (row, col) maps back to cart (row + 0.5, col + 0.5); for
                    // example, (2,3) gives (2.5, 3.5).
                    Assert.Equal(row + 0.5f, cart.x, 3);
                    Assert.Equal(col + 0.5f, cart.y, 3);
                    Assert.Equal(center, iso.CartToIsoCenter(cart));
                }
            }

            Vector2 screen = new Vector2(700f, 1100f);
            Vector2 touched = iso.ScreenToCart(screen);
            Vector2 cellCenter = iso.CartToIsoCenter(touched);
            Vector2 again = iso.ScreenToCart(camera.WorldToScreenPoint(cellCenter));
            // Truncating to int gives the cell index, which the touched point and its snapped
            // center have to share.
            Assert.Equal((int)touched.x, (int)again.x);
            Assert.Equal((int)touched.y, (int)again.y);
        }

        [Fact]
        public void HigherColumnLiesFurtherUpTheScreenAndHigherRowFurtherDown()
        {
            GameRun.Start("DraneDexMain");
            var iso = new IsoTransform();
            Camera camera = Camera.main;
            float y = camera.WorldToScreenPoint(iso.CartToIsoCenter(2, 2)).y;
            Assert.True(camera.WorldToScreenPoint(iso.CartToIsoCenter(2, 3)).y > y);
            Assert.True(camera.WorldToScreenPoint(iso.CartToIsoCenter(3, 2)).y < y);
        }
    }
}
