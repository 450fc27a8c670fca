/*
 * Turns one line of an NC drill file into an opcode object. The line is upper-cased once, then
 * offered to each subclass parser in a fixed order, and the first non-null result wins.
 * ParseNumericParameter pulls a number after a prefix from such a line.
 */
using System;
using System.Text;

namespace gob
{
	/// <summary>
	/// Summary description for NCOpCode.
	/// </summary>
	public class NCOpCode : GOBPrimitive
	{
		public NCOpCode()
		{
		}

		public static NCOpCode ParseString( string s, StringBuilder errs, long linenum )
		{
			NCOpCode opcode;
			string upper = s.ToUpper();

			// Order matters only if two parsers accept the same text; the first match is kept.
			opcode = NCOpCodeDrillPoint.ParseString( upper, errs, linenum );
			if( opcode == null )
			{
				opcode = NCOpCodeHeaderStart.ParseString( upper, errs, linenum );
				if( opcode == null )
				{
					opcode = NCOpCodeHeaderEnd.ParseString( upper, errs, linenum );
					if( opcode == null )
					{
						opcode = NCOpCodeUnits.ParseString( upper, errs, linenum );
						if( opcode == null )
						{						
							opcode = NCOpCodeToolDef.ParseString( upper, errs, linenum );
							if( opcode == null )
							{
								opcode = NCOpCodeToolChange.ParseString( upper, errs, linenum );
								if( opcode == null )
								{
									opcode = NCOpCodeProgramEnd.ParseString( upper, errs, linenum );
								}
							}
						}
					}
				}
			}

			// Null when no parser recognises the line.
			return opcode;
		}

	  	public static bool ParseNumericParameter( string s, string prefix, ref float fval )
		{
			// The prefix is inserted into the regex pattern as is; the number has no sign, so
			// prefix "X" on "X1.5Y2" yields 1.5, on "X.5" yields 0.5, and on "X-1" fails.
			System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex( prefix + @"(\.?[0-9]+(\.[0-9]+)?)");
			System.Text.RegularExpressions.Match m = rex.Match(s);

			if( m.Success )
			{
				// Invariant culture keeps "." as the decimal separator whatever the system locale.
				fval = (float)double.Parse( m.Groups[1].ToString(), System.Globalization.CultureInfo.InvariantCulture );
				return true;
			}

			// On failure fval keeps its previous value.
			return false;
		}
	}

	/// <summary>
	/// Excellon start of header code
	/// </summary>
	public class NCOpCodeHeaderStart : NCOpCode
	{
		public NCOpCodeHeaderStart()
		{
		}

		public static new NCOpCode ParseString( string s, StringBuilder errs, long linenum )
		{
			// Exact match only, so extra text or spaces on the line are not accepted.
			if( s == "M48" )
			{
				return new NCOpCodeHeaderStart();
			}
			return null;
		}
	}

	/// <summary>
	/// Excellon end of header code
	/// </summary>
	public class NCOpCodeHeaderEnd : NCOpCode
	{
		public NCOpCodeHeaderEnd()
		{
		}

		public static new NCOpCode ParseString( string s, StringBuilder errs, long linenum )
		{
			// Both "M95" and a lone "%" end the header.
			if( s == "M95" || s == "%" )
			{
				return new NCOpCodeHeaderEnd();
			}
			return null;
		}
	}

	/// Excellon end of program code
	public class NCOpCodeProgramEnd : NCOpCode
	{
		public NCOpCodeProgramEnd()
		{
		}

		public static new NCOpCode ParseString( string s, StringBuilder errs, long linenum )
		{
			if( s == "M30" )
			{
				return new NCOpCodeProgramEnd();
			}
			return null;
		}
	}
}
