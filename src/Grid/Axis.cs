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

		public static float GetScaleStep(float aLength, int aStepsCount) {
			double div = aLength / aStepsCount;
			double ln_res = Math.Ceiling(Math.Log10(div));
			double delimitel = 4;
			while (Math.Pow(10, ln_res) / delimitel < div)
				delimitel = delimitel / 2;
			return (float)Math.Pow(10, ln_res) / (float)delimitel;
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
