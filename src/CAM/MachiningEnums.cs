/*
 * Option sets for milling, cut order, toolpath display, spindle, offset side and G-code origin;
 * SpindleDirection and InsideOutside use signed values -1, 0 and 1.
 */
namespace CAM
{
	public enum MillingDirectionOptions
	{
		Conventional,
		Climb,
		Mixed
	}
	public enum CutOrderingOption
	{
		LevelFirst,
		DepthFirst
	}
	public enum ToolpathShowOptions
	{
		All,
		SelectedOnly
	}
	public enum ToolpathLayerShowOptions
	{
		Top,
		All
	}
	public enum SpindleDirection
	{
		CW = -1,
		Off = 0,
		CCW = 1
	}
	public enum InsideOutside
	{
		Inside = -1,
		Follow = 0,
		Outside = 1
	}
	public enum GCodeOriginOption
	{
		DrawingOrigin,
		BottomLeft,
		CenterLeft,
		TopLeft,
		TopCenter,
		TopRight,
		CenterRight,
		BottomRight,
		BottomCenter,
		Center
	}
}
