/*
 * Owns the two axes, the settings and the font they read, and draws them together. The axes'
 * setters fix their extents, UpDate builds both vertex arrays, and Draw renders the lines through
 * the effect, then overlays labels with the sprite batch. Font must be set before the axes measure
 * text, and UpDate must run before Draw, which reads linesVertices directly.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WC3d {
	public class Grid {
		private GridSettings settings;
		private float height = 0f;
		private float width = 0f;
		private SpriteFont font = null;
		private DiameterAxis diameterAxis = null;
		private DepthAxis depthAxis = null;
		private VertexDeclaration vertexDeclaration = null;
		private int maxSeparatorsCount = 10;
		/// <summary>
		/// World coordinates are axis values divided by this; the axes multiply back by it to print
		/// labels.
		/// </summary>
		internal float scaleFactor = 100;

		public Grid(GridSettings aSettings) {
			diameterAxis = new DiameterAxis(this);
			depthAxis = new DepthAxis(this);
			settings = aSettings;
		}

		public GridSettings Settings {
			get { return settings; }
		}

		public float Height {
			get { return height; }
		}

		public float Width {
			get { return width; }
		}

		public DiameterAxis DiameterAxis {
			get { return diameterAxis; }
		}

		public DepthAxis DepthAxis {
			get { return depthAxis; }
		}

		public SpriteFont Font {
			get { return font; }
			set { font = value; }
		}

		public int MaxSeparatorsCount {
			get { return maxSeparatorsCount; }
			set { maxSeparatorsCount = value; }
		}

		/// <summary>
		/// Rounds height and width up to whole scale steps (37 with 10 separators becomes 40), then
		/// rebuilds the axis lines. The axes' own extents come from SetDepth and SetDiameter, not
		/// from these values.
		/// </summary>
		public void Set(float aHeight, float aWidth) {
			float step = GetScaleStep(aHeight, MaxSeparatorsCount);
			height = (step == 0) ? 0 : (float)Math.Ceiling(aHeight / step) * step;
			step = GetScaleStep(aWidth, MaxSeparatorsCount);
			width = (step == 0) ? 0 : (float)Math.Ceiling(aWidth / step) * step;
			UpDate();
		}

		public void UpDate() {
			DiameterAxis.BuildLineVertices();
			DepthAxis.BuildLineVertices();
		}

		public void Draw(BasicEffect aEffect, SpriteBatch aSpriteBatch) {
			if (Settings.Visible) {
				aEffect.LightingEnabled = false;
				aEffect.DiffuseColor = Settings.LinesColor.ToVector3();
				aEffect.Alpha = 1;
				// Created on the first visible draw and reused afterwards for every later call.
				if (vertexDeclaration == null) {
					vertexDeclaration = new VertexDeclaration(aEffect.GraphicsDevice, VertexPositionColor.VertexElements);
				}
				aEffect.GraphicsDevice.VertexDeclaration = vertexDeclaration;
				aEffect.Begin();
				foreach (EffectPass CurrentPass in aEffect.CurrentTechnique.Passes) {
					CurrentPass.Begin();
					// Each vertex pair forms one line segment, hence the primitive count of Length
					// / 2.
					aEffect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, this.DepthAxis.linesVertices, 0, this.DepthAxis.linesVertices.Length / 2);
					aEffect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, this.DiameterAxis.linesVertices, 0, this.DiameterAxis.linesVertices.Length / 2);
					CurrentPass.End();
				}
				aSpriteBatch.Begin();
				this.DepthAxis.DrawText(aEffect, aSpriteBatch);
				this.DiameterAxis.DrawText(aEffect, aSpriteBatch);
				aSpriteBatch.End();
				aEffect.End();
			}
		}

		public static float GetScaleStep(float aLength, int aStepsCount) {
			double div = aLength / aStepsCount;
			double exponent = Math.Ceiling(Math.Log10(div));
			double divisor = 4;
			while (Math.Pow(10, exponent) / divisor < div)
				divisor = divisor / 2;
			return (float)Math.Pow(10, exponent) / (float)divisor;
		}
	}
}
