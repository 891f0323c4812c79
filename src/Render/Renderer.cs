using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using PixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

namespace Render
{
    /// <summary>
    /// Game window that draws sprite batches with one shader program. One unit is one pixel, the
    /// origin is the window's centre and Y points up.
    /// </summary>
    public class Renderer : GameWindow
    {
        private const string VertexShader = @"#version 130
in vec2 position;
in vec2 texCoord;
uniform vec2 screen;
uniform vec2 offset;
uniform vec2 textureSize;
out vec2 uv;
void main()
{
    gl_Position = vec4((position + offset) * 2.0 / screen, 0.0, 1.0);
    uv = texCoord / textureSize;
}";

        private const string FragmentShader = @"#version 130
in vec2 uv;
uniform sampler2D image;
out vec4 color;
void main()
{
    color = texture(image, uv);
}";

        /// <summary>
        /// Each sprite is two triangles of x, y, u, v.
        /// </summary>
        private const int VerticesPerSprite = 6;
        private const int FloatsPerVertex = 4;

        /// <summary>
        /// A vertex array made by Render, with its buffer, texture and vertex count.
        /// </summary>
        private class Batch
        {
            public int VaoId;
            public int VboId;
            public int TexId;
            public int Count;
        }

        /// <summary>
        /// Drawn in the order they were made; a batch's index is the layer that UpdateUniform
        /// names.
        /// </summary>
        private readonly List<Batch> _batches = new List<Batch>();
        private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        /// <summary>
        /// Per-layer uniform values by name, then by layer; a layer without a value gets zero.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, Vector2>> _layerUniforms =
            new Dictionary<string, Dictionary<int, Vector2>>();

        private int _program;
        private int _textureSizeLocation;

        public Renderer(int width, int height, string title)
            : base(width, height, GraphicsMode.Default, title)
        {
        }

        public void SetupScreen()
        {
            GL.Viewport(0, 0, ClientSize.Width, ClientSize.Height);
            GL.ClearColor(Color.Black);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        }

        public int SetupShaders()
        {
            int program = GL.CreateProgram();
            GL.AttachShader(program, CompileShader(ShaderType.VertexShader, VertexShader));
            GL.AttachShader(program, CompileShader(ShaderType.FragmentShader, FragmentShader));
            GL.BindAttribLocation(program, 0, "position");
            GL.BindAttribLocation(program, 1, "texCoord");
            GL.LinkProgram(program);

            int status;
            GL.GetProgram(program, GetProgramParameterName.LinkStatus, out status);
            if (status == 0)
                throw new InvalidOperationException(GL.GetProgramInfoLog(program));
            return program;
        }

        private static int CompileShader(ShaderType type, string source)
        {
            int shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);

            int status;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out status);
            if (status == 0)
                throw new InvalidOperationException(GL.GetShaderInfoLog(shader));
            return shader;
        }

        /// <summary>
        /// Loads the image into a repeating texture, so frames past its width wrap around.
        /// </summary>
        public int SetupTexture(string path)
        {
            using (var bitmap = new Bitmap(path))
            {
                int id = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, id);

                // Row 0 of the bitmap is its top, so texture y grows downwards like TextureCoord.
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
                    PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                bitmap.UnlockBits(data);

                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.Repeat);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.Repeat);

                _textures.Add(id, new Texture { Id = id, Width = bitmap.Width, Height = bitmap.Height });
                return id;
            }
        }

        public void SetupUniforms(int program)
        {
            _program = program;
            _textureSizeLocation = GL.GetUniformLocation(program, "textureSize");

            GL.UseProgram(program);
            GL.Uniform2(GL.GetUniformLocation(program, "screen"), new Vector2(ClientSize.Width, ClientSize.Height));
        }

        /// <summary>
        /// Keeps a vec2 uniform's value for one layer, set each time that layer is drawn. The
        /// renderer has one program, so the first argument is not used.
        /// </summary>
        public void UpdateUniform(int program, string name, Vector2 value, int layer)
        {
            if (!_layerUniforms.ContainsKey(name))
                _layerUniforms.Add(name, new Dictionary<int, Vector2>());
            _layerUniforms[name][layer] = value;
        }

        /// <summary>
        /// Uploads at most batch.Size sprites; a batch whose VaoId names no array made here gets a
        /// new vertex array, which is drawn every frame from then on.
        /// </summary>
        public void Render(VertexBatch batch, List<Vertex> sprites, BufferUsageHint hint)
        {
            if (!_batches.Exists(b => b.VaoId == batch.VaoId))
                batch.VaoId = NewBatch();
            Batch drawn = _batches.Find(b => b.VaoId == batch.VaoId);

            int count = Math.Min(sprites.Count, batch.Size);
            var data = new float[count * VerticesPerSprite * FloatsPerVertex];
            int at = 0;
            void Put(float x, float y, float u, float v)
            {
                data[at++] = x;
                data[at++] = y;
                data[at++] = u;
                data[at++] = v;
            }
            for (int i = 0; i < count; i++)
            {
                Vertex s = sprites[i];
                float left = s.Position.X, bottom = s.Position.Y;
                float right = left + s.Size.X, top = bottom + s.Size.Y;
                Vector4 t = s.TextureCoord;
                Put(left, top, t.X, t.Y);
                Put(left, bottom, t.X, t.W);
                Put(right, bottom, t.Z, t.W);
                Put(left, top, t.X, t.Y);
                Put(right, bottom, t.Z, t.W);
                Put(right, top, t.Z, t.Y);
            }

            GL.BindBuffer(BufferTarget.ArrayBuffer, drawn.VboId);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(data.Length * sizeof(float)), data, hint);
            drawn.TexId = batch.TexId;
            drawn.Count = count * VerticesPerSprite;
        }

        private int NewBatch()
        {
            var drawn = new Batch { VaoId = GL.GenVertexArray(), VboId = GL.GenBuffer() };
            GL.BindVertexArray(drawn.VaoId);
            GL.BindBuffer(BufferTarget.ArrayBuffer, drawn.VboId);
            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, FloatsPerVertex * sizeof(float), 0);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, FloatsPerVertex * sizeof(float), 2 * sizeof(float));
            GL.BindVertexArray(0);

            _batches.Add(drawn);
            return drawn.VaoId;
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit);
            GL.UseProgram(_program);
            for (int layer = 0; layer < _batches.Count; layer++)
            {
                Texture texture = _textures[_batches[layer].TexId];
                GL.BindTexture(TextureTarget.Texture2D, texture.Id);
                GL.Uniform2(_textureSizeLocation, new Vector2(texture.Width, texture.Height));
                foreach (var uniform in _layerUniforms)
                {
                    Vector2 value;
                    uniform.Value.TryGetValue(layer, out value);
                    GL.Uniform2(GL.GetUniformLocation(_program, uniform.Key), value);
                }
                GL.BindVertexArray(_batches[layer].VaoId);
                GL.DrawArrays(PrimitiveType.Triangles, 0, _batches[layer].Count);
            }
            SwapBuffers();
        }
    }
}
