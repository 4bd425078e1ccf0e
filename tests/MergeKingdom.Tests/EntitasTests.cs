/*
 * Tests Entitas pool behavior with the generated game components. Groups gain and lose an entity
 * as components are added, replaced or removed, a matcher listing the same components in another
 * order returns the same cached group, and retain or release fail for the wrong owner. Each test
 * builds its own pool with Pools.CreateGamePool.
 */
using Entitas;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class EntitasTests
    {
        [Fact]
        public void EntityShowsInAndLeavesTheGroupsThatMatchIt()
        {
            Pool pool = Pools.CreateGamePool();
            Group positioned = pool.GetGroup(GameMatcher.Position);
            Group movable = pool.GetGroup(Matcher.AllOf(GameMatcher.Position, GameMatcher.DirtyTween));
            // Position without DirtyTween, so among positioned entities this group is the
            // complement of movable.
            Group notMoving = pool.GetGroup(Matcher.AllOf(GameMatcher.Position).NoneOf(GameMatcher.DirtyTween));
            Entity entity = pool.CreateEntity();

            entity.AddPosition(Vector3.one);
            Assert.Equal(new[] { entity }, positioned.GetEntities());
            Assert.Equal(0, movable.count);
            Assert.Equal(new[] { entity }, notMoving.GetEntities());

            // Setting the flag component moves the entity from notMoving into movable.
            entity.isDirtyTween = true;
            Assert.Equal(new[] { entity }, movable.GetEntities());
            Assert.Equal(0, notMoving.count);

            // Replacing a component keeps group membership, and the group entity reads back the
            // new value.
            entity.ReplacePosition(Vector3.zero);
            Assert.Equal(new[] { entity }, movable.GetEntities());
            Assert.Equal(Vector3.zero, movable.GetEntities()[0].position.position);
            // Component order in AllOf does not matter: the pool returns the same group instance.
            Assert.Same(movable, pool.GetGroup(Matcher.AllOf(GameMatcher.DirtyTween, GameMatcher.Position)));

            entity.RemovePosition();
            Assert.Equal(0, positioned.count);
            Assert.Equal(0, movable.count);
            // Removing a component the entity does not have throws.
            Assert.Throws<EntitasException>(() => entity.RemovePosition());

            entity.AddPosition(Vector3.up);
            // Destroying an entity removes it from the pool and from every group it was in.
            pool.DestroyEntity(entity);
            Assert.False(pool.HasEntity(entity));
            Assert.Equal(0, positioned.count);
            Assert.Empty(pool.GetEntities(GameMatcher.DirtyTween));
        }

        [Fact]
        public void RetainAndReleaseFailForTheWrongOwner()
        {
            Entity entity = Pools.CreateGamePool().CreateEntity();
            object owner = new object();

            // A retain is per owner: retaining twice with the same owner throws, releasing with
            // another owner throws, and once released, the same owner cannot release again.
            entity.Retain(owner);
            Assert.Throws<EntityIsAlreadyRetainedByOwnerException>(() => entity.Retain(owner));
            Assert.Throws<EntityIsNotRetainedByOwnerException>(() => entity.Release(new object()));
            entity.Release(owner);
            Assert.Equal(0, entity.retainCount);
            Assert.Throws<EntityIsNotRetainedByOwnerException>(() => entity.Release(owner));
        }
    }
}
