/*
 * Abstract base for the two grid axes, holding the owning Grid, a measure-unit string, the tick
 * spacing `step` that subclasses set, and the line-vertex array they build, which Grid.Draw
 * renders as line pairs and DrawText labels.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace WC3d {
	public abstract class Axis {
		private int maxSeparatorsCount = 10;
		private string caption = String.Empty;
		private string measureUnit = String.Empty;
		internal VertexPositionColor[] linesVertices = null;
		private Grid grid = null;
		protected float step = 0f;

		public Axis(Grid aOwner) {
			grid = aOwner;
		}

		public Grid Grid {
			get { return grid; }
		}

		public string MeasureUnit {
			get { return measureUnit; }
			set { measureUnit = (value == null) ? String.Empty : value; }
		}

		public int MaxSeparatorsCount {
			get { return maxSeparatorsCount; }
			set { maxSeparatorsCount = value; }
		}

		/// <summary>
		/// Returns the smallest value of the form 1, 2.5 or 5 times a power of ten that is not
		/// below aLength/aStepsCount. For 37 over 10 the quotient is 3.7, 10/4 = 2.5 is too small,
		/// so the result is 10/2 = 5. A zero length gives 0.
		/// </summary>
		public static float GetScaleStep(float aLength, int aStepsCount) {
			double div = aLength / aStepsCount;
			double exponent = Math.Ceiling(Math.Log10(div));
			double divisor = 4;
			while (Math.Pow(10, exponent) / divisor < div)
				divisor = divisor / 2;
			return (float)Math.Pow(10, exponent) / (float)divisor;
		}

		public abstract void BuildLineVertices();

		public abstract void DrawText(BasicEffect aEffect, SpriteBatch aSpriteBatch);

		public abstract string Caption {
			get;
		}

		public abstract int AdditionalSize {
			get;
		}
	}
}
