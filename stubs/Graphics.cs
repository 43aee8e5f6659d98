// Stand-in for XNA Framework 3.1 graphics: the renderer is not rebuilt. The device, effects,
// states and vertex types keep what is set on them and their draw calls draw nothing; Viewport
// projects, SpriteFont measures, Texture2D decodes and ResolveTexture2D saves for real.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
	public struct Color
	{
		public Color(byte r, byte g, byte b, byte a) : this()
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }
		public byte A { get; set; }

		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128, 255); } }
		public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
		public static Color SteelBlue { get { return new Color(70, 130, 180, 255); } }
		public static Color Tan { get { return new Color(210, 180, 140, 255); } }
		public static Color Maroon { get { return new Color(128, 0, 0, 255); } }

		public Vector3 ToVector3()
		{
			return new Vector3(R / 255f, G / 255f, B / 255f);
		}
	}

	public struct Viewport
	{
		public Viewport(int width, int height) : this()
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public float AspectRatio
		{
			get { return (float)Width / Height; }
		}

		public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			System.Numerics.Matrix4x4 lMatrix = (world * view * projection).Value;
			System.Numerics.Vector3 lVector = Transform(source, lMatrix);
			// Unlike XNA, the viewport's X and Y offsets and its MinDepth/MaxDepth range are not
			// applied. The result is as for a viewport at the origin with depth 0 to 1.
			return new Vector3((lVector.X + 1) * 0.5f * Width, (-lVector.Y + 1) * 0.5f * Height, lVector.Z);
		}

		public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
		{
			System.Numerics.Matrix4x4 lMatrix;
			System.Numerics.Matrix4x4.Invert((world * view * projection).Value, out lMatrix);
			source.X = source.X / Width * 2 - 1;
			source.Y = -(source.Y / Height * 2 - 1);
			System.Numerics.Vector3 lVector = Transform(source, lMatrix);
			return new Vector3(lVector.X, lVector.Y, lVector.Z);
		}

		private static System.Numerics.Vector3 Transform(Vector3 aSource, System.Numerics.Matrix4x4 aMatrix)
		{
			System.Numerics.Vector3 lVector = System.Numerics.Vector3.Transform(aSource.ToNumerics(), aMatrix);
			float lW = aSource.X * aMatrix.M14 + aSource.Y * aMatrix.M24 + aSource.Z * aMatrix.M34 + aMatrix.M44;
			return Math.Abs(lW - 1) < float.Epsilon ? lVector : lVector / lW;
		}
	}

	public enum DeviceType { Hardware, Reference }
	public enum SwapEffect { Discard }
	public enum SurfaceFormat { Color }
	public enum ImageFileFormat { Bmp, Jpg, Png }
	public enum DepthFormat { Depth24 }
	public enum PrimitiveType { LineList, LineStrip, TriangleList }
	public enum SpriteEffects { None }
	public enum FillMode { Solid }
	public enum CullMode { CullCounterClockwiseFace }
	public enum CompareFunction { LessEqual }
	public enum BlendFunction { Add, Max }
	public enum Blend { SourceAlpha, InverseSourceAlpha }
	public enum TextureAddressMode { Wrap }
	public enum VertexElementFormat { Vector2, Vector3, Color }
	public enum VertexElementMethod { Default }
	public enum VertexElementUsage { Position, Normal, Color, TextureCoordinate }

	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }
		event EventHandler DeviceCreated;
		event EventHandler DeviceDisposing;
		event EventHandler DeviceReset;
		event EventHandler DeviceResetting;
	}

	public class GraphicsAdapter
	{
		private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

		public static GraphicsAdapter DefaultAdapter
		{
			get { return defaultAdapter; }
		}
	}

	public class PresentationParameters
	{
		public bool IsFullScreen { get; set; }
		public int BackBufferCount { get; set; }
		public SwapEffect SwapEffect { get; set; }
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
	}

	public class GraphicsDevice : IDisposable
	{
		private Color clearColor;

		/// <summary>
		/// The adapter, device type and window handle are ignored, unlike XNA, which creates a
		/// device on that window. Only the back-buffer size is kept.
		/// </summary>
		public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
		{
			RenderState = new RenderState();
			SamplerStates = new SamplerStateCollection();
			Reset(presentationParameters);
		}

		public PresentationParameters PresentationParameters { get; private set; }
		public Viewport Viewport { get; private set; }
		public DepthStencilBuffer DepthStencilBuffer { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public RenderState RenderState { get; private set; }
		public SamplerStateCollection SamplerStates { get; private set; }

		public void Reset(PresentationParameters presentationParameters)
		{
			PresentationParameters = presentationParameters;
			Viewport = new Viewport(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		/// <summary>
		/// Only remembers the colour, unlike XNA, which clears the back buffer. ResolveBackBuffer
		/// hands this colour on, so a saved view is a plain fill.
		/// </summary>
		public void Clear(Color color)
		{
			clearColor = color;
		}

		public void Present() { }

		public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
		{
			resolveTarget.color = clearColor;
		}

		/// <summary>
		/// Draws nothing, unlike XNA. Code using it can be checked only through the vertex data and
		/// states it sets, never through pixels.
		/// </summary>
		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) { }

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
			short[] indexData, int indexOffset, int primitiveCount) { }

		public void Dispose() { }
	}

	public class RenderState
	{
		public FillMode FillMode { get; set; }
		public CullMode CullMode { get; set; }
		public bool AlphaTestEnable { get; set; }
		public bool DepthBufferEnable { get; set; }
		public CompareFunction DepthBufferFunction { get; set; }
		public bool DepthBufferWriteEnable { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public BlendFunction AlphaBlendOperation { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public bool SeparateAlphaBlendEnabled { get; set; }
	}

	public class SamplerState
	{
		public TextureAddressMode AddressU { get; set; }
		public TextureAddressMode AddressV { get; set; }
	}

	public class SamplerStateCollection
	{
		private readonly SamplerState[] states = { new SamplerState() };

		public SamplerState this[int index]
		{
			get { return states[index]; }
		}
	}

	public class DepthStencilBuffer : IDisposable
	{
		public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format) { }

		public void Dispose() { }
	}

	/// <summary>Effect pool; only its type is used (BasicEffect is made without one).</summary>
	public class EffectPool { }

	public class EffectPass
	{
		public void Begin() { }
		public void End() { }
	}

	public class EffectTechnique
	{
		public EffectPass[] Passes { get; } = { new EffectPass() };
	}

	public class BasicEffect : IDisposable
	{
		public BasicEffect(GraphicsDevice device, EffectPool effectPool)
		{
			GraphicsDevice = device;
			CurrentTechnique = new EffectTechnique();
			World = View = Projection = Matrix.Identity;
		}

		public GraphicsDevice GraphicsDevice { get; private set; }
		public EffectTechnique CurrentTechnique { get; private set; }
		public Matrix World { get; set; }
		public Matrix View { get; set; }
		public Matrix Projection { get; set; }
		public Vector3 DiffuseColor { get; set; }
		public float Alpha { get; set; }
		public bool LightingEnabled { get; set; }
		public bool PreferPerPixelLighting { get; set; }
		public Texture2D Texture { get; set; }
		public bool TextureEnabled { get; set; }
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Only switches lighting on. XNA's version also sets up three directional lights and an
		/// ambient colour.
		/// </summary>
		public void EnableDefaultLighting()
		{
			LightingEnabled = true;
		}

		public void Begin() { }
		public void End() { }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	public struct VertexElement
	{
		public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod,
			VertexElementUsage elementUsage, byte usageIndex) { }
	}

	public class VertexDeclaration
	{
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
	}

	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;

		public VertexPositionColor(Vector3 position, Color color)
		{
			Position = position;
			Color = color;
		}

		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
		};
	}

	public struct VertexPositionNormalTexture
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;

		public static readonly VertexElement[] VertexElements =
		{
			new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
			new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
	}

	public class SpriteFont
	{
		private readonly Font font;

		internal SpriteFont(Font aFont)
		{
			font = aFont;
		}

		/// <summary>Size of the text in pixels: its widest line by the number of its lines.</summary>
		public Vector2 MeasureString(string text)
		{
			if (text.Length == 0)
				return Vector2.Zero;
			using (Bitmap lBitmap = new Bitmap(1, 1))
			using (System.Drawing.Graphics lGraphics = System.Drawing.Graphics.FromImage(lBitmap))
			using (StringFormat lFormat = new StringFormat(StringFormat.GenericTypographic))
			{
				lFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				string[] lLines = text.Split('\n');
				float lWidth = 0;
				foreach (string lLine in lLines)
					lWidth = Math.Max(lWidth, lGraphics.MeasureString(lLine, font, PointF.Empty, lFormat).Width);
				return new Vector2(lWidth, lLines.Length * font.GetHeight(lGraphics));
			}
		}
	}

	public class SpriteBatch : IDisposable
	{
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
		}

		public GraphicsDevice GraphicsDevice { get; private set; }

		public void Begin() { }
		public void End() { }

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }

		public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
			Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }

		public void Dispose() { }
	}

	public class Texture2D : IDisposable
	{
		internal Texture2D(int aWidth, int aHeight)
		{
			Width = aWidth;
			Height = aHeight;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public bool IsDisposed { get; private set; }

		public static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream textureStream)
		{
			// Reads only the image's size and drops its pixels, unlike XNA, which loads them into
			// a texture.
			using (Image lImage = Image.FromStream(textureStream))
				return new Texture2D(lImage.Width, lImage.Height);
		}

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	public class ResolveTexture2D : Texture2D
	{
		internal Color color;

		public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
			: base(width, height) { }

		/// <summary>Writes the resolved back buffer: the colour it was cleared with, as nothing is drawn.</summary>
		public void Save(string filename, ImageFileFormat format)
		{
			ImageFormat[] lFormats = { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png };
			using (Bitmap lBitmap = new Bitmap(Width, Height))
			{
				using (System.Drawing.Graphics lGraphics = System.Drawing.Graphics.FromImage(lBitmap))
					lGraphics.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
				lBitmap.Save(filename, lFormats[(int)format]);
			}
		}
	}
}
