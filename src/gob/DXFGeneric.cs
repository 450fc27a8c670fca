using System;
using System.Collections;
using System.Drawing;
using System.Globalization;

namespace gob
{
	/// <summary>
	/// Base class for representing a single DXF entity (a single group code and its given value, if any)
	/// </summary>
	public class DXFEnt
	{
		/// <summary>
		/// Factory method to create an entity of proper subclass, given the 
		/// group code and value.  This uses a preset list of possible objects.
		/// If it doesn't find anything, it creates one of the base class DXFEnt.
		/// </summary>
		public static DXFEnt CreateNew(int groupcode, string val, int linenum)
		{
			// The table is searched in order and the first match wins, so the specific (0, name)
			// entries must stay before the (0, null) catch-all or every code-0 value would become
			// a plain DXFGroup. A matching entry whose type is null makes this return null instead
			// of an entity.
			foreach (DXFEntClass t in _Classes)
				if (groupcode == t.GroupCode && (t.Value == val || t.Value == null))
					if (t.DXFEntType == null)
						return null;
					else
				{
					// Entry types are created through their parameterless constructor, so every
					// type listed in _Classes needs one; the properties are set afterwards.
					DXFEnt ent =  (DXFEnt)Activator.CreateInstance(t.DXFEntType);
					ent.GroupCode = groupcode;
					ent.Value = val;
					ent.LineNumber = linenum;
					return ent;
				}
			
			// Codes with no matching entry, such as coordinates or layer names, become plain leaf
			// entities that carry only code, value and line.
			return new DXFEnt(groupcode, val, linenum);
		}
		
		/// <summary>
		/// Constructs this base class but doesn't set any properties
		/// </summary>
		public DXFEnt()
		{
		}
		
		/// <summary>
		/// Creates an entity using the group code, the string value 
		/// and the line number
		/// </summary>
		public DXFEnt(int gcode, object val, int lnum)
		{
			LineNumber = lnum;
			GroupCode = gcode;
			Value = val;
		}

		/// <summary>
		/// Creates an entity using the group code, the string value 
		/// and the line number
		/// </summary>
		public DXFEnt(string gcode, string val, int lnum)
		{
			LineNumber = lnum;
			// int.Parse throws on a group code that is not a whole number, so malformed input
			// fails here rather than yielding an entity.
			GroupCode = int.Parse(gcode);
			Value = val;
		}
		
		/// <summary>
		/// This entity is a group header.  If true, there should be any number of 
		/// child entities.  An example is a Layer.
		/// </summary>
		public virtual bool IsGroup
		{
			get { return false; }
		}
		
		
		/// <summary>
		/// If this entity should be ignored.  Examples include the "ENDSEC" which
		/// ends a SECTION that is in the DXF file.
		/// </summary>
		public virtual bool Ignore
		{
			get { return false; }
		}
		
		/// <summary>
		/// This entity is a Drawing Entity.  E.G., it should be able to define
		/// a visual object on the screen
		/// </summary>
		public virtual bool IsDrawingEntity
		{
			get {return false;}
		}
		
		
		
		/// <summary>
		/// The line number in the DXF file that begins this entity
		/// </summary>
		public int LineNumber;
		
		/// <summary>
		/// The Group Code in the DXF entity
		/// </summary>
		public int GroupCode;
		
		/// <summary>
		/// The value of this entity.  It can be a string or int 
		/// or whatever other value is specified by the DXF specification.
		/// </summary>
		public object Value;
		
