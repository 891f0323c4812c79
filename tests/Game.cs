using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    /// <summary>
    /// Starts the game the way Program.Main does and runs a test's steps inside its frame loop.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Clears the static managers, then runs World(640, 480), which returns only when its window
        /// closes. From its first frame on, step gets the world and the frame number after the
        /// game's own update, and the window closes once step returns false.
        /// </summary>
        public static void Play(Func<World, int, bool> step)
        {
            Reset();
            World world = null;
            bool started = false;
            int frame = 0;
            // The world is reached through its systems once World has registered them; the handler
            // is added before the frame loop starts or while it runs, and it then runs on the
            // game's own thread.
            var attach = new Thread(() =>
            {
                while (!started)
                {
                    try
                    {
                        world = (World)typeof(SpawnSystem).GetField("_world", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(SystemManager.GetSystem<SpawnSystem>());
                        world.Renderer.UpdateFrame += (sender, e) =>
                        {
                            Assert.True(++frame < 1200, "the test's steps did not end within 1200 frames");
                            if (!step(world, frame))
                                world.Renderer.Exit();
                        };
                        started = true;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(5);
                    }
                }
            }) { IsBackground = true };
            attach.Start();
            try
            {
                new World(640, 480);
            }
            finally
            {
                started = true;
                attach.Join();
                if (world != null)
                    world.Renderer.Dispose();
            }
        }

        /// <summary>
        /// Empties every static map and list of the managers and resets the fire counter.
        /// </summary>
        public static void Reset()
        {
            foreach (var type in new[] { typeof(ComponentManager), typeof(SystemManager), typeof(TagManager) })
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    (field.GetValue(null) as IDictionary)?.Clear();
                    (field.GetValue(null) as IList)?.Clear();
                }
            HidSystem.PassedFrames = -1;
        }

        /// <summary>
        /// Runs xdotool on the focused game window, as a player's keys and mouse would reach it;
        /// the window sees the input from the next frame on.
        /// </summary>
        public static void Input(World world, string arguments)
        {
            var xdotool = Process.Start(new ProcessStartInfo("xdotool", ("windowfocus --sync $window " + arguments)
                .Replace("$window", world.Renderer.WindowInfo.Handle.ToString())) { UseShellExecute = false });
            xdotool.WaitForExit();
        }

        /// <summary>
        /// The colour shown at a screen point as 0xRRGGBB, with the origin at the window's centre
        /// and Y up.
        /// </summary>
        public static int Pixel(float x, float y)
        {
            var rgba = new byte[4];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels((int)x + 320, (int)y + 240, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
            return rgba[0] << 16 | rgba[1] << 8 | rgba[2];
        }
    }
}
