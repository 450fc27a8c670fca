/*
 * Turn direction, with CW as -1, CCW as 1 and Unknown as 0.
 */
namespace Geom
{
	public enum RotationDirection
	{
		CW = -1,
		Unknown = 0,
		CCW = 1
	}
}