		/// <summary>
		/// The list of DXFEntClass's that are used to create proper classes 
		/// given a particular DXF entity item.  This seems to be the way that
		/// DXF entities are defined.
		/// </summary>
		private static  DXFEntClass[] _Classes = new DXFEntClass[]
		{
			new DXFEntClass(0, "SECTION", typeof(DXFSection)),
			new DXFEntClass(0, "ENDSEC", typeof(DXFIgnore)),
			new DXFEntClass(0, "BLOCK", typeof(DXFBlock)),
			new DXFEntClass(0, "ENDBLK", typeof(DXFIgnoreGroup)),
			new DXFEntClass(0, "CLASS", typeof(DXFClass)),
			new DXFEntClass(0, "TABLE", typeof(DXFTable)),
			new DXFEntClass(0, "ENDTAB", typeof(DXFIgnore)),
			new DXFEntClass(0, "3DFACE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "3DSOLID", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ACAD_PROXY_ENTITY", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ARC", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ARCALIGNEDTEXT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ATTDEF", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ATTRIB", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "BODY", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "CIRCLE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "DIMENSION", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "ELLIPSE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "HATCH", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "IMAGE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "INSERT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "LEADER", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "LINE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "LWPOLYLINE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "MLINE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "MTEXT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "OLEFRAME", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "OLE2FRAME", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "POINT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "POLYLINE", typeof(DXFPolyLine)),
			new DXFEntClass(0, "RAY", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "REGION", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "RTEXT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "SEQEND", typeof(DXFIgnoreGroup)),
			new DXFEntClass(0, "SHAPE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "SOLID", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "SPLINE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "TEXT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "TOLERANCE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "TRACE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "VERTEX", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "VIEWPORT", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, "XLINE", typeof(DXFDrawingEntity)),
			new DXFEntClass(0, null, typeof(DXFGroup)),
			new DXFEntClass(9, null, typeof(DXFVariable))
		}; 


	}

	/// <summary>
	/// An entity that is to be skipped when reading the file
	/// </summary>
	public class DXFIgnore : DXFEnt
	{
		public DXFIgnore()
		{
		}

		public override bool Ignore
		{
			get
			{
				
				// Always true, so ENDSEC and ENDTAB markers can be dropped after they close their
				// group.
				return true;
			}
		}
	}

	/// <summary>
	/// An Entity Group, architecturally a container for other entities
	/// </summary>
	/// <remarks>
	/// Some of the properties are commonly seen entities.  I've created them
	/// here as a shortcut so that a user of this class can use the same 
	/// code across all of the types it may decode.
	/// </remarks>
	public class DXFGroup : DXFEnt
	{
		public Hashtable Attributes;
		public ArrayList Entities;
		
		
		public DXFGroup() : base()
		{
			Entities = new ArrayList();
			Attributes = new Hashtable();
		}
		
		
		public override bool IsGroup
		{
			get { return true;}
		}
		
		
		/// <summary>
		/// Returns true if the specified entity ends this group
		/// </summary>
		public virtual bool IsEndGroup(DXFEnt ent)
		{
			// Any new code-0 entity closes an ordinary group, since code 0 always starts the next
			// entity.
			if (ent.GroupCode == 0)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Name for the group, used when encountered in a list
		/// </summary>
		public virtual string Name
		{
			// Uses the group 2 child as the name and falls back to the header value, such as
			// "TABLE", when there is none; Value must not be null.
			get { return GetString(2, Value.ToString());}
		}
		
		/// <summary>
		/// Finds a child group with the specified name
		/// </summary>
		public DXFGroup FindGroup(string name)
		{
			foreach (DXFEnt ent in Entities)
				if (ent.IsGroup && ((DXFGroup)ent).Name == name)
					return ((DXFGroup)ent);

			return null;
		}
		
		public DXFEnt FindEntity(int groupcode)
		{
			// The scan stops at the first child with group code 0, so values after a nested group
			// header are never found; with duplicate codes the first one is returned.
			foreach (DXFEnt ent in Entities)
				if (ent.GroupCode == groupcode)
					return ent;
				else if (ent.GroupCode == 0)
					break;
			
			return null;
		}
		
		public System.Drawing.Color GetColor(int groupcode, System.Drawing.Color defaultvalue)
		{
			DXFEnt ent = FindEntity(groupcode);
			if (ent == null)
				return defaultvalue;
			else
				return gob.DXFColor.GetColor(int.Parse(ent.Value.ToString()));
		}
		
		public int GetInteger(int groupcode, int defaultvalue)
		{
			DXFEnt ent = FindEntity(groupcode);
			if (ent == null)
				return defaultvalue;
			else
				return int.Parse(ent.Value.ToString());			
		}
		
		public double GetDouble(int groupcode, double defaultvalue)
		{
			DXFEnt ent = FindEntity(groupcode);
			if (ent == null)
				return defaultvalue;
			else
				return double.Parse(ent.Value.ToString(), CultureInfo.InvariantCulture);
		}
		
		public float GetFloat(int groupcode, float defaultvalue)
		{
			DXFEnt ent = FindEntity(groupcode);
			if (ent == null)
				return defaultvalue;
			else
				return float.Parse(ent.Value.ToString(), CultureInfo.InvariantCulture);
		}
		

		public string GetString(int groupcode, string defaultvalue)
		{
			DXFEnt ent = FindEntity(groupcode);
			if (ent == null)
				return defaultvalue;
			else
				return ent.Value.ToString();
		}

		public string GetString(int groupcode)
		{
			return GetString(groupcode, null);
		}
		
		
		public Geom.Point3F GetPoint3F (int xkey, int ykey, int zkey)
		{
			// A missing X or Y comes back as NaN so callers can tell an absent coordinate from
			// zero, while a missing Z defaults to 0 for flat 2D drawings.
			return new Geom.Point3F(GetFloat(xkey, float.NaN),
			                        GetFloat(ykey, float.NaN),
			                        GetFloat(zkey, 0f));
		}
		
		public Geom.Point3F GetPoint3F ()
		{
			// Codes 10, 20 and 30 hold the X, Y and Z of an entity's primary point.
			return GetPoint3F(10, 20, 30);
		}
		

	}

	/// <summary>
	/// Specifies a region that is to be ignored, e.g.,
	/// it is not going to be returned
	/// </summary>
	public class DXFIgnoreGroup : DXFGroup
	{
		public DXFIgnoreGroup()
		{
		}

		public override bool Ignore
		{
			// Always true; used for ENDBLK and SEQEND, which are dropped once they close their
			// group.
			get{return true;}
		}
	}

	
	/// <summary>
	/// A Section is the entire HEADER CLASSES TABLE BLOCKS ENTITIES OBJECTS THUMBNAILIMAGE
	/// thing that is in the data file.  It has a name as the first entity.  Below is an
	/// example.  Note that we need to cut the legs off of the first one since we can't
	/// nest it inside of the entities list.
	/// 
	///  0 SECTION
	///  2 HEADER
	///  0 ENDSEC
	///  0 SECTION
	///  2 CLASSES
	///  0 CLASS
	///  1  ACDBDICTIONARYWDFLT
	///  2  AcDbDictionaryWithDefault
	///  .....
	///  0 ENDSEC
	///  0 SECTiON
	///  2 TABLES
	///  0 TABLE
	///  2  VPORT
	///  5  8
	///  .....
	///  0 ENDSEC
	/// </summary>
	public class DXFSection : DXFGroup
	{
		public DXFSection()
		{
		}
		
		public override bool IsEndGroup(DXFEnt ent)
		{
			// A section runs until ENDSEC so that nested code-0 entities such as TABLE or CLASS
			// stay inside it instead of ending it.
			if (ent.GroupCode == 0 && ent.Value.ToString() == "ENDSEC")
				return true;
			else
				return false;
		}
		
		public override string Name
		{
			get
			{
				if (Entities.Count == 0)
					return string.Empty;
				
				// Only a group 2 as the very first child counts as the section name, for example
				// "HEADER" in "0 SECTION / 2 HEADER".
				if (((DXFEnt)Entities[0]).GroupCode == 2)
					return ((DXFEnt)Entities[0]).Value.ToString();
				else
					return string.Empty;
			}
		}
	}

	/// <summary>
	/// Specifies a visible DXF element, which represents an element on the
	/// engineering drawing.
	/// </summary>
	public class DXFDrawingEntity : DXFGroup
	{
		public DXFDrawingEntity()
		{
		}
		
		
		/// <summary>
		/// 0 is an element which specifies the graphical entity that is to 
		/// be in this group, whereas group has them as child nodes in the list.
		/// </summary>
		public override string Name
		{
			// The code-0 value itself, for example "LINE" or "CIRCLE", is the name, not any group
			// 2 child.
			get{return Value.ToString();}
		}
		
		public override bool IsEndGroup(DXFEnt ent)
		{
			if (ent.GroupCode == 0)
				return true;
			else
				return false;
		}
		
		public override bool IsDrawingEntity
		{
			get{return true;}
		}
	}

	/// <summary>
	/// A block is a pseudo-like drawing entity.  It's also like the group.
	/// It begins with 0 BLOCK and ends with 0 ENDBLK.  It has group 8
	/// to define what layer it is in (apparently) and it has group 2 to 
	/// define the name.
	/// </summary>
	public class DXFBlock : DXFDrawingEntity
	{
		public DXFBlock()
		{
		}
		
		public override bool IsEndGroup(DXFEnt ent)
		{
			// A block runs until ENDBLK so the drawing entities inside it, each starting with code
			// 0, stay its children.
			if (ent.GroupCode == 0 && ent.Value.ToString() == "ENDBLK")
				return true;
			else
				return false;
		}
		
		public override string Name
		{
			get
			{
				// Returns null when the block has no group 2 child.
				return GetString(2);
			}
		}
	}

	public class DXFVariable : DXFGroup
	{
		public DXFVariable()
		{
		}

		public override bool IsEndGroup(DXFEnt ent)
		{
			// A header variable ends at the next code 9, the next variable, as well as at code 0,
			// which ends the HEADER section's contents.
			if (ent.GroupCode == 0 || ent.GroupCode == 9)
				return true;
			else 
				return false;
		}
	}

	public class DXFClass : DXFGroup
	{
		public DXFClass()
		{
		}

		public override bool IsEndGroup(DXFEnt ent)
		{
			if (ent.GroupCode == 0)
				return true;
			else 
				return false;
		}
	}

	public class DXFTable : DXFGroup
	{
		public DXFTable()
		{
		}

		public override bool IsEndGroup(DXFEnt ent)
		{
			// A table runs until ENDTAB so that its code-0 records are kept as children.
			if (ent.GroupCode == 0 && ent.Value.ToString() == "ENDTAB")
				return true;
			else 
				return false;
		}
	}

	public class DXFPolyLine : DXFDrawingEntity
	{
		public DXFPolyLine()
		{
		}
		
		public override bool IsEndGroup(DXFEnt ent)
		{
			// POLYLINE vertices each start with code 0 VERTEX, so the polyline must run until
			// SEQEND to keep them as its children.
			if (ent.GroupCode == 0 && ent.Value.ToString() == "SEQEND")
				return true;
			else 
				return false;
		}

		


	}
}
