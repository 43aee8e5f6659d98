using System.ComponentModel;

namespace WC3d
{
	/// <summary>
	/// The kind of a well's section; the description is the name that a caption shows for [Name].
	/// </summary>
	[TypeConverter(typeof(DescEnumConverter))]
	public enum SectionType
	{
		[Description("Pipe")]
		Pipe,
		[Description("Casing")]
		Casing,
		[Description("Open Hole")]
		OpenHole,
		[Description("Cement")]
		Cement
	}

	/// <summary>
	/// The kind of transformation of the geometry at left-dragging.
	/// </summary>
	public enum TransfotmationTool
	{
		rotate,
		move,
		zoom
	}
}
