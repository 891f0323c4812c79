/*
 * Turns keyboard and mouse state into game state each frame. Held W, A or D is written as a letter
 * to each registered entity's key component, and the right button sets the player's fire rate. A
 * held left button fires throttled shots that hit-test the cursor against each tagged enemy's
 * 16-unit box. The first hit on an enemy marks it dead, raises the kill count in the window title
 * and spawns a blood entity wired into the position, physics, render and animation systems.
 * Releasing a mouse button clears the Left flags and resets the shared frame counter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using Render;
using Key = OpenTK.Input.Key;

namespace AndResistanceWasFutile.Systems
{
    public class HidSystem : ISystem
    {
        /// <summary>
        /// Filled only by RegisterEntity, and Update iterates it directly, so a registration must
        /// come before the first Update.
        /// </summary>
        private List<Entity> _entities;
        private readonly World _world;

        /// <summary>
        /// Frame counter for the firing cadence. It is static because the static MouseUp handler
        /// resets it to -1.
        /// </summary>
        public static int PassedFrames = -1;

        private readonly MouseDevice _m;
        private readonly KeyboardDevice _k;

        /// <summary>
        /// Enemies already counted as kills. A later hit on one still marks it dead but adds no
        /// kill and no blood.
        /// </summary>
        List<Entity> _killedEnemies=new List<Entity>();
        int _kills=0;
        public HidSystem(World world)
        {
            _world = world;
            _m = _world.Renderer.Mouse;
            _k = _world.Renderer.Keyboard;

            _m.ButtonUp += MouseUp;
        }

        /// <summary>
        /// Runs for any button release, not only the left one. The entity named "player" is cleared
        /// separately from the "player" tag. PassedFrames returns to -1, so the next press starts
        /// the cadence over.
        /// </summary>
        private static void MouseUp(object sender, MouseButtonEventArgs e)
        {
            foreach (Entity entity in Managers.TagManager.GetEntitiesByTag("enemies"))
            {
                entity.GetComponent<Components.MouseComponent>().Left = false;
            }
            foreach (Entity entity in Managers.TagManager.GetEntitiesByTag("player"))
            {
                entity.GetComponent<Components.MouseComponent>().Left = false;
            }
            Managers.TagManager.GetEntityByName("player").GetComponent<Components.MouseComponent>().Left = false;
            PassedFrames = -1;
        }
        public void Update()
        {
            // A new list is assigned, so any other holder of the old list keeps its sprites.
            if (_k[Key.Space])
            {
                _world.Map.Layers[8].Sprites=new List<Vertex>();
            }
                foreach (Entity entity in _entities)
                {
                    // The key is reset first and W, A, D are checked in that order, so the last
                    // held one wins: W and D together leave "d", and none held leaves "".
                    entity.GetComponent<Components.KeyComponent>().Key = "";
                    if (_k[Key.W]) entity.GetComponent<Components.KeyComponent>().Key = "w";
                    if (_k[Key.A]) entity.GetComponent<Components.KeyComponent>().Key = "a";
                    if (_k[Key.D]) entity.GetComponent<Components.KeyComponent>().Key = "d";

                    if (_m[MouseButton.Right])
                    {

                        // This changes the named player's fire rate, not the looping entity's.
                        Managers.TagManager.GetEntityByName("player").GetComponent<Components.FulComponent>().FireRate = 5;
                    }
                    if (_m[MouseButton.Left])
                    {

                        entity.GetComponent<Components.MouseComponent>().Left = true;

                        // Fires only when PassedFrames is a multiple of FireRate, which must be
                        // nonzero. From -1 at rate 5: -1 % 5 is -1, so the first held frame only
                        // counts up to 0. The next frame fires, 1 to 4 skip, and 5 fires. At rate
                        // 1, -1 % 1 is 0, so the first frame fires.
                        if (PassedFrames%Managers.TagManager.GetEntityByName("player").GetComponent<Components.FulComponent>().FireRate != 0)
                        {
                            PassedFrames++;
                            // The break leaves the whole entity loop, so entities after this one
                            // get no key update this frame.
                            break;
                        }
                        PassedFrames++;
                        _world.Engine.Play2D(System.IO.Path.Combine(Application.StartupPath, "sound", "pang2.wav"), false);
                        // The camera is the firing entity's position, negated and truncated to
                        // int.
                        var camera = new Vector2((int)-entity.GetComponent<Components.PositionComponent>().X, (int)-entity.GetComponent<Components.PositionComponent>().Y);
                        // Moves the cursor to a centred origin with Y pointing up: a pointer at
                        // (320, 240) maps to (0, 0), and (320, 140) maps to (0, 100).
                        var mouseX = _m.X - 320;
                        var mouseY = (_m.Y - 240) * -1;
                        // Subtracting the negated camera adds the entity's X back, less 100. With
                        // entity X 50 and pointer X 400: 80 - (-50 + 100) = 30.
                        mouseX -= (int)camera.X+100;
                        // The camera Y is scaled by ParallaxFactorY of the component registered
                        // under "parallax". With camera Y -260 and factor 0.5, mouseY grows by
                        // 130.
                        mouseY -= (int)(camera.Y * Managers.ComponentManager.GetComponent<Components.ParallaxComponent>("parallax").ParallaxFactorY);
                        
                        foreach (Entity enemy in Managers.TagManager.GetEntitiesByTag("enemies"))
                        {
                            var pos = enemy.GetComponent<Components.PositionComponent>();
                            // Every enemy's Left flag is cleared on each shot, so afterwards only
                            // enemies hit by this shot have it set.
                            enemy.GetComponent<Components.MouseComponent>().Left = false;
                            // The bounds are strict, so a cursor exactly on an edge of the 16 by
                            // 16 box misses.
                            if (mouseX > pos.X && mouseX < pos.X + 16 && mouseY > pos.Y && mouseY < pos.Y + 16)
                            {
                                enemy.GetComponent<Components.FulComponent>().Dead = true;
                                enemy.GetComponent<Components.VelocityComponent>().DX = 1;
                                enemy.GetComponent<Components.MouseComponent>().Left = true;

                                // Repeat hits on the same enemy skip the title and the blood.
                                if (_killedEnemies.Contains(enemy))
                                {
                                    continue;
                                }
                                _killedEnemies.Add(enemy);
                                // The pre-increment puts the new count in the title, so it shows
                                // the kills so far.
                                _world.Renderer.Title = "And resistance was futile. Kills:" + ++_kills +" Health: " +Managers.TagManager.GetEntityByName("player").GetComponent<Components.FulComponent>().Health;
                                
                                Entity bloodSpray;

                                // With StartFrame below 3, the three CurrentFrame tests (below 2;
                                // 2 or more but not 3; exactly 3) cannot overlap, so exactly one
                                // spray is made. Their sprays differ only in animation start: 5,
                                // 0, or 10 with 8 frames. StartFrame 3 gets no blood.
                                if (enemy.GetComponent<Components.AnimationComponent>().StartFrame < 3&&enemy.GetComponent<Components.AnimationComponent>().CurrentFrame<2)
                                {
                                    bloodSpray = new Entity();

                                    Managers.TagManager.RegisterEntityTag("blood", bloodSpray);

                                    Managers.SystemManager.GetSystem<PositionSystem>().RegisterEntity(
                                        bloodSpray);
                                    Managers.SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(bloodSpray);
                                    // Render registration must come first. It creates the
                                    // PositionComponent from the template sprite's position, which
                                    // the following lines overwrite. Layer 4 needs at least one
                                    // sprite to act as the template.
                                    Managers.SystemManager.GetSystem<RenderSystem>().RegisterEntity(bloodSpray,
                                        new Components.RenderComponent
                                        {
                                            LayerId = 4,
                                            RenderInfo = _world.Map.Layers[4].Sprites[0]
                                        });
                                    bloodSpray.GetComponent<Components.PositionComponent>().X = pos.X-28;
                                    // The spray's Y is the cursor's world Y rather than the
                                    // enemy's. Its DX copies the enemy's, which was just set to 1.
                                    bloodSpray.GetComponent<Components.PositionComponent>().Y = mouseY - 10;

                                    bloodSpray.GetComponent<Components.VelocityComponent>().DX =
                                        enemy.GetComponent<Components.VelocityComponent>().DX;
                                    
                                    Managers.SystemManager.GetSystem<AnimationSystem>().RegisterEntity(bloodSpray,
                                        new Components.AnimationComponent
                                        {
                                            NoFrames = 5,
                                            Speed = 4f,
                                            StartFrame = 5,
                                            Repeat = 0
                                        });
                                }
                                 if (enemy.GetComponent<Components.AnimationComponent>().StartFrame < 3 && enemy.GetComponent<Components.AnimationComponent>().CurrentFrame >= 2 && enemy.GetComponent<Components.AnimationComponent>().CurrentFrame != 3)
                                 {
                                     bloodSpray = new Entity();

                                     Managers.TagManager.RegisterEntityTag("blood", bloodSpray);

                                     Managers.SystemManager.GetSystem<PositionSystem>().RegisterEntity(
                                         bloodSpray);
                                     Managers.SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(bloodSpray);
                                     Managers.SystemManager.GetSystem<RenderSystem>().RegisterEntity(bloodSpray,
                                         new Components.RenderComponent
                                         {
                                             LayerId = 4,
                                             RenderInfo = _world.Map.Layers[4].Sprites[0]
                                         });
                                     bloodSpray.GetComponent<Components.PositionComponent>().X = pos.X - 28;
                                     bloodSpray.GetComponent<Components.PositionComponent>().Y = mouseY - 10;

                                     bloodSpray.GetComponent<Components.VelocityComponent>().DX =
                                         enemy.GetComponent<Components.VelocityComponent>().DX;

                                     Managers.SystemManager.GetSystem<AnimationSystem>().RegisterEntity(bloodSpray,
                                         new Components.AnimationComponent
                                         {
                                             NoFrames = 5,
                                             Speed = 4f,
                                             StartFrame = 0,
                                             Repeat = 0
                                         });
                                 }
                                if (enemy.GetComponent<Components.AnimationComponent>().StartFrame < 3 && enemy.GetComponent<Components.AnimationComponent>().CurrentFrame == 3)
                               {
                                   bloodSpray = new Entity();

                                   Managers.TagManager.RegisterEntityTag("blood", bloodSpray);

                                   Managers.SystemManager.GetSystem<PositionSystem>().RegisterEntity(bloodSpray);
                                   Managers.SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(bloodSpray);
                                   Managers.SystemManager.GetSystem<RenderSystem>().RegisterEntity(bloodSpray,
                                       new Components.RenderComponent
                                       {
                                           LayerId = 4,
                                           RenderInfo = _world.Map.Layers[4].Sprites[0]
                                       });
                                   bloodSpray.GetComponent<Components.PositionComponent>().X = pos.X-28;
                                   bloodSpray.GetComponent<Components.PositionComponent>().Y = mouseY -10;

                                   bloodSpray.GetComponent<Components.VelocityComponent>().DX =
                                       enemy.GetComponent<Components.VelocityComponent>().DX;

                                   Managers.SystemManager.GetSystem<AnimationSystem>().RegisterEntity(bloodSpray,
                                       new Components.AnimationComponent
                                       {
                                           NoFrames = 8,
                                           Speed = 4f,
                                           StartFrame = 10,
                                           Repeat = 0
                                       });
                               }
                                // Enemies with StartFrame above 3 bleed only if the kill lands on
                                // a world frame divisible by 5. The kill counts once, so a kill on
                                // any other frame leaves no spray. This spray sits at the enemy's
                                // own Y, and no velocity is copied to it.
                                if (enemy.GetComponent<Components.AnimationComponent>().StartFrame > 3&&_world.CurrentFrame % 5 == 0)
                                {
                                    Entity spray = new Entity();

                                    Managers.TagManager.RegisterEntityTag("blood", spray);

                                    Managers.SystemManager.GetSystem<PositionSystem>().RegisterEntity(spray);
                                    Managers.SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(spray);
                                    Managers.SystemManager.GetSystem<RenderSystem>().RegisterEntity(spray,
                                        new Components.RenderComponent
                                        {
                                            LayerId = 4,
                                            RenderInfo = _world.Map.Layers[4].Sprites[0]
                                        });
                                    spray.GetComponent<Components.PositionComponent>().X = pos.X-20;
                                    spray.GetComponent<Components.PositionComponent>().Y = pos.Y;
                                    Managers.SystemManager.GetSystem<AnimationSystem>().RegisterEntity(spray,
                                        new Components.AnimationComponent
                                        {
                                            NoFrames = 4,
                                            Speed = 4f,
                                            StartFrame = 11,
                                            Repeat = 0
                                        });
                                }
                            }
                        }
                    }
                 }
        }

        /// <summary>
        /// Adds e once. The argument c is ignored, and a fresh VelocityComponent is registered on
        /// every call.
        /// </summary>
        public void RegisterEntity(Entity e, params Components.IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            Managers.ComponentManager.RegisterComponent(new Components.VelocityComponent(), e);
        }
     
    }
}
