/*
 * Checks two entity rules without opening a window: a component is looked up by its full type
 * name, and an entity removed with SafeRemoveEntity stays listed until the next Flush. Each test
 * first calls Game.Reset so that static manager state left by earlier tests cannot leak in.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class EntityTests
    {
        [Fact]
        public void GetGenComponentFindsAComponentByItsFullTypeNameOnly()
        {
            Game.Reset();
            var entity = new Entity();
            var position = new PositionComponent();
            entity.RegisterComponent(position);

            Assert.Same(position, entity.GetGenComponent("AndResistanceWasFutile.Components.PositionComponent"));
            Assert.Throws<ArgumentNullException>(() => entity.GetGenComponent("PositionComponent"));
        }

        [Fact]
        public void SafeRemoveEntityWaitsForFlush()
        {
            Game.Reset();
            var blood = new Entity { Name = "spray" };
            TagManager.RegisterEntityName("spray", blood);
            TagManager.RegisterEntityTag("blood", blood);

            // Removal is only queued here, so the entity must still be listed under its tag until
            // Flush runs.
            TagManager.SafeRemoveEntity(blood);
            Assert.Contains(blood, TagManager.GetEntitiesByTag("blood"));

            TagManager.Flush();
            Assert.Empty(TagManager.GetEntitiesByTag("blood"));
            Assert.Throws<KeyNotFoundException>(() => TagManager.GetEntityByName("spray"));
        }
    }
}
