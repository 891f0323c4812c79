/*
 * Builds and runs the game. The constructor loads the map from escape.xml, prepares shaders,
 * textures and a vertex array per layer, uploads every layer once, hooks UpdateFrame to the
 * renderer's frame event, registers systems and entities, and calls Renderer.Run last. Systems
 * live in the static SystemManager, and entities are wired through SystemManager, ComponentManager
 * and TagManager, so SetupSystems must run before SetupEntities, which looks systems up by type.
 * Each frame, UpdateFrame updates the systems in a fixed order, counts the frame and re-uploads
 * the layers whose sprites change.
 */
using System.Collections.Generic;
using OpenTK;

using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Graphics;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;

using Render;

using OpenTK.Graphics.OpenGL;
using System.Windows.Forms;

namespace AndResistanceWasFutile
{
    public class World
    {
        public readonly Renderer Renderer;
        public Map Map;
        /// <summary>
        /// UpdateFrame adds one only after every system has updated, so systems read the previous
        /// frame's count during their Update.
        /// </summary>
        public int CurrentFrame;

        public IrrKlang.ISoundEngine Engine = new IrrKlang.ISoundEngine();

        public World(int width, int height)
        {

            Map = Map.Load(System.IO.Path.Combine(Application.StartupPath, "escape.xml"));
            Renderer = new Renderer(width, height, "Escape");
            Renderer.SetupScreen();
            // The returned shader id is kept only to hand to SetupUniforms below.
            int shaders = Renderer.SetupShaders();
            // Textures are loaded before InitLayer, which copies layer.TextureId into its batch;
            // loading them later would leave those batches with the layer's earlier TextureId.
            foreach (Layer layer in Map.Layers)
                layer.TextureId = Renderer.SetupTexture(layer.Path);
            Renderer.SetupUniforms(shaders);

            // Each layer first gets its vertex array, then an initial upload of its sprites;
            // layers that UpdateFrame does not list are drawn only from this upload.
            foreach (Layer layer in Map.Layers)
                InitLayer(layer);

            foreach (Layer layer in Map.Layers)
                UpdateStaticLayer(layer);

            // Subscribed only here; subscribing again in Restart would make UpdateFrame run twice
            // per frame.
            Renderer.UpdateFrame += UpdateFrame;

            SetupSystems();
            SetupEntities();
            // Called last, once the frame handler, systems and entities are all in place.
            Renderer.Run(60.0);

        }

        /// <summary>
        /// Reuses each layer's vertex array through InitLayer, re-uploads the sprites, then
        /// registers new systems and entities.
        /// </summary>
        public void Restart()
        {
            foreach (Layer layer in Map.Layers)
                InitLayer(layer);

            foreach (Layer layer in Map.Layers)
                UpdateStaticLayer(layer);

            SetupSystems();
            SetupEntities();
        }

        /// <summary>
        /// Registers one instance of each system, each holding this World; UpdateFrame sets the
        /// update order, not this registration order.
        /// </summary>
        private void SetupSystems()
        {
            SystemManager.RegisterSystem(new RenderSystem(this));
            SystemManager.RegisterSystem(new PositionSystem(this));
            SystemManager.RegisterSystem(new CollisionSystem(this));
            SystemManager.RegisterSystem(new PhysicsSystem(this));
            SystemManager.RegisterSystem(new HidSystem(this));
            SystemManager.RegisterSystem(new CameraSystem(this));
            SystemManager.RegisterSystem(new AnimationSystem(this));
            SystemManager.RegisterSystem(new ScriptSystem(this));
            SystemManager.RegisterSystem(new SpawnSystem(this));
        }

