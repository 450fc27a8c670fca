using System;
using Geom;
using CAM;
using System.Windows.Forms;
namespace gob
{
	/// <summary>
	/// Defines a helper class for DXF Entities.  It contains the group code,
	/// the value for that code and the class type automatcially built from
	/// that info.
	/// </summary>
	public struct DXFEntClass
	{
		/// <summary>
		/// The group code and value together identify the entity type this entry stands for.
		/// </summary>
		public int GroupCode;
		public string Value;
		public Type DXFEntType;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="group">Single digit group code</param>
		/// <param name="val">Single value for the group code</param>
		/// <param name="enttype">The type to create on a match</param>
		public DXFEntClass(int group, string val, Type enttype)
		{
			GroupCode = group;
			Value = val;
			DXFEntType = enttype;
		}
	}
}
