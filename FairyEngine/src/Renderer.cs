/*
 * Wraps one GraphicsDevice behind a shared instance and provides what the engine draws with:
 * device creation or adoption, prebuilt rasterizer, depth and sampler states, viewport helpers,
 * draw calls that loop over effect passes, and name-keyed caches of effects, textures and fonts.
 * Initialize must run before any member that touches the device, because it sets the device, the
 * cached back-buffer size and the default states. State chosen through Wireframe,
 * EnableDepthBuffer and Wrap stays on the device until something changes it. The text helpers draw
 * strings with embedded {code} tokens through a caller's callback, measuring first when centring.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace FairyEngine
{
    public sealed class Renderer
    {
        private static readonly Renderer instance = new Renderer();
        /// <summary>
        /// Exposes the renderer's device to code that looks up an IGraphicsDeviceService, such as a
        /// ContentManager built from a service provider. Its four events get empty handlers in the
        /// constructor, so raising them would never hit a null delegate; this class never raises
        /// them.
        /// </summary>
        public class GfxService : IGraphicsDeviceService
        {
            private GraphicsDevice gfxDevice;
            #region IGraphicsDeviceService Members
            public GfxService(GraphicsDevice gfxDevice)
            {
                this.gfxDevice = gfxDevice;
                DeviceCreated = DoNothing;
                DeviceDisposing = DoNothing;
                DeviceReset = DoNothing;
                DeviceResetting = DoNothing;
            }

            public GraphicsDevice GraphicsDevice
            {
                get { return gfxDevice; }
            }

            public event EventHandler<EventArgs> DeviceCreated;

            public event EventHandler<EventArgs> DeviceDisposing;

            public event EventHandler<EventArgs> DeviceReset;

            public event EventHandler<EventArgs> DeviceResetting;
            #endregion

            private void DoNothing(object o, EventArgs args)
            {
            }
        }

        private GraphicsDevice device;
        /// <summary>
        /// The back-buffer size is copied at Initialize and not updated afterwards. Viewport
        /// clamping, percentage rectangles and text centring all use this stored size.
        /// </summary>
        private int deviceWidth;
        private int deviceHeight;
        private RasterizerState wireframeState;
        private RasterizerState solidState;
        private DepthStencilState depthEnabledState;
        private DepthStencilState depthDisabledState;
        private SamplerState wrapState;
        private SamplerState noWrapState;
        private SamplerState filterState;
        private SamplerState noFilterState;
        private bool wireframe = false;
        private bool debugHelp = false;
        /// <summary>
        /// When false, only DrawIndexedPrimitives acts on it, switching slot 0 to point sampling
        /// for the draw and restoring it afterwards.
        /// </summary>
        private bool filtering = true;
        /// <summary>
        /// Names registered by LoadDefaultEffects. Every name gets the same kind of effect: a
        /// BasicEffect with vertex colours on.
        /// </summary>
        private string[] defaultShaders = new string[] { "GouraudNoLight", "FixedColor", "TextureNoLight", "DualTexture" };

        /// <summary>
        /// Caches keyed by name. Storing under an existing name replaces the entry, and the
        /// replaced object is not disposed.
        /// </summary>
        private IDictionary<string, Effect> effects = new Dictionary<string, Effect>();
        private IDictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private IDictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();

        /// <summary>
        /// Creates no device; until Initialize runs, every member that uses the device has a null
        /// one.
        /// </summary>
        private Renderer()
        {
        }

        public static Renderer Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Call after Initialize, since the service captures the device held at that moment.
        /// </summary>
        public GfxService CreateGfxService()
        {
            return new GfxService(device);
        }

        public int DeviceWidth
        {
            get { return deviceWidth; }
        }

        public int DeviceHeight
        {
            get { return deviceHeight; }
        }

        /// <summary>
        /// Returns the same back-buffer height as DeviceHeight.
        /// </summary>
        public int FullHeight
        {
            get { return deviceHeight; }
        }

        public void Initialize(PresentationParameters presentationParams)
        {
            // This overload creates a device of its own on the default adapter with the HiDef
            // profile. The other overload adopts an existing device.
            device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, presentationParams);
            deviceWidth = presentationParams.BackBufferWidth;
            deviceHeight = presentationParams.BackBufferHeight;
            CreateDefaultRenderStates();
        }

        public void Initialize(GraphicsDevice device)
        {
            this.device = device;
            // The adopted device's current presentation size is recorded. The default states then
            // overwrite its sampler slots 0 and 1.
            deviceWidth = device.PresentationParameters.BackBufferWidth;
            deviceHeight = device.PresentationParameters.BackBufferHeight;
            CreateDefaultRenderStates();
        }

        /// <summary>
        /// Builds parameters for a windowed 32-bit colour back buffer with 24-bit depth, no
        /// multisampling and one present per vertical refresh. Contents are discarded when a render
        /// target is switched. These are meant for the first Initialize overload.
        /// </summary>
        public static PresentationParameters WindowPresentationParameters(IntPtr windowHandle, int width, int height)
        {
            return new PresentationParameters()
            {
                BackBufferFormat = SurfaceFormat.Color,
                BackBufferHeight = height,
                BackBufferWidth = width,
                DepthStencilFormat = DepthFormat.Depth24,
                DeviceWindowHandle = windowHandle,
                IsFullScreen = false,
                MultiSampleCount = 0,
                PresentationInterval = PresentInterval.One,
                RenderTargetUsage = RenderTargetUsage.DiscardContents
            };
        }

        /// <summary>
        /// typeof(T) supplies the vertex declaration, so T must be a vertex type. WriteOnly means
        /// data is set but never read back.
        /// </summary>
        public VertexBuffer CreateVertexBuffer<T>(int vertexCount)
        {
            return new VertexBuffer(device, typeof(T), vertexCount, BufferUsage.WriteOnly);
        }

        /// <summary>
        /// typeof(T) picks the index size, short for 16-bit or int for 32-bit.
        /// </summary>
        public IndexBuffer CreateIndexBuffer<T>(int indexCount)
        {
            return new IndexBuffer(device, typeof(T), indexCount, BufferUsage.WriteOnly);
        }

        public SpriteBatch CreateSpriteBatch()
        {
            return new SpriteBatch(device);
        }

        // No point in implementing a RenderTarget wrapper class since
        // it would only wrap this single constructor.  :-)
        public RenderTarget2D CreateRenderTarget(int width, int height)
        {
            // No mipmaps, colour format and a 24-bit depth buffer, so 3D scenes can render into it
            // with depth testing.
            return new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24);
        }

        /// <summary>
        /// Builds each shared state object once; the toggles below only swap between these
        /// instances. Must run after the device exists, because it writes sampler slots 1 and 0.
        /// </summary>
        public void CreateDefaultRenderStates()
        {
            wireframeState = new RasterizerState()
            {
                FillMode = FillMode.WireFrame,
                CullMode = CullMode.None
            };

            // Solid fill culls clockwise-wound triangles, so front faces must wind
            // counter-clockwise to stay visible. Wireframe culls nothing, so back faces show too.
            solidState = new RasterizerState()
            {
                FillMode = FillMode.Solid,
                CullMode = CullMode.CullClockwiseFace
            };

            // LessEqual lets a fragment at exactly the stored depth pass, for example geometry
            // drawn twice at the same depth.
            depthEnabledState = new DepthStencilState()
            {
                DepthBufferEnable = true,
                DepthBufferFunction = CompareFunction.LessEqual,
                DepthBufferWriteEnable = true
            };

            depthDisabledState = new DepthStencilState()
            {
                DepthBufferEnable = false,
                DepthBufferWriteEnable = false
            };

            wrapState = new SamplerState()
            {
                AddressU = TextureAddressMode.Wrap,
                AddressV = TextureAddressMode.Wrap
            };

            noWrapState = new SamplerState()
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp
            };

            filterState = new SamplerState()
            {
                Filter = TextureFilter.Linear,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp
            };

            noFilterState = new SamplerState()
            {
                Filter = TextureFilter.Point,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp
            };

            // Slot 1 is set only here and no toggle touches it. It is the sampler a second
            // texture, such as DualTextureEffect's Texture2, is read through.
            SamplerState samplerState = new SamplerState();
            samplerState.Filter = TextureFilter.Point;
            samplerState.AddressU = samplerState.AddressV = TextureAddressMode.Clamp;
            device.SamplerStates[1] = samplerState;

            // Leaves slot 0 clamped until Wrap(true) is called.
            Wrap(false);
        }

        public bool Wireframe
        {
            get { return wireframe; }
            set
            {
                wireframe = value;
                // Applied to the device at once. Code that changes the rasterizer state later,
                // such as SpriteBatch.Begin, overrides it until this property is set again.
                device.RasterizerState = wireframe ? wireframeState : solidState;
            }
        }

        public bool DebugHelp
        {
            get { return debugHelp; }
            set { debugHelp = value; }
        }

        public void EnableDepthBuffer(bool enable)
        {
            device.DepthStencilState = enable ? depthEnabledState : depthDisabledState;
        }

        public void Wrap(bool wrap)
        {
            // Wrap and Filter both write slot 0, so whichever runs last wins. wrapState keeps the
            // default filter, while filterState and noFilterState both clamp.
            device.SamplerStates[0] = wrap ? wrapState : noWrapState;
        }

        public bool Filtering
        {
            get { return filtering; }
            set { filtering = value; }
        }

        private void Filter(bool filter)
        {
            device.SamplerStates[0] = filter ? filterState : noFilterState;
        }

        public void Clear(Color color)
        {
            // Depth is cleared to 1, the farthest value, so the LessEqual test passes for anything
            // drawn next.
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, color, 1, 128);
        }

        public void Present(Microsoft.Xna.Framework.Rectangle source, Microsoft.Xna.Framework.Rectangle destination,
                            IntPtr handle)
        {
            // MonoGame presents the whole back buffer to the game's own window, which is what the
            // full-screen source and destination of the game's window ask for.
            device.Present();
        }

        public void Present()
        {
            device.Present();
        }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            device.SetRenderTarget(renderTarget);
        }

        // This sets the viewport from (0,0) to (width, height),
        // withOUT altering the AspectRatio
        public void SetViewport(int width, int height)
        {
            // Clamped to the back buffer. For example, on a 1280x720 device, SetViewport(1920,
            // 500) gives 1280x500.
            width = Math.Min(width, deviceWidth);
            height = Math.Min(height, deviceHeight);

            Viewport viewPort = device.Viewport;
            viewPort.X = 0;
            viewPort.Y = 0;
            viewPort.Width = width;
            viewPort.Height = height;
            viewPort.MinDepth = 0;
            viewPort.MaxDepth = 1;
            device.Viewport = viewPort;
        }

        public void SetViewport(Microsoft.Xna.Framework.Rectangle rect)
        {
            Viewport viewPort = device.Viewport;
            viewPort.X = Math.Max(0, rect.X);
            viewPort.Y = Math.Max(0, rect.Y);
            // One pixel is added to width and height, treating rect's right and bottom edges as
            // inclusive, and the result is cut to what fits from the origin. For example, on
            // 800x480 with rect (700, 0, 199, 99): X is 700, width is min(200, 100) = 100, height
            // is 100.
            viewPort.Width = Math.Min(rect.Width + 1, deviceWidth - viewPort.X);
            viewPort.Height = Math.Min(rect.Height + 1, deviceHeight - viewPort.Y);
            viewPort.MinDepth = 0;
            viewPort.MaxDepth = 1;
            device.Viewport = viewPort;
        }

        public Microsoft.Xna.Framework.Rectangle ScreenRectangle(float x, float y, float width, float height)
        {
            Microsoft.Xna.Framework.Rectangle rect = Microsoft.Xna.Framework.Rectangle.Empty;
            // Inputs are fractions of the back buffer and are truncated toward zero. For example,
            // on 800x480, (0.5, 0.25, 0.5, 0.5) gives (400, 120, 400, 240).
            rect.X = (int)(x * deviceWidth);
            rect.Y = (int)(y * deviceHeight);
            rect.Width = (int)(width * deviceWidth);
            rect.Height = (int)(height * deviceHeight);
            return rect;
        }

        /// <summary>
        /// Unlike the pixel overloads, nothing is clamped here. The pixel rectangle is returned so
        /// callers can place other drawing inside it.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle SetViewportPercentage(float x, float y, float width, float height)
        {
            Microsoft.Xna.Framework.Rectangle rect = ScreenRectangle(x, y, width, height);
            Viewport viewPort = device.Viewport;
            viewPort.X = rect.X;
            viewPort.Y = rect.Y;
            viewPort.Width = rect.Width;
            viewPort.Height = rect.Height;
            viewPort.MinDepth = 0;
            viewPort.MaxDepth = 1;
            device.Viewport = viewPort;
            return rect;
        }

        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertexData, int primitiveCount, Effect fx)
            where T : struct, IVertexType
        {
            // Each pass applies its state and then draws the whole array from vertex 0, so with
            // several passes the geometry is drawn once per pass.
            foreach (EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(type, vertexData, 0, primitiveCount);
            }
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertexData, int vertexCount,
                                                 short[] indexData, int primitiveCount, Effect fx)
            where T : struct, IVertexType
        {
            foreach (EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(type, vertexData, 0, vertexCount, indexData, 0, primitiveCount);
            }
        }

        public void DrawIndexedPrimitives(PrimitiveType type, VertexBuffer vertexBuffer, int vertexCount,
                                          IndexBuffer indexBuffer, int primitiveCount, Effect fx)
        {
            // Both buffers are bound once before the passes. The draw then uses vertices 0 to
            // vertexCount - 1 and indices from 0.
            device.Indices = indexBuffer;
            device.SetVertexBuffer(vertexBuffer);
            // Saved before the loop so it can be restored. Point sampling is forced after each
            // Apply, so it is the last sampler state set before the draw. noFilterState also
            // clamps, so a wrapped texture draws clamped while filtering is off.
            SamplerState previous = device.SamplerStates[0];
            foreach (EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                if (!filtering)
                {
                    Filter(false);
                }
                device.DrawIndexedPrimitives(type, 0, 0, vertexCount, 0, primitiveCount);
            }
            // After drawing, slot 0 gets back the state chosen earlier, wrap included.
            if (!filtering)
            {
                device.SamplerStates[0] = previous;
            }
        }

        public void DrawPrimitives(PrimitiveType type, VertexBuffer vertexBuffer, int firstVertex, int primitiveCount,
                                   Effect fx)
        {
            device.SetVertexBuffer(vertexBuffer);
            foreach (EffectPass pass in fx.CurrentTechnique.Passes)
            {
                pass.Apply();
                // firstVertex offsets into the bound buffer; no index buffer is used.
                device.DrawPrimitives(type, firstVertex, primitiveCount);
            }
        }

        public void AddEffect(string name, Effect fx)
        {
            effects[name] = fx;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public Effect GetEffect(string name)
        {
            Effect effect;
            effects.TryGetValue(name, out effect);
            return effect;
        }

        // Create basic effects to use as templates for shaders
        public void LoadDefaultEffects(ContentManager contentMgr)
        {
            BasicEffect effect;
            foreach (string shader in defaultShaders)
            {
                // A separate effect per name, so changing one template's parameters leaves the
                // others as they are.
                effect = new BasicEffect(device);
                effect.VertexColorEnabled = true;
                AddEffect(shader, effect);
            }
        }

        public BasicEffect CreateBasicEffect(string name)
        {
            // Registers under name, replacing any effect already stored there.
            BasicEffect effect = new BasicEffect(device);
            AddEffect(name, effect);
            return effect;
        }

        public DualTextureEffect CreateDualTextureEffect(string name)
        {
            DualTextureEffect effect = new DualTextureEffect(device);
            AddEffect(name, effect);
            return effect;
        }

        /// <summary>
        /// Checks the cache first. On a miss it loads through the content pipeline and caches the
        /// result under name. A miss with a null contentMgr returns null.
        /// </summary>
        public Texture2D LoadTexture(ContentManager contentMgr, string name)
        {
            Texture2D texture;
            textures.TryGetValue(name, out texture);
            if (texture == null && contentMgr != null)
            {
                texture = contentMgr.Load<Texture2D>(name);
                if (texture != null)
                {
                    textures[name] = texture;
                }
            }
            return texture;
        }

        public SpriteFont LoadFont(ContentManager contentMgr, string name)
        {
            SpriteFont font;
            fonts.TryGetValue(name, out font);
            if (font == null)
            {
                // On a cache miss this needs a non-null contentMgr.
                font = contentMgr.Load<SpriteFont>(name);
                if (font != null)
                {
                    fonts[name] = font;
                }
            }
            return font;
        }

        public Texture2D LoadTexture(ContentManager contentMgr, string name, string extension)
        {
            Texture2D texture;
            textures.TryGetValue(name, out texture);
            if (texture == null && contentMgr != null)
            {
                // Reads the raw image file. For example, RootDirectory "Content", name "sky" and
                // extension ".png" give "Content/sky.png", so the extension must include its dot.
                // The texture is cached under name alone, so asking for the same name with another
                // extension returns the first texture.
                string path = contentMgr.RootDirectory + "/" + name + extension;
                // Open stream from phone's title container.
                using (System.IO.Stream titleStream = TitleContainer.OpenStream(path))
                {
                    // Create Texture from Stream.
                    texture = Texture2D.FromStream(device, titleStream);
                }
                if (texture != null)
                {
                    textures[name] = texture;
                }
            }
            return texture;
        }

        public Texture2D LoadTextureFromStream(Stream stream, string name, bool forceLoad)
        {
            Texture2D texture;
            textures.TryGetValue(name, out texture);
            // forceLoad decodes again even on a cache hit and replaces the entry. With a null
            // stream, the cached texture, or null, is returned.
            if (texture == null || forceLoad)
            {
                if (stream != null)
                {
                    texture = Texture2D.FromStream(device, stream);
                    if (texture != null)
                    {
                        textures[name] = texture;
                    }
                }
            }
            return texture;
        }

        public Texture2D LoadTextureFromStream(Stream stream, string name, bool forceLoad, int width, int height,
                                               bool zoom)
        {
            Texture2D texture;
            textures.TryGetValue(name, out texture);
            if (texture == null || forceLoad)
            {
                if (stream != null)
                {
                    // Decodes at the picture's own size, then ResizedTexture makes a new width x
                    // height texture and disposes the decoded one.
                    texture = ResizedTexture(Texture2D.FromStream(device, stream), width, height, zoom);
                    if (texture != null)
                    {
                        textures[name] = texture;
                    }
                }
            }
            return texture;
        }

        /// <summary>
        /// Gives the picture at width x height: stretched, or cropped to fill when zoom is set.
        /// </summary>
        private Texture2D ResizedTexture(Texture2D picture, int width, int height, bool zoom)
        {
            // With zoom set, a width or height of 0 divides by zero. Example: a 1000x500 picture
            // at 200x200 gives a source width of min(1000, 500) = 500, a height of min(500, 1000)
            // = 500, X = 250 and Y = 0. That is the centred square, cropped left and right.
            Rectangle source = picture.Bounds;
            if (zoom)
            {
                // Keeps the aspect ratio of the wanted size, centred on the picture.
                source.Width = Math.Min(picture.Width, picture.Height * width / height);
                source.Height = Math.Min(picture.Height, picture.Width * height / width);
                source.X = (picture.Width - source.Width) / 2;
                source.Y = (picture.Height - source.Height) / 2;
            }
            // The bound targets are saved and put back after drawing, so a caller in the middle of
            // rendering keeps its target. An empty list means the back buffer.
            RenderTargetBinding[] targets = device.GetRenderTargets();
            using (RenderTarget2D target = new RenderTarget2D(device, width, height))
            using (SpriteBatch batch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                // Opaque blending copies the scaled pixels unchanged. Linear clamp sampling
                // smooths the scaling without pulling colour in from the opposite edge.
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullNone);
                batch.Draw(picture, new Rectangle(0, 0, width, height), source, Color.White);
                batch.End();
                device.SetRenderTargets(targets);
                // Pixels are copied into a plain Texture2D because the render target is disposed
                // when the using block ends.
                Color[] pixels = new Color[width * height];
                target.GetData(pixels);
                Texture2D texture = new Texture2D(device, width, height);
                texture.SetData(pixels);
                picture.Dispose();
                return texture;
            }
        }

        /// <summary>
        /// Receives the pen position, the code without braces and the draw flag. It returns how far
        /// to move the pen, which is added as a vector, so a code may move the pen down as well as
        /// right.
        /// </summary>
        public delegate Vector2 DrawSpecialChr(Vector2 position, string chr, bool draw);

        /// <summary>
        /// Draws plain runs between {code} tokens and hands each code, braces stripped, to
        /// drawSpecialChr. With draw false, nothing is drawn and it only measures. Returns the end
        /// pen position. An unclosed '{' and the rest after it are drawn as plain text.
        /// </summary>
        public Vector2 DrawText(SpriteBatch sprite, SpriteFont font, string text, Vector2 position, Color color,
                                bool draw,
                                DrawSpecialChr drawSpecialChr)
        {
            Vector2 endPosition = position;
            int firstChr = 0;
            int lastChr = text.IndexOf('{', firstChr);
            // Trace for "ab{x}c": "ab" is drawn and the pen reaches the '{' at 2; the '}' is at 4,
            // so the code is "x"; the scan restarts at 5, no '{' remains, "c" is drawn, and the
            // loop ends. A "{}" pair passes an empty code.
            while (firstChr < text.Length)
            {
                if (lastChr < 0)
                {
                    lastChr = text.Length;
                }
                if (lastChr > firstChr)
                {
                    string textFrag = text.Substring(firstChr, lastChr - firstChr);
                    if (draw)
                    {
                        sprite.DrawString(font, textFrag, endPosition, color);
                    }
                    // The pen advances by the measured width even when not drawing, which is what
                    // makes the measuring pass match the drawing pass.
                    endPosition.X += font.MeasureString(textFrag).X;
                    firstChr = lastChr;

                    if (firstChr >= text.Length)
                    {
                        break;
                    }
                }
                if (lastChr == firstChr)
                {
                    int endCode = text.IndexOf('}', lastChr);
                    if (endCode < 0)
                    {
                        lastChr = text.Length;
                        continue;
                    }
                    string special = text.Substring(lastChr + 1, endCode - 1 - lastChr);
                    if (drawSpecialChr != null)
                    {
                        endPosition += drawSpecialChr(endPosition, special, draw);
                    }
                    firstChr = endCode + 1;
                    lastChr = text.IndexOf('{', firstChr);
                }
            }
            return endPosition;
        }

        /// <summary>
        /// Only the measuring pass depends on position.X; the drawn text always starts at
        /// (DeviceWidth - text width) / 2. Example: DeviceWidth 800, position.X 100 and text 200
        /// wide give an end of 300, free space of 400 and a shift of 200, so the text spans 300 to
        /// 500. drawSpecialChr runs twice per code, first with draw false.
        /// </summary>
        public void DrawCenteredText(SpriteBatch sprite, SpriteFont font, string text, Vector2 position, Color color,
                                     DrawSpecialChr drawSpecialChr)
        {
            // first pass for calculating the positioning
            Vector2 endPosition = DrawText(sprite, font, text, position, color, false, drawSpecialChr);
            // The text is endPosition.X - position.X wide and is centred on the screen, so the
            // shift from position.X is half of the width left over, less position.X.
            float freespaceX = deviceWidth * 1f - endPosition.X - position.X;
            // second pass for actually drawing the text
            DrawText(sprite, font, text, position + (freespaceX * .5f) * Vector2.UnitX, color, true, drawSpecialChr);
        }

        // For menu titles and captions
        public void DrawCenteredScaledTitle(SpriteBatch spriteBatch, SpriteFont font, string title, float yPosition,
                                            Color color,
                                            Texture2D background, Color bkgdColor, float defaultDeviceWidth)
        {
            // Scale is capped at 1, so titles shrink on narrower devices but never grow. Example:
            // device width 480 against a default of 800 gives 0.6, so a 400x50 title becomes
            // 240x30 and starts at X = 120. yPosition is a fraction of the device height.
            float scale = deviceWidth / defaultDeviceWidth;
            scale = Math.Min(scale, 1);
            Vector2 titleDimensions = font.MeasureString(title) * scale;
            Vector2 blank = Vector2.Zero;
            blank.X = deviceWidth - titleDimensions.X;
            blank.Y = deviceHeight - titleDimensions.Y;
            Vector2 titlePosition = (blank.X * Vector2.UnitX) * 0.5f + Vector2.UnitY * deviceHeight * yPosition;
            Microsoft.Xna.Framework.Rectangle titleBackgroundPos = Microsoft.Xna.Framework.Rectangle.Empty;
            titleBackgroundPos.X = (int)titlePosition.X;
            titleBackgroundPos.Y = (int)titlePosition.Y;
            titleBackgroundPos.Width = (int)titleDimensions.X;
            titleBackgroundPos.Height = (int)titleDimensions.Y;
            // Widens the background by 10 pixels on each side and leaves its height unchanged.
            titleBackgroundPos.Inflate(10, 0);
            // Drawn before the title, so with call-order sorting the title lands on top. The batch
            // must already have been begun by the caller.
            spriteBatch.Draw(background, titleBackgroundPos, bkgdColor);
            spriteBatch.DrawString(font, title, titlePosition, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
