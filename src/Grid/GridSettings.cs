/*
 * Holds the grid's display options: visibility, two axis caption templates, and line and font
 * colours stored as XNA colours. Each colour has a System.Drawing mirror that converts on every
 * get and set, so a property grid edits the mirror while the XNA value stays the stored one;
 * AssignTo copies the whole state into another instance.
 */
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.ComponentModel.Design;
using Microsoft.Xna.Framework;
using System.Configuration;
using System.Xml.Serialization;

namespace WC3d
{
	/// <summary>
	/// ExpandableObjectConverter lets a property grid expand this object into its own editable
	/// properties.
	/// </summary>
	[
		SettingsSerializeAs(SettingsSerializeAs.Xml),
		TypeConverter(typeof(ExpandableObjectConverter))
	]
	public class GridSettings
	{
		private bool visible = true;
		private string depthAxisCaption = "Depth ([DepthMU])";
		private string diameterAxisCaption = "Diameter ([DiameterMU])";
		private Color linesColor = Color.LightGray;
		private Color fontColor = Color.Gray;

		[
			DisplayName("Depth Axis Caption"),
			Description("Specifies the text displayed in the caption of depth axis. Use the reference [DepthMU] to show measure unit")
		]
		public string DepthAxisCaption {
			get { return depthAxisCaption; }
			set { depthAxisCaption = value; }
		}

		[
			DisplayName("Diameter Axis Caption"),
			Description("Specifies the text displayed in the caption of diameter axis. Use the reference [DiameterMU] to show measure unit")
		]
		public string DiameterAxisCaption {
			get { return diameterAxisCaption; }
			set { diameterAxisCaption = value; }
		}

		/// <summary>
		/// Hidden from the property grid because the _FontColor mirror below is shown in its place.
		/// </summary>
		[Browsable(false)]
		public Color FontColor
		{
			get { return fontColor; }
			set { fontColor = value; }
		}

		/// <summary>
		/// XmlIgnore keeps this conversion-only mirror out of XML serialization, leaving FontColor
		/// as the serialized colour.
		/// </summary>
		[DisplayName("Font Color"), XmlIgnore]
		public System.Drawing.Color _FontColor
		{
			get { return CustomPrimitive.XNAtoDrawing(FontColor); }
			set { FontColor = CustomPrimitive.DrawingToXNA(value); }
		}

		[Browsable(false)]
		public Color LinesColor
		{
			get { return linesColor; }
			set { linesColor = value; }
		}

		[DisplayName("Lines Color"), XmlIgnore]
		public System.Drawing.Color _LinesColor
		{
			get { return CustomPrimitive.XNAtoDrawing(linesColor); }
			set { linesColor = CustomPrimitive.DrawingToXNA(value); }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		/// <summary>
		/// Overwrites every field of aSettings; a null aSettings throws NullReferenceException.
		/// </summary>
		public void AssignTo(GridSettings aSettings)
		{
			aSettings.Visible = Visible;
			aSettings.linesColor = linesColor;
			aSettings.fontColor = FontColor;
			aSettings.depthAxisCaption = depthAxisCaption;
			aSettings.diameterAxisCaption = diameterAxisCaption;
		}

		/// <summary>
		/// This fixed text is what an expandable property grid row shows while collapsed.
		/// </summary>
		public override string ToString() {
			return "Grid Format";
		}
	}
}
