/*
 * Horizontal diameter scale centred on x = 0. SetDiameter fixes a tick step and a total width,
 * BuildLineVertices makes one vertical line per tick from y = 0 down to DepthAxis.Bottom, and
 * DrawText labels the top ends. DepthAxis.SetDepth therefore has to run before these vertices are
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WC3d {
	public class DiameterAxis : Axis {
		private float width = 0f;

		public DiameterAxis(Grid aGrid)
			: base(aGrid) {
		}

		public float Width {
			get { return width; }
		}

		public void SetDiameter(float aMaxOD) {
			// The span is five times aMaxOD, ticked with half the separators. For aMaxOD 10, the
			// step is GetScaleStep(25, 5) = 5 and the width is ceil(50 / 5) * 5 = 50, so lines run
			// from -25 to 25.
			step = GetScaleStep(aMaxOD * 2.5f, MaxSeparatorsCount / 2);
			width = (step == 0) ? 0 : (float)Math.Ceiling(((aMaxOD * 5) / step)) * step;
		}

		public override int AdditionalSize {
			get {
				return (int)Grid.Font.MeasureString("T").Y * 3;
			}
		}

		public override void BuildLineVertices() {
			List<VertexPositionColor> Vertices = new List<VertexPositionColor>();
			float LinePos = -width/2;
			while (LinePos <= width/2) {
				Vertices.Add(new VertexPositionColor(new Vector3(LinePos / Grid.scaleFactor, 0f, 0f), Grid.Settings.LinesColor));
				Vertices.Add(new VertexPositionColor(new Vector3(LinePos / Grid.scaleFactor, -Grid.DepthAxis.Bottom / Grid.scaleFactor, 0f), Grid.Settings.LinesColor));
				LinePos += step;
				// A zero step would never advance LinePos, so a single line at the centre is kept.
				if (step == 0) break;
			}
			this.linesVertices = Vertices.ToArray();
		}

		public override string Caption {
			get {
				if (Grid.Settings.DiameterAxisCaption == null)
					return String.Empty;
				else
					return Grid.Settings.DiameterAxisCaption.Replace("[DiameterMU]", MeasureUnit);
			}
		}

		public override void DrawText(BasicEffect aEffect, SpriteBatch aSpriteBatch) {
			Vector2 spaceSize = Grid.Font.MeasureString(" ");
			// Even indices are the top ends at y = 0. Math.Abs makes both halves read as distance
			// from the centre, so -25 and 25 both print as 25.
			for (int i = 0; i < linesVertices.Length; i += 2) {
				Vector3 ScreenPos = aSpriteBatch.GraphicsDevice.Viewport.Project(linesVertices[i].Position, aEffect.Projection, aEffect.View, aEffect.World);
				string Label = Math.Abs(linesVertices[i].Position.X * Grid.scaleFactor).ToString();
				Vector2 LabelSize = Grid.Font.MeasureString(Label);
				aSpriteBatch.DrawString(Grid.Font, Label, new Vector2(ScreenPos.X - LabelSize.X / 2, ScreenPos.Y - LabelSize.Y * 1.5f), Grid.Settings.FontColor);
			}
			Vector3 AxisProjection = aEffect.GraphicsDevice.Viewport.Project(new Vector3(0, 0, 0), aEffect.Projection, aEffect.View, aEffect.World);
			Vector2 AxisCaptionSize = Grid.Font.MeasureString(Caption);
			aSpriteBatch.DrawString(Grid.Font, Caption, new Vector2(AxisProjection.X - AxisCaptionSize.X / 2, AxisProjection.Y - AxisCaptionSize.Y * 3), Grid.Settings.FontColor);
		}
	}
}
