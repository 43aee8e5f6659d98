/*
 * Builds a tube wall as a mesh: the ring between an inner and an outer radius, swept over
 * DisplayAngle degrees between scaled top and bottom depths. Initialize fills the vertex and index
 * arrays inherited from CustomPrimitive, and the base Draw renders them. Draw rebuilds the mesh
 * when the shared settings' angle changes. GetCaptionSize stores the wrapped caption that
 * DrawCaption later draws, so it must run first. DrawCaption also draws a leader line from the
 * caption to the tube.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

namespace WC3d
{
	public class Pipe : CustomPrimitive
	{
		#region Private Fields
		private PipeSettings settings;

		/// <summary>
		/// Each of the segments + 1 rings has 4 vertices, so there are 244 in all, well within
		/// Int16 index range.
		/// </summary>
		private const int segments = 60;
		private float scaleFactor;
		private float od;
		private float id;
		private float top;
		private float bottom;
		private float displayedAngle;
		private SectionType sectionType;
		private string caption;
		#endregion
		#region Constructors
		public Pipe(PipeSettings aSettings, GraphicsDevice aGraphicDevice, float aOD, float aID, float aTop, float aBottom, float aScaleFactor)
			: base(aGraphicDevice) 
		{
			settings = aSettings;
			scaleFactor = aScaleFactor;
			od = aOD;
			id = aID;
			top = aTop;
			bottom = aBottom;
			displayedAngle = aSettings.DisplayAngle;
			// scaleFactor is set before this call because Initialize divides by it.
			Initialize(aID, aOD, aTop, aBottom, aSettings.DisplayAngle);
		}
		#endregion
		#region Private Methods
		/// <summary>
		/// The normal is the radial direction, pointing away from the axis on both walls; its
		/// length equals the scaled radius and it is not normalized here.
		/// </summary>
		private VertexPositionNormal CreateVertex(float x, float y, float z)
		{
			return new VertexPositionNormal(new Vector3(x, y, z), new Vector3(x, 0, z));
		}
		#endregion
		#region Public Properties
		public PipeSettings Settings
		{
			get { return settings; }
		}
		public float OD
		{
			get { return od; }
		}

		public float ID
		{
			get { return id; }
		}

		public float Top
		{
			get { return top; }
		}

		public float Bottom
		{
			get { return bottom; }
		}

		public SectionType SectionType
		{
			get { return sectionType; }
			internal set { sectionType = value; }
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Initialize cylinder settings 
		/// </summary>
		public void Initialize(float aID, float aOD, float aTop, float aBottom, float aDisplayedAngle)
		{
			// Takes unscaled sizes; aOD and aID are used directly as the distances of the outer
			// and inner walls from the axis.
			aID /= scaleFactor;
			aOD /= scaleFactor;
			aTop /= scaleFactor;
			aBottom /= scaleFactor;
			List<VertexPositionNormal> lStore = new List<VertexPositionNormal>();
			List<Int16> indexes = new List<Int16>();
			for (Int16 i = 0; i <= segments; i++)
			{
				// Degrees despite the name. Ring i sits at (360 - A)/2 + A*i/60, so the sweep is
				// centred on +Z: A = 90 runs from 135 to 225, and A = 360 runs from 0 to 360.
				float lRadians = (360 - aDisplayedAngle) / 2 + aDisplayedAngle / segments * i;
				// Vertex 4i is outer-bottom, 4i+1 inner-bottom, 4i+2 outer-top and 4i+3 inner-top.
				lStore.Add(CreateVertex(-aOD * (float)Math.Sin(MathHelper.ToRadians(lRadians)), -aBottom, -aOD * (float)Math.Cos(MathHelper.ToRadians(lRadians))));
				lStore.Add(CreateVertex(-aID * (float)Math.Sin(MathHelper.ToRadians(lRadians)), -aBottom, -aID * (float)Math.Cos(MathHelper.ToRadians(lRadians))));
				lStore.Add(CreateVertex(-aOD * (float)Math.Sin(MathHelper.ToRadians(lRadians)), -aTop, -aOD * (float)Math.Cos(MathHelper.ToRadians(lRadians))));
				lStore.Add(CreateVertex(-aID * (float)Math.Sin(MathHelper.ToRadians(lRadians)), -aTop, -aID * (float)Math.Cos(MathHelper.ToRadians(lRadians))));
				// Each step to ring i+1 adds eight triangles across the statements below, two each
				// for the outer wall, inner wall, top face and bottom face.
				indexes.Add((Int16)(i * 4 + 2));
				// On the last ring a full circle joins back to ring 0, while a partial sector
				// closes both cut faces with two triangles each.
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add(2);
						indexes.Add(0);
					}
					else
					{
						indexes.Add((Int16)(i * 4 + 1));
						indexes.Add((Int16)(i * 4));
						indexes.Add((Int16)(i * 4 + 2));
						indexes.Add((Int16)(i * 4 + 3));
						indexes.Add((Int16)(i * 4 + 1));
						indexes.Add(2);
						indexes.Add(0);
						indexes.Add(1);
						indexes.Add(2);
						indexes.Add(1);
						indexes.Add(3);
					}
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 6));
					indexes.Add((Int16)(i * 4 + 4));
				}
				indexes.Add((Int16)(i * 4));
				indexes.Add((Int16)(i * 4 + 2));
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add(0);
					}
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 4));
					
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add((Int16)(i * 4 + 3));
						indexes.Add(1);
						indexes.Add(3);
					} 
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 3));
					indexes.Add((Int16)(i * 4 + 5));
					indexes.Add((Int16)(i * 4 + 7));
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add((Int16)(i * 4 + 3));
						indexes.Add((Int16)(i * 4 + 1));
						indexes.Add(1);
					}
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 3));
					indexes.Add((Int16)(i * 4 + 1));
					indexes.Add((Int16)(i * 4 + 5));
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add((Int16)(i * 4 + 3));
						indexes.Add(3);
						indexes.Add(2);
					}
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 3));
					indexes.Add((Int16)(i * 4 + 7));
					indexes.Add((Int16)(i * 4 + 6));
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add(2);
						indexes.Add((Int16)(i * 4 + 2));
						indexes.Add((Int16)(i * 4 + 3));
					} 
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 6));
					indexes.Add((Int16)(i * 4 + 2));
					indexes.Add((Int16)(i * 4 + 3));
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add((Int16)(i * 4 + 1));
						indexes.Add((Int16)(i * 4));
						indexes.Add(0);
					}
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 1));
					indexes.Add((Int16)(i * 4));
					indexes.Add((Int16)(i * 4 + 4));
				}
				if (i == segments)
				{
					if (aDisplayedAngle == 360)
					{
						indexes.Add(0);
						indexes.Add(1);
						indexes.Add((Int16)(i * 4 + 1));
					} 
				}
				else
				{
					indexes.Add((Int16)(i * 4 + 4));
					indexes.Add((Int16)(i * 4 + 5));
					indexes.Add((Int16)(i * 4 + 1));
				}
			}
			this.vertices = lStore.ToArray();
			this.indexes = indexes.ToArray();
		}

		/// <summary>
		/// Alpha is Transparency × 2.55 rounded to a byte: 100 gives 255 and 1 gives 3.
		/// </summary>
		public override Microsoft.Xna.Framework.Graphics.Color Color
		{
			get
			{
				Microsoft.Xna.Framework.Graphics.Color lColor = settings.Color;
				lColor.A = Convert.ToByte(settings.Transparency * 2.55);
				return lColor;
			}
		}

		/// <summary>
		/// Rebuilds only when the settings' angle differs from the angle last built; the unscaled
		/// properties are passed because Initialize scales them.
		/// </summary>
		public override void Draw(BasicEffect aEffect)
		{
			if (displayedAngle != Settings.DisplayAngle)
			{
				displayedAngle = Settings.DisplayAngle;
				Initialize(ID, OD, Top, Bottom, displayedAngle);
			}
			base.Draw(aEffect);
		}

		/// <summary>
		/// Rewrites the caller's variable with unscaled values in the current culture's format.
		/// [Name] falls back to the section type's description when Name is empty, and [Length] is
		/// Bottom minus Top, e.g. 1200 − 950 = 250.
		/// </summary>
		public void FillCaption(ref string aCaption)
		{
			aCaption = aCaption.Replace("[Name]", (Name == String.Empty) ? DescEnumConverter.GetDescription(typeof(WC3d.SectionType), this.SectionType) : Name);
			aCaption = aCaption.Replace("[OD]", OD.ToString());
			aCaption = aCaption.Replace("[ID]", ID.ToString());
			aCaption = aCaption.Replace("[Top]", Top.ToString());
			aCaption = aCaption.Replace("[Bottom]", Bottom.ToString());
			aCaption = aCaption.Replace("[Length]", (Bottom - top).ToString());
		}

		/// <summary>
		/// Returns false and draws nothing when captions are hidden. Otherwise it draws the stored
		/// caption centred vertically on aPosition, then a two-segment line in the element colour:
		/// under the text, then on to the tube.
		/// </summary>
		internal override bool DrawCaption(BasicEffect aEffect, SpriteBatch aSpriteBatch,
				SpriteFont aFont, Vector2 aPosition, float aScale, float aLeft)
		{
			if (!settings.ShowCaptions)
				return false;
			aSpriteBatch.Begin();
			aPosition.Y -= aFont.MeasureString(caption).Y * aScale / 2;
			aSpriteBatch.DrawString(aFont, caption, aPosition, settings.Color, 0, Vector2.Zero, aScale, SpriteEffects.None, 0);
			aSpriteBatch.End();
			aEffect.LightingEnabled = false;
			aEffect.DiffuseColor = this.Color.ToVector3();
			Vector2 lSize = aFont.MeasureString(caption) * aScale;
			// After the half-height shift, adding the full height puts aPosition on the text's
			// bottom edge; both ends are unprojected at depth 0.5 to world points.
			aPosition.Y += lSize.Y;
			Vector3 v1 = aEffect.GraphicsDevice.Viewport.Unproject(new Vector3(aPosition, 1f / 2f), aEffect.Projection, aEffect.View, aEffect.World);
			Vector3 v2 = aEffect.GraphicsDevice.Viewport.Unproject(new Vector3(aPosition.X + lSize.X, aPosition.Y, 1f / 2f), aEffect.Projection, aEffect.View, aEffect.World);
			Vector3 v3 = GetCaptionPoint();
			// The point lies on the cut face at the end of the sweep; negating X moves it to the
			// start face when aLeft is zero or negative.
			v3.X = (aLeft <= 0) ? -v3.X : v3.X;
			Vector3 v3point = aEffect.GraphicsDevice.Viewport.Project(v3, aEffect.Projection, aEffect.View, aEffect.World);
			// True when the tube point projects nearer the text's right end, so the strip runs
			// left to right and then leads off from the nearer end.
			Boolean nearFirstPoint = Math.Abs(v3point.X - aPosition.X) > Math.Abs(v3point.X - (aPosition.X + lSize.X));

			aEffect.GraphicsDevice.VertexDeclaration = new VertexDeclaration(aEffect.GraphicsDevice, VertexPositionColor.VertexElements);
			VertexPositionColor[] lineVertices = new VertexPositionColor[]{
				new VertexPositionColor(nearFirstPoint ? v1 : v2, Color),
				new VertexPositionColor(!nearFirstPoint ? v1 : v2, Color),
				new VertexPositionColor(v3, Color)
			};
			aEffect.Begin();
			try
			{
				foreach (EffectPass pass in aEffect.CurrentTechnique.Passes)
				{
					pass.Begin();
					aEffect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(
					PrimitiveType.LineStrip, lineVertices, 0, 2);
					pass.End();
				}
			}
			finally
			{
				aEffect.End();
			}
			return true;
		}

		/// <summary>
		/// Substitutes the tokens, passes the text through WrapText with aWidth, stores it for
		/// DrawCaption and returns its unscaled size.
		/// </summary>
		internal override Vector2 GetCaptionSize(SpriteFont aFont, float aWidth, string aCaption)
		{
			if (!settings.ShowCaptions)
				return Vector2.Zero;
			FillCaption(ref aCaption);
			caption = WrapText(aFont, aCaption, aWidth);
			return aFont.MeasureString(caption);
		}

		/// <summary>
		/// Midway between the walls and between top and bottom. With A = 90 the angle is 135,
		/// giving X and Z of +0.707 times the mid-radius, which is the sweep's 225-degree end in
		/// Initialize.
		/// </summary>
		private Vector3 GetCaptionPoint()
		{
			float angle = (360f - displayedAngle) / 2;
			return new Vector3((float)Math.Sin(MathHelper.ToRadians(angle)) * (ID + OD) / 2 / scaleFactor, -(top + Bottom) / 2 / scaleFactor,
					-(float)Math.Cos(MathHelper.ToRadians(angle)) * (ID + OD) / 2 / scaleFactor);
		}

		/// <summary>
		/// Shallower mid-depth first, with the larger OD first on a tie. Example: 950–1200 (mid
		/// 1075) sorts before 1000–1300 (mid 1150). A non-Pipe compares as equal.
		/// </summary>
		public override int CompareTo(object obj)
		{
			if (!(obj is Pipe))
				return 0;
			Pipe pp = obj as Pipe;
			
			if ((Bottom + Top) / 2 > (pp.Bottom + pp.Top) / 2)
				return 1;
			else if ((Bottom + Top) / 2 == (pp.Bottom + pp.Top) / 2)
				return OD > pp.OD ? -1 : 1;
			else
				return -1;
		}

		#endregion
	}
	#region PipeSettings
	[Serializable]
	[System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PipeSettings
	{
		#region Private Fields
		private string displayFormat;
		/// <summary>
		/// Starts fully opaque; the setter keeps later values within 1 to 100.
		/// </summary>
		private int transparency = 100; 
		private Microsoft.Xna.Framework.Graphics.Color color;
		private float displayAngle;
		private bool showCaptions;
		#endregion
		#region Public Properties
		[DisplayName("Show Captions")]
		public bool ShowCaptions
		{
			get { return showCaptions; }
			set { showCaptions = value; }
		}
		[Description("The angle of the display sector from 10 to 360 degrees")]
		[DisplayName("Display Sector")]
		public float DisplayAngle
		{
			get { return displayAngle; }
			// Exactly 360 selects the closed ring in Initialize.
			set { displayAngle = Math.Max(10, Math.Min(360, value)); }
		}
		[Browsable(false)]
		public Microsoft.Xna.Framework.Graphics.Color Color
		{
			get { return color; }
			set	{ color = value; }
		}
		[DisplayName("Elements Color")]
		[System.Xml.Serialization.XmlIgnore]
		public System.Drawing.Color _Color
		{
			get { return CustomPrimitive.XNAtoDrawing(color); }
			set { color = CustomPrimitive.DrawingToXNA(value); }
		}
		[Description("Transparency from 1 to 100")]
		public int Transparency
		{
			get { return transparency; }
			set { transparency = Math.Max(1, Math.Min(100, value)); }
		}
		/// <summary>
		/// [DepthMU] and [DiameterMU] are not handled by Pipe.FillCaption.
		/// </summary>
		[Description("Specifies the text displayed in the caption of element. Use the following references to values: [Name], [OD], [ID], [Top], [Bottom], [Length], [DepthMU], [DiameterMU]")]
		[DisplayName("Caption Format")]
		public string DisplayFormat
		{
			get { return displayFormat; }
			set { displayFormat = value; }
		}
		#endregion
		#region Public Methods
		public override string ToString()
		{
			return "Element Format";
		}

		/// <summary>
		/// Writes the fields directly, skipping the setter clamps.
		/// </summary>
		public void AssignTo(PipeSettings aSettings)
		{
			aSettings.displayFormat = displayFormat;
			aSettings.color = color;
			aSettings.displayAngle = displayAngle;
			aSettings.showCaptions = showCaptions;
			aSettings.transparency = transparency;
		}
		#endregion
	}
	#endregion
}
