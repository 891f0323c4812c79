/*
 * Checks scripting and keyboard movement in the running game. The first test writes a two-function
 * script to a temp file and reads the console to see which components the script was handed and
 * how often Update ran. The second test holds a, then w, then no key, and checks the player's
 * velocity and animation.
 */
using System;
using System.IO;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void AScriptGetsItsComponentsAndThePlayersThenUpdateEveryTenthFrame()
        {
            string path = Path.GetTempFileName();
            // Add dumps each component name it is handed and Update dumps "update", so the console
            // lines show the order of the calls.
            File.WriteAllText(path, "function Add(name, component) Dump(name) end\nfunction Update() Dump('update') end\n");
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            int registered = 0;
            try
            {
                Game.Play((world, frame) =>
                {
                    if (frame == 1)
                    {
                        var entity = new Entity();
                        ComponentManager.RegisterComponent(new KeyComponent(), entity);
                        SystemManager.GetSystem<ScriptSystem>().RegisterEntity(entity, new ScriptComponent { ScriptPath = path });
                        // The world's frame at registration is where the count of expected updates
                        // begins.
                        registered = world.CurrentFrame;
                    }
                    if (frame < 35)
                        return true;

                    var lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    // The script first gets the entity's own two components, then three of the
                    // player's, named with a "player" prefix.
                    Assert.Equal(new[]
                    {
                        "out: KeyComponent", "out: ScriptComponent", "out: playerPositionComponent",
                        "out: playerAnimationComponent", "out: playerFulComponent"
                    }, lines.Take(5));
                    // Update is expected on each frame divisible by ten from registration up to,
                    // but not including, the current frame; from frame 7 to frame 41 those are 10,
                    // 20, 30 and 40, which is four lines.
                    int ticks = Enumerable.Range(registered, world.CurrentFrame - registered).Count(f => f % 10 == 0);
                    Assert.Equal(Enumerable.Repeat("out: update", ticks), lines.Skip(5));
                    return false;
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void APlayerWalksLeftRunsRightWithWAndStandsStillWithNoKey()
        {
            Game.Play((world, frame) =>
            {
                var velocity = ComponentManager.GetComponent<VelocityComponent>("player");
                var animation = ComponentManager.GetComponent<AnimationComponent>("player");
                if (frame == 1)
                    Game.Input(world, "keydown a");
                if (frame == 25)
                {
                    // After a has been held for 24 frames, DX is 1 and the walk uses four frames;
                    // holding w next must give DX -2.
                    Assert.Equal(1, velocity.DX);
                    Assert.Equal(4, animation.NoFrames);
                    Game.Input(world, "keyup a keydown w");
                }
                if (frame == 50)
                {
                    Assert.Equal(-2, velocity.DX);
                    Game.Input(world, "keyup w");
                }
                if (frame < 75)
                    return true;
                // With no key held, the player stops and its animation is reset to no frames at
                // frame 0.
                Assert.Equal(0, velocity.DX);
                Assert.Equal(0, animation.NoFrames);
                Assert.Equal(0, animation.StartFrame);
                return false;
            });
        }
    }
}