        /// <summary>
        /// Render data comes from sprite lists in layers 1, 2, 3 and 5, so the map needs sprites 0
        /// to 2 in layer 3 and sprite 0 in layer 2, or the indexing below throws.
        /// </summary>
        private void SetupEntities()
        {
            Entity player = new Entity();

            // Registered under the name "player"; the cannon below uses the same string as a tag
            // through RegisterEntityTag instead.
            TagManager.RegisterEntityName("player", player);
            ComponentManager.RegisterComponent(new MouseComponent(), player);
            ComponentManager.RegisterComponent(new KeyComponent(), player);
            ComponentManager.RegisterComponent(new FulComponent(), player);

            // The player draws sprite 0 of layer 3; the rabbit and cannon draw sprites 1 and 2 of
            // the same layer.
            SystemManager.GetSystem<RenderSystem>().RegisterEntity(player,
                new RenderComponent()
                {
                    LayerId = 3,
                    RenderInfo = Map.Layers[3].Sprites[0]
                }
            );

            // The rabbit and cannon below read the player's PositionComponent and
            // VelocityComponent, so the player must hold them by the time those lines run.
            SystemManager.GetSystem<PositionSystem>().RegisterEntity(player);
            SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(player);
            SystemManager.GetSystem<CollisionSystem>().RegisterEntity(player);
            SystemManager.GetSystem<HidSystem>().RegisterEntity(player);
            SystemManager.GetSystem<CameraSystem>().RegisterEntity(player);

            SystemManager.GetSystem<ScriptSystem>().RegisterEntity(player,
                new ScriptComponent()
                {
                    ScriptPath = System.IO.Path.Combine(Application.StartupPath, "player.txt")
                }
            );

            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(player,
                new AnimationComponent()
                {
                    NoFrames = 0,
                    Speed = 5f,
                    StartFrame = 0,
                    Repeat = 0
                }
            );

            //RABBIT

            Entity rabbit = new Entity();

            // The rabbit is handed the player's position and velocity components instead of new
            // ones and is registered only with the render and animation systems.
            rabbit.RegisterComponent(player.GetComponent<PositionComponent>());
            rabbit.RegisterComponent(player.GetComponent<VelocityComponent>());

            SystemManager.GetSystem<RenderSystem>().RegisterEntity(rabbit,
                 new RenderComponent()
                 {
                     LayerId = 3,
                     RenderInfo = Map.Layers[3].Sprites[1]
                 }
            );

            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(rabbit,
                new AnimationComponent()
                {
                    NoFrames = 6,
                    Speed = 5f,
                    StartFrame = 12,
                    Repeat = 10000
                }
            );

            //CANNON

            Entity cannon = new Entity();

            // The cannon also takes the player's position and velocity components and gets input
            // and its own cannon.txt script, but no physics or collision.
            TagManager.RegisterEntityTag("player", cannon);
            cannon.RegisterComponent(player.GetComponent<PositionComponent>());
            cannon.RegisterComponent(player.GetComponent<VelocityComponent>());
            ComponentManager.RegisterComponent(new MouseComponent(), cannon);
            ComponentManager.RegisterComponent(new KeyComponent(), cannon);

            SystemManager.GetSystem<HidSystem>().RegisterEntity(cannon);

            SystemManager.GetSystem<RenderSystem>().RegisterEntity(cannon,
                new RenderComponent()
                {
                    LayerId = 3,
                    RenderInfo = Map.Layers[3].Sprites[2]
                }
            );

            SystemManager.GetSystem<AnimationSystem>().RegisterEntity(cannon,
                new AnimationComponent()
                {
                    NoFrames = 0,
                    Speed = 5f,
                    StartFrame = 31,
                    Repeat = 0
                }
            );

            SystemManager.GetSystem<ScriptSystem>().RegisterEntity(cannon,
                new ScriptComponent()
                {
                    ScriptPath = System.IO.Path.Combine(Application.StartupPath, "cannon.txt")
                }
            );

            //BLOCKS

            foreach (Vertex v in Map.Layers[1].Sprites)
            {
                // One entity per layer 1 sprite, so that layer's sprite count sets the block
                // count; each block wraps its own Vertex, is tagged "block" and is marked solid.
                Entity block = new Entity();

                TagManager.RegisterEntityTag("block", block);
                ComponentManager.RegisterComponent(new SolidComponent(), block);

                SystemManager.GetSystem<RenderSystem>().RegisterEntity(block,
                    new RenderComponent()
                    {
                        LayerId = 1,
                        RenderInfo = v
                    }
                );

                SystemManager.GetSystem<PositionSystem>().RegisterEntity(block);
            }

            //PARALLAX

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 1,
                ParallaxFactorX = 0.25f,
                ParallaxFactorY = -0.01f
            }, new Entity());

