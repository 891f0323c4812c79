/*
 * Drives the running game frame by frame through Game.Play, whose callback gets the world and a
 * frame count starting at 1 and keeps the game going while it returns true. Each test moves the
 * player's PositionComponent and then reads the shared ComponentManager and TagManager lookups to
 * check spawn triggers, the enemies they create, and how those enemies move and fight. Locals
 * captured by the callback carry state from one frame to the next, so each test is a small state
 * machine over frames.
 */
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class SpawnTests
    {
        [Fact]
        public void WalkingOverASpawnPointBringsItsEnemiesOneAFrame()
        {
            Entity spawn = null;
            // Holds every enemy already checked, so that Except leaves only the copies that
            // appeared since the previous frame.
            var seen = new List<Entity>();
            Game.Play((world, frame) =>
            {
                if (frame == 1)
                {
                    // The second spawn point, at X 400, makes five copies.
                    spawn = ComponentManager.GetEntities<TriggerComponent>()[1];
                    ComponentManager.GetComponent<PositionComponent>("player").X = 400;
                    return true;
                }
                var blueprint = spawn.GetComponent<SpawnComponent>().Blueprint;
                var copies = TagManager.GetEntitiesByTag("enemies").Except(seen).ToList();
                // More than one new enemy in a single frame fails this, which enforces the
                // one-a-frame rule.
                Assert.InRange(copies.Count, 0, 1);
                foreach (var enemy in copies)
                {
                    // A new copy starts from the train stop, shifted by the spawn point's X.
                    var position = enemy.GetComponent<PositionComponent>();
                    var start = blueprint.GetComponent<PositionComponent>();
                    // With the 400 shift, a copy must land between start.X + 320 and start.X +
                    // 359, a window 40 units wide.
                    Assert.InRange(position.X, start.X + 400 - 80, start.X + 400 - 41);
                    Assert.InRange(position.Y, start.Y, start.Y + 39);
                    seen.Add(enemy);
                }
                if (frame < 20)
                    return true;

                // Frames 2 to 20 give the spawner nineteen frames, and exactly five copies must
                // have appeared in them.
                Assert.Equal(5, seen.Count);
                var payload = spawn.GetComponent<TriggerComponent>().Component;
                // The trigger's payload holds the same SpawnComponent instance the entity carries,
                // not a copy.
                Assert.Same(payload[0], spawn.GetComponent<SpawnComponent>());
                // The four-frame animation from frame 2 is listed and steps over the 16-pixel frames.
                var animation = spawn.GetComponent<AnimationComponent>();
                Assert.Same(payload[1], animation);
                Assert.Contains(spawn, ComponentManager.GetEntities<AnimationComponent>());
                // The animation must have moved off frame 0 by frame 20, or the texture check
                // below would prove little.
                Assert.NotEqual(0, animation.CurrentFrame);
                // For example, CurrentFrame 1 gives (1 + 2) * 16 = 48.
                Assert.Equal((animation.CurrentFrame + 2) * 16, spawn.GetComponent<RenderComponent>().RenderInfo.TextureCoord.X);
                return false;
            });
        }

        [Fact]
        public void ATriggerFiresStrictlyInsideItsBoxAndAppliesItsPayloadOnlyWhileHitIsUnderOne()
        {
            Entity spawn = null;
            var replaced = new SpawnComponent();
            Game.Play((world, frame) =>
            {
                var player = ComponentManager.GetComponent<PositionComponent>("player");
                if (frame == 1)
                {
                    // The first spawn point is 16 wide each side of X 150.
                    spawn = ComponentManager.GetEntities<TriggerComponent>()[0];
                    // 134 is exactly 150 - 16, the box's left edge, so the player is not strictly
                    // inside and Hit stays -1.
                    player.X = 134;
                }
                if (frame < 5)
                    return true;
                var trigger = spawn.GetComponent<TriggerComponent>();
                if (frame == 5)
                {
                    Assert.Equal(-1, trigger.Hit);
                    // One unit further in, the player is inside the box, so the trigger should
                    // fire by frame 10.
                    player.X = 135;
                }
                if (frame == 10)
                {
                    Assert.True(trigger.Hit >= 1);
                    // Hit is already 1 or more here, so the payload must not overwrite this
                    // replacement, which is checked at frame 15.
                    ComponentManager.SetComponent(spawn, replaced);
                }
                if (frame < 15)
                    return true;
                Assert.Same(replaced, spawn.GetComponent<SpawnComponent>());
                return false;
            });
        }

        [Fact]
        public void EnemiesFallLandWalkAtThePlayerAndHurtIt()
        {
            Entity enemy = null;
            float spawnedY = 0;
            int landed = 0, met = 0;
            Game.Play((world, frame) =>
            {
                var player = ComponentManager.GetComponent<PositionComponent>("player");
                if (frame == 1)
                    player.X = 150;
                // SingleOrDefault throws if two enemies exist, so this waits for exactly one enemy
                // to spawn.
                if (enemy == null)
                {
                    enemy = TagManager.GetEntitiesByTag("enemies").SingleOrDefault();
                    if (enemy != null)
                        spawnedY = enemy.GetComponent<PositionComponent>().Y;
                    return true;
                }
                var position = enemy.GetComponent<PositionComponent>();
                var velocity = enemy.GetComponent<VelocityComponent>();
                // Records the first frame on which the enemy is below the ground top with no
                // vertical speed.
                if (landed == 0)
                {
                    // Ground blocks span Y -420 to -235.
                    if (position.Y < -235 && velocity.DY == 0)
                        landed = frame;
                    return true;
                }
                if (frame == landed + 20)
                {
                    // A lower Y than at spawn shows that the enemy fell.
                    Assert.True(position.Y < spawnedY);
                    Assert.InRange(position.Y, -250, -235);
                    Assert.Equal(0, velocity.DY);
                    Assert.True(position.X > player.X);
                    Assert.Equal(0.5f, velocity.DX);
                    // Places the player 8 units from the enemy so that the two meet.
                    player.X = position.X - 8;
                    met = frame;
                }
                if (met == 0 || frame < met + 12)
                    return true;
                if (frame == met + 12)
                {
                    // Twelve frames after meeting, the enemy has stopped and has taken health from
                    // the player.
                    Assert.Equal(0, velocity.DX);
                    Assert.True(ComponentManager.GetComponent<FulComponent>("player").Health < 1000);
                }

                // A dead enemy's velocity is left to the physics: set just after one script tick,
                // it is only halved by the next.
                var ful = enemy.GetComponent<FulComponent>();
                if (world.CurrentFrame % 10 != 1)
                    return true;
                // The first matching tick marks the enemy dead, and the next one, ten frames
                // later, checks its speed.
                if (!ful.Dead)
                {
                    ful.Dead = true;
                    velocity.DX = 0.8f;
                    return true;
                }
                Assert.Equal(0.4f, velocity.DX);
                return false;
            });
        }
    }
}
