/*
 * Vertical depth scale. SetDepth picks a tick step and rounds the maximum depth up to a whole
 * number of steps. BuildLineVertices then turns each tick into a horizontal line across the
 * diameter axis's width, and DrawText labels each line and draws a rotated caption. The lines read
 * DiameterAxis.Width, so the diameter must be set before the vertices are rebuilt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace WC3d {
	public class DepthAxis : Axis {
		private float bottom = 0f;

		public DepthAxis(Grid aGrid)
			: base(aGrid) {
		}

		/// <summary>
		/// With depth 37 and 10 separators the step is 5 and Bottom becomes ceil(7.4) * 5 = 40. A
		/// zero depth gives step 0 and Bottom 0.
		/// </summary>
		public void SetDepth(float aMaxDepth) {
			step = GetScaleStep(aMaxDepth, MaxSeparatorsCount);
			bottom = (step == 0) ? 0 : (float)Math.Ceiling(aMaxDepth / step) * step;
		}

		public float Bottom {
			get { return bottom; }
		}

		public override int AdditionalSize {
			get {
				// Space reserved beside the axis is the rotated caption's height, plus four space
				// widths, plus the widest tick label.
				return (int)Grid.Font.MeasureString(Caption).Y + (int)Grid.Font.MeasureString(" ").X * 4 + GetMaxLabelWidth();
			}
		}

		public int GetMaxLabelWidth() {
			int result = (int)Grid.Font.MeasureString("0").X;
			if (step > 0) {
				for (int i = 1; i * step <= bottom; i++) {
					result = Math.Max(result, (int)Grid.Font.MeasureString((i * step).ToString()).X);
				}
			}
			return result;
		}

		public override void BuildLineVertices() {
			List<VertexPositionColor> Vertices = new List<VertexPositionColor>();
			float LinePos = 0;
			float DiameterAxisWidth = Grid.DiameterAxis.Width;
			while (LinePos <= Bottom) {
				Vertices.Add(new VertexPositionColor(new Vector3(-DiameterAxisWidth/2 / Grid.scaleFactor, -LinePos / Grid.scaleFactor, 0), Grid.Settings.LinesColor));
				Vertices.Add(new VertexPositionColor(new Vector3(DiameterAxisWidth/2 / Grid.scaleFactor, -LinePos / Grid.scaleFactor, 0), Grid.Settings.LinesColor));
				LinePos += step;
				// With step 0, LinePos never advances, so the loop stops after the single line at
				// depth 0.
				if (LinePos == 0) break;
			}
			this.linesVertices = Vertices.ToArray();
		}

		public override string Caption {
			get {
				if (Grid.Settings.DepthAxisCaption == null)
					return String.Empty;
				else
					return Grid.Settings.DepthAxisCaption.Replace("[DepthMU]", MeasureUnit);
			}
		}

		public override void DrawText(BasicEffect aEffect, SpriteBatch aSpriteBatch) {
			float SpaceWidth = Grid.Font.MeasureString(" ").X;
			float LabelsWidth = 0;
			// Odd indices are the right-hand ends of the line pairs. Each label is right-aligned
			// one space left of that projected point and centred on it vertically. Its text is the
			// depth recovered by multiplying back by scaleFactor.
			for (int i = 1; i < linesVertices.Length; i += 2) {
				Vector3 ScreenPos = aSpriteBatch.GraphicsDevice.Viewport.Project(linesVertices[i].Position, aEffect.Projection, aEffect.View, aEffect.World);
				string Label = (-linesVertices[i].Position.Y * Grid.scaleFactor).ToString();
				Vector2 LabelSize = Grid.Font.MeasureString(Label);
				LabelsWidth = Math.Max(LabelsWidth, LabelSize.X);
				aSpriteBatch.DrawString(Grid.Font, Label, new Vector2(ScreenPos.X - LabelSize.X - SpaceWidth, ScreenPos.Y - LabelSize.Y / 2), Grid.Settings.FontColor);
			}
			LabelsWidth += (SpaceWidth * 2);
			Vector3 AxisProjection = aEffect.GraphicsDevice.Viewport.Project(new Vector3(Grid.DiameterAxis.Width / 2 / Grid.scaleFactor, -Bottom / 2 / Grid.scaleFactor, 0), aEffect.Projection, aEffect.View, aEffect.World);
			Vector2 AxisCaptionSize = Grid.Font.MeasureString(Caption);
			// Because the caption is rotated -90 degrees, its height serves as its horizontal
			// extent and half its width shifts it to centre on mid-depth, left of the label
			// column.
			aSpriteBatch.DrawString(Grid.Font, Caption, new Vector2(AxisProjection.X - LabelsWidth - AxisCaptionSize.Y, AxisProjection.Y + AxisCaptionSize.X / 2), Grid.Settings.FontColor, MathHelper.ToRadians(-90), new Vector2(0, 0), 1, SpriteEffects.None, 1);

		}
	}
}
