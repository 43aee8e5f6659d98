/*
 * Base shape for indexed triangle meshes drawn with a BasicEffect. Derived code fills the vertex
 * and index arrays and may override Color and the caption hooks, which by default draw nothing and
 * report zero size. Static helpers wrap text to a width and convert colours between XNA and
 * System.Drawing.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WC3d
{
	public class CustomPrimitive : IComparable
	{
		private string name = String.Empty;
		/// <summary>
		/// Every three entries of indexes form one triangle over these vertices; Draw needs both
		/// arrays filled.
		/// </summary>
		internal VertexPositionNormal[] vertices = null;
		internal short[] indexes = null;
		public VertexDeclaration VertexDeclaration;

		public CustomPrimitive(GraphicsDevice aGraphicDevice)
		{
			VertexDeclaration = new VertexDeclaration(aGraphicDevice, VertexPositionNormal.VertexElements);
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public virtual Color Color
		{
			get { return Color.White; }
		}

		public virtual void Draw(BasicEffect aEffect)
		{
			aEffect.EnableDefaultLighting();
			aEffect.DiffuseColor = Color.ToVector3();
			aEffect.Alpha = Color.A / 255f;
			RenderState RenderState = aEffect.GraphicsDevice.RenderState;
			RenderState.FillMode = FillMode.Solid;
			RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			RenderState.AlphaTestEnable = false;
			RenderState.DepthBufferEnable = true;
			RenderState.DepthBufferFunction = CompareFunction.LessEqual;
			
			// An alpha below 255 switches on source-alpha blending. Depth writing is set only in
			// the opaque branch, so for translucent colours it keeps the device's current value.
			if (Color.A < 255)
			{
				RenderState.AlphaBlendEnable = true;
				RenderState.AlphaBlendOperation = BlendFunction.Add;
				RenderState.SourceBlend = Blend.SourceAlpha;
				RenderState.DestinationBlend = Blend.InverseSourceAlpha;
				RenderState.SeparateAlphaBlendEnabled = false;
			}
			else
			{
				RenderState.AlphaBlendEnable = false;
				RenderState.DepthBufferWriteEnable = true;
			}
			aEffect.DiffuseColor = Color.ToVector3();
			aEffect.GraphicsDevice.VertexDeclaration = VertexDeclaration;
			aEffect.Begin();
			foreach (EffectPass CurrentPass in aEffect.CurrentTechnique.Passes)
			{
				CurrentPass.Begin();
				aEffect.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormal>(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indexes, 0, indexes.Length / 3);
				CurrentPass.End();
			}
			aEffect.End();
		}

		internal virtual bool DrawCaption(BasicEffect aEffect, SpriteBatch aSpriteBatch, SpriteFont aFont, Vector2 aPosition, float aScale, float aLeft)
		{
			return false;
		}

		internal virtual Vector2 GetCaptionSize(SpriteFont aFont, float aWidth, string aCaption)
		{
			return Vector2.Zero;
		}

		public virtual BoundingBox GetBoundingBox() {
			// The box starts inverted so the first vertex sets both corners; with no vertices it
			// stays inverted.
			Vector3 Min = new Vector3(float.MaxValue);
			Vector3 Max = new Vector3(float.MinValue);
			foreach (VertexPositionNormal v in vertices) {
				Min = Vector3.Min(Min, v.Position);
				Max = Vector3.Max(Max, v.Position);
			}
			return new BoundingBox(Min, Max);
		}

		public static string WrapText(SpriteFont aSpriteFont, string aText, float aMaxLineWidth)
		{
			string[] lWords = aText.Split(new char[] { ' ' });
			StringBuilder lLine = new StringBuilder();
			float lLineWidth = 0f;
			float lSpaceWidth = aSpriteFont.MeasureString(" ").X;
			foreach (string lWord in lWords) {
				Vector2 lSize = aSpriteFont.MeasureString(lWord);
				// The running width already includes each placed word's trailing space. With a
				// maximum of 100, a space of 5 and words 40 wide, the width goes 45, then 90, and
				// since 90 + 40 is not below 100 the third word starts a new line. Over-wide words
				// are never split.
				if (lLineWidth + lSize.X < aMaxLineWidth)
				{
					lLine.Append(lWord + " ");
					lLineWidth += lSize.X + lSpaceWidth;
				}
				else
				{
					lLine.Append("\n" + lWord + " ");
					lLineWidth = lSize.X + lSpaceWidth;
				}
			}
			return lLine.ToString();
		}

		public static System.Drawing.Color XNAtoDrawing(Color aSource)
		{
			// FromArgb takes alpha first, while the XNA constructor takes it last, so the two
			// converters order channels differently.
			return System.Drawing.Color.FromArgb(aSource.A, aSource.R, aSource.G, aSource.B);
		}

		public static Color DrawingToXNA(System.Drawing.Color aSource)
		{
			return new Color(aSource.R, aSource.G, aSource.B, aSource.A);
		}

		/// <summary>
		/// Reports every pair of primitives as equal.
		/// </summary>
		public virtual int CompareTo(object obj) {
			return 0;
		}
	}
}