            // Layers 1 to 9 each get one ParallaxComponent on its own entity, and layer 0 gets
            // none; only the layer 9 and layer 4 entities are named.
            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 2,
                ParallaxFactorY = 0.3f
            }, new Entity());

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 3,
                ParallaxFactorY = 0.3f
            }, new Entity());

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 5,
                ParallaxFactorY = 0.3f
            }, new Entity());

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 6,
                ParallaxFactorX = 1f,
                ParallaxFactorY = 0.3f
            }, new Entity());

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 7,
                ParallaxFactorX = 1.2f,
                ParallaxFactorY = 0.3f
            }, new Entity());

            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 8,
                ParallaxFactorX = 1.5f,
                ParallaxFactorY = 0.3f
            }, new Entity());

            // The title's ParallaxFactorY is set explicitly to 0f.
            Entity title = new Entity();

            TagManager.RegisterEntityName("title", title);
            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 9,
                ParallaxFactorX = 0.485f,
                ParallaxFactorY = 0f
            }, title);

            Entity parallax = new Entity();

            TagManager.RegisterEntityName("parallax", parallax);
            ComponentManager.RegisterComponent(new ParallaxComponent
            {
                LayerId = 4,
                ParallaxFactorY = 0.3f
            }, parallax);

            //TRAIN STOP

            Entity trainStop = new Entity();

            // The train stop serves as the Blueprint entity for every spawn trigger below.
            ComponentManager.RegisterComponent(new MouseComponent(), trainStop);

            SystemManager.GetSystem<RenderSystem>().RegisterEntity(trainStop,
                new RenderComponent()
                {
                    LayerId = 2,
                    RenderInfo = Map.Layers[2].Sprites[0]
                }
            );

            SystemManager.GetSystem<PositionSystem>().RegisterEntity(trainStop);

            //SPAWNS

            //Number of copies made by each spawn point
            List<int> spawnCopies = new List<int>
            {
                1, 
                5,
                10,
                40,
                70,
                30,
                200,
                20,
                50,
                400,
                1,
                1
            };

            // Spawn points are matched to counts by order in layer 5; spawnCopies holds twelve
            // entries, so a thirteenth sprite would make spawnCopies[i] throw
            // ArgumentOutOfRangeException.
            int i = 0;
            foreach (Vertex v in Map.Layers[5].Sprites)
            {
                // Each spawn gets position, render data and a SpawnComponent directly, plus a
                // TriggerComponent that carries a second SpawnComponent and an AnimationComponent
                // in a list.
                Entity spawn = new Entity();

                SystemManager.GetSystem<PositionSystem>().RegisterEntity(spawn);
                // Relies on PositionSystem.RegisterEntity having given the entity a
                // VelocityComponent; this zeroes its horizontal velocity.
                spawn.GetComponent<VelocityComponent>().DX = 0f;

                SystemManager.GetSystem<RenderSystem>().RegisterEntity(spawn,
                    new RenderComponent()
                    {
                        LayerId = 5,
                        RenderInfo = v
                    }
                );

                spawn.RegisterComponent(new SpawnComponent());

                ComponentManager.RegisterComponent(new TriggerComponent()
                {
                    Component = new List<IComponent>
                    {
                        new SpawnComponent()
                        {
                            // All spawns share the same Blueprint and differ only in Copies, taken
                            // by order: the third layer 5 sprite (i = 2) gets 10.
                            Blueprint = trainStop,
                            Copies = spawnCopies[i],
                        },
                        new AnimationComponent()
                        {
                            NoFrames = 4,
                            Speed = 5f,
                            StartFrame = 2
                        },
                    },

                    Entity = spawn,
                    Hit = -1

                }, spawn);

                // Advancing i once per sprite keeps it aligned with spawnCopies.
                i++;
            }
        }

        /// <summary>
        /// Physics runs before collision, input and scripts, positions and animation before the
        /// camera and render systems, and SpawnSystem last.
        /// </summary>
        private void UpdateFrame(object sender, FrameEventArgs e)
        {
            SystemManager.GetSystem<PhysicsSystem>().Update();
            SystemManager.GetSystem<CollisionSystem>().Update();
            SystemManager.GetSystem<HidSystem>().Update();
            SystemManager.GetSystem<ScriptSystem>().Update();
            SystemManager.GetSystem<PositionSystem>().Update();
            SystemManager.GetSystem<AnimationSystem>().Update();
            SystemManager.GetSystem<CameraSystem>().Update();
            SystemManager.GetSystem<RenderSystem>().Update();
            SystemManager.GetSystem<SpawnSystem>().Update();

            CurrentFrame++;

            // Only layers 2, 3, 4, 5 and 8 are re-uploaded each frame; the others keep the data
            // from UpdateStaticLayer in the constructor or Restart.
            UpdateDynamicLayer(Map.Layers[2]);
            UpdateDynamicLayer(Map.Layers[3]);
            UpdateDynamicLayer(Map.Layers[4]);
            UpdateDynamicLayer(Map.Layers[5]);
            UpdateDynamicLayer(Map.Layers[8]);
        }

        /// <summary>
        /// Uploads the layer's current sprites into its vertex array with the DynamicDraw hint; it
        /// differs from UpdateStaticLayer only in that hint.
        /// </summary>
        public void UpdateDynamicLayer(Layer layer)
        {
            VertexBatch batch = new VertexBatch
            {
                TexId = layer.TextureId,
                Size = 1000,
                VaoId = layer.VaoId,
            };

            Renderer.Render(batch, layer.Sprites, BufferUsageHint.DynamicDraw);
        }

        /// <summary>
        /// Same upload as UpdateDynamicLayer but with StreamDraw, run once per layer at setup and
        /// at restart.
        /// </summary>
        private void UpdateStaticLayer(Layer layer)
        {
            VertexBatch batch = new VertexBatch
            {
                TexId = layer.TextureId,
                Size = 1000,
                VaoId = layer.VaoId,
            };

            Renderer.Render(batch, layer.Sprites, BufferUsageHint.StreamDraw);
        }

        /// <summary>
        /// Renders an empty list only to have the renderer create the vertex array, which is then
        /// kept on the layer for later uploads; on a restart the layer's array is emptied and reused.
        /// </summary>
        private void InitLayer(Layer layer)
        {
            VertexBatch batch = new VertexBatch
            {
                TexId = layer.TextureId,
                Size = 1000,
                VaoId = layer.VaoId
            };

            Renderer.Render(batch, new List<Vertex>(), BufferUsageHint.DynamicDraw);

            layer.VaoId = batch.VaoId;
        }
    }
}
