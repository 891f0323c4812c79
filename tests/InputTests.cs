/*
 * Drives the running game with real key and mouse input through Game.Play and Game.Input. It then
 * checks movement, scrolling, killing an enemy, rapid fire, the fire flags and clearing a layer by
 * reading components, tags, the window title, console output and screen pixels. Each step returns
 * true to keep the frame loop going and false to close the window. Input reaches the window only
 * from the next frame, so each check sits some frames after its press.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Points the mouse at the middle of an enemy, undoing HidSystem's window-to-world maths for
        /// the player's position.
        /// </summary>
        private static string Aim(Entity enemy)
        {
            // Window x adds the half width 320 and undoes the scroll with -playerX + 100, since
            // the player sits 100 right of centre; window y flips the axis from 240. For an enemy
            // at (200, -240) with the player at X 150 this gives 200 + 8 + 320 - 150 + 100 = 478
            // and 240 - (-240 + 8 + 78) = 394.
            var position = enemy.GetComponent<PositionComponent>();
            float playerX = ComponentManager.GetComponent<PositionComponent>("player").X;
            return "mousemove --window $window " + (int)(position.X + 8 + 320 + (int)-playerX + 100) + " " +
                   (int)(240 - (position.Y + 8 + 78));
        }

        [Fact]
        public void DWalksThePlayerAndItsCompanionsWhileTheLayersScroll()
        {
            float start = 0;
            Game.Play((world, frame) =>
            {
                var position = ComponentManager.GetComponent<PositionComponent>("player");
                if (frame == 1)
                {
                    start = position.X;
                    // d is held from frame 1 to frame 40; start keeps the X that the later
                    // distance check compares against.
                    Game.Input(world, "keydown d");
                }
                if (frame == 40)
                {
                    Assert.True(position.X > start + 60);
                    var animation = ComponentManager.GetComponent<AnimationComponent>("player");
                    // Walking is expected to use four animation frames starting at frame 1.
                    Assert.Equal(4, animation.NoFrames);
                    Assert.Equal(1, animation.StartFrame);
                    // Every layer 3 sprite sits at the player's X, so the companions move with the
                    // player.
                    Assert.All(world.Map.Layers[3].Sprites, sprite => Assert.Equal(position.X, sprite.Position.X));
                    Game.Input(world, "keyup d");
                }
                // The later frames give the release and the scrolling time to settle before pixels
                // are read.
                if (frame < 70)
                    return true;

                // The player stays 100 right of the centre; the title scrolls at 0.485 of its pace.
                Assert.Equal(0x40c040, Game.Pixel(108, -160));
                // For the player at X 200 this is -300 - 97 + 100 = -297, so the pixels at -295
                // and -299 fall just inside and just outside the title's left edge.
                int titleLeft = -300 + (int)(-position.X * 0.485f) + 100;
                Assert.Equal(0xf0f0f0, Game.Pixel(titleLeft + 2, 190));
                Assert.Equal(0x203060, Game.Pixel(titleLeft - 2, 190));
                return false;
            });
        }

        [Fact]
        public void HoldingTheLeftButtonOnAnEnemyKillsItAndSpraysBlood()
        {
            // The sound engine writes "sound: " and the file name to the console, so console
            // output is captured to check the shot's sound; the finally block restores the console
            // even when an assertion fails.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            Entity enemy = null, blood = null;
            int killed = 0;
            float killedX = 0, bloodY = 0, bloodFrame = 0;
            PositionComponent bloodPosition = null;
            RenderComponent bloodRender = null;
            AnimationComponent bloodAnimation = null;
            try
            {
                Game.Play((world, frame) =>
                {
                    var cannon = TagManager.GetEntitiesByTag("player").Single();
                    if (frame == 1)
                        ComponentManager.GetComponent<PositionComponent>("player").X = 150;
                    if (enemy == null)
                    {
                        // Aims once the spawn point's only enemy has landed.
                        enemy = TagManager.GetEntitiesByTag("enemies").SingleOrDefault(e =>
                            e.GetComponent<PositionComponent>().Y < -235 && e.GetComponent<VelocityComponent>().DY == 0);
                        // The left button is pressed once, on the frame the landed enemy is found,
                        // and stays down until twelve frames after the kill.
                        if (enemy != null)
                            Game.Input(world, Aim(enemy) + " mousedown 1");
                        return true;
                    }
                    if (killed == 0)
                    {
                        // Waits frame by frame until the held button has marked the enemy's
                        // FulComponent Dead.
                        if (!enemy.GetComponent<FulComponent>().Dead)
                            return true;
                        killed = frame;
                        killedX = enemy.GetComponent<PositionComponent>().X;
                        // Right after the kill the enemy drifts with DX 1, the title counts one
                        // kill, and the spray is the single entity tagged blood, on layer 4.
                        Assert.Equal(1, enemy.GetComponent<VelocityComponent>().DX);
                        Assert.StartsWith("And resistance was futile. Kills:1 Health: ", world.Renderer.Title);
                        Assert.Contains("sound: " + Path.Combine(Application.StartupPath, "sound", "pang2.wav"), output.ToString());
                        blood = TagManager.GetEntitiesByTag("blood").Single();
                        bloodPosition = blood.GetComponent<PositionComponent>();
                        bloodRender = blood.GetComponent<RenderComponent>();
                        bloodAnimation = blood.GetComponent<AnimationComponent>();
                        Assert.Equal(4, bloodRender.LayerId);
                        bloodY = bloodPosition.Y;
                        // The spray's texture X at the kill is kept so that its animation can
                        // later be shown to have advanced.
                        bloodFrame = bloodRender.RenderInfo.TextureCoord.X;
                    }
                    // Twelve frames after the kill the cannon still shows three animation frames
                    // and the enemy is left of where it died; the button is released here.
                    if (frame == killed + 12)
                    {
                        Assert.Equal(3, cannon.GetComponent<AnimationComponent>().NoFrames);
                        Assert.True(enemy.GetComponent<PositionComponent>().X < killedX);
                        Game.Input(world, "mouseup 1");
                    }
                    // Twelve frames after the release the cannon's animation has stopped.
                    if (frame == killed + 24)
                        Assert.Equal(0, cannon.GetComponent<AnimationComponent>().NoFrames);

                    // Keeps running while the spray is still tagged blood.
                    if (TagManager.GetEntitiesByTag("blood").Contains(blood))
                        return true;
                    // The spray has animated once, fallen and been removed; so is the drifting enemy.
                    Assert.NotEqual(bloodFrame, bloodRender.RenderInfo.TextureCoord.X);
                    Assert.Equal(-1, bloodAnimation.Repeat);
                    Assert.True(bloodPosition.Y < Math.Min(bloodY, -254));
                    // Ends only once the enemy is no longer tagged and at least 24 frames have
                    // passed since the kill.
                    return TagManager.GetEntitiesByTag("enemies").Contains(enemy) || frame < killed + 24;
                });
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void TheRightButtonTurnsOnRapidFire()
        {
            Game.Play((world, frame) =>
            {
                var ful = ComponentManager.GetComponent<FulComponent>("player");
                if (frame == 1)
                {
                    // FireRate starts at 50; holding the right button at window point (320, 100)
                    // must lower it to 5 within nine frames.
                    Assert.Equal(50, ful.FireRate);
                    Game.Input(world, "mousemove --window $window 320 100 mousedown 3");
                    return true;
                }
                if (frame < 10)
                    return true;
                Assert.Equal(5, ful.FireRate);
                Game.Input(world, "mouseup 3");
                return false;
            });
        }

        [Fact]
        public void LettingGoOfTheButtonClearsEveryLeftFlagAndTheFireCounter()
        {
            Entity enemy = null;
            int pressed = 0;
            Game.Play((world, frame) =>
            {
                var cannon = TagManager.GetEntitiesByTag("player").Single();
                if (frame == 1)
                    ComponentManager.GetComponent<PositionComponent>("player").X = 150;
                // Waits for the first enemy to appear, then holds the left button and records that
                // frame as pressed.
                if (enemy == null)
                {
                    enemy = TagManager.GetEntitiesByTag("enemies").SingleOrDefault();
                    if (enemy == null)
                        return true;
                    pressed = frame;
                    Game.Input(world, "mousemove --window $window 320 100 mousedown 1");
                }
                if (frame < pressed + 5)
                    return true;
                // Five frames in, the player's and the cannon's Left flags and the fire counter
                // are set; the enemy's flag is set by hand so that the release must clear it too.
                if (frame == pressed + 5)
                {
                    Assert.True(ComponentManager.GetComponent<MouseComponent>("player").Left);
                    Assert.True(cannon.GetComponent<MouseComponent>().Left);
                    Assert.True(HidSystem.PassedFrames > 0);
                    enemy.GetComponent<MouseComponent>().Left = true;
                    Game.Input(world, "mouseup 1");
                }
                // Ten frames after the release every Left flag is false and PassedFrames is back
                // at -1, the same value Game.Reset gives it.
                if (frame < pressed + 15)
                    return true;
                Assert.False(ComponentManager.GetComponent<MouseComponent>("player").Left);
                Assert.False(cannon.GetComponent<MouseComponent>().Left);
                Assert.False(enemy.GetComponent<MouseComponent>().Left);
                Assert.Equal(-1, HidSystem.PassedFrames);
                return false;
            });
        }

        [Fact]
        public void SpaceClearsLayerEight()
        {
            Game.Play((world, frame) =>
            {
                if (frame == 3)
                {
                    // At frame 3 this point shows a colour that holding space for nine frames
                    // removes, leaving layer 8 empty and the background colour in its place.
                    Assert.Equal(0xc0c0c8, Game.Pixel(140, 138));
                    Game.Input(world, "keydown space");
                }
                if (frame < 12)
                    return true;
                Assert.Empty(world.Map.Layers[8].Sprites);
                Assert.Equal(0x203060, Game.Pixel(140, 138));
                Game.Input(world, "keyup space");
                return false;
            });
        }
    }
}
