using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class InputTests
    {
        [Fact]
        public void DragOnEmptyLandMovesTheCameraAgainstTheFinger()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Vector3 before = Camera.main.transform.position;
            host.Drag(540, 960, 240, 960);
            host.Wait(0.5f);
            Vector3 after = Camera.main.transform.position;
            Assert.True(after.x - before.x > 1f);
            Assert.Equal(before.y, after.y, 3);
        }

        [Fact]
        public void PinchZoomsWithinTheConfiguredBounds()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Assert.Equal(6f, Camera.main.orthographicSize, 3);
            host.Pinch(540, 960, 200, 600);
            Assert.True(Camera.main.orthographicSize < 6f);
            for (int i = 0; i < 5; i++)
                host.Pinch(540, 960, 100, 1000);
            Assert.Equal(3f, Camera.main.orthographicSize, 3);
            host.Pinch(540, 960, 1000, 100);
            Assert.True(Camera.main.orthographicSize > 3f);
        }
    }
}
