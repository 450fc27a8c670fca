/*
 * Holds the application's settings in one static instance, Defaults, and moves it to and from an
 * XML file with XmlSerializer. Colours do not serialize directly, so each colour setting is kept
 * in an XmlColor whose text form is "r,g,b". The Color-typed properties are marked XmlIgnore and
 * read or write through that wrapper. ReadConfigFile replaces Defaults with a freshly deserialized
 * object, and WriteConfigFile writes the current Defaults back, always to the per-user path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
#pragma warning disable 1591

namespace gob
{
	/// <summary>
	/// Wraps a Color so XmlSerializer can store it as element text; only R, G and B are written, so
	/// alpha and any colour name are lost on a round trip.
	/// </summary>
	public class XmlColor
	{
		[XmlIgnore]
		public Color Color;
		public XmlColor()
		{
			Color = Color.Black;
		}
		public XmlColor(Color color)
		{
			Color = color;
		}

		/// <summary>
		/// Three comma-separated parts are read as red, green and blue, so "255,128,0" gives that
		/// RGB colour. A non-numeric part, or a value outside 0–255 that makes FromArgb throw,
		/// yields Color.Empty. Any other string, including "1,2", goes to Color.FromName, so "Red"
		/// gives the named colour.
		/// </summary>
		public static Color Parse( string value )
		{
			string[] cols = value.Split(',');
			Color c;
			if(cols.Length == 3)
			{
				try
				{
					int r = int.Parse(cols[0]);
					int g = int.Parse(cols[1]);
					int b = int.Parse(cols[2]);
					c = Color.FromArgb(r, g, b);
				}
				catch
				{
					c = Color.Empty;
				}
			}
			else
				c = Color.FromName(value);

			return c;
		}

		/// <summary>
		/// The getter always writes numbers, so a colour loaded as "Red" is saved back as
		/// "255,0,0".
		/// </summary>
		[XmlText]
		public string ColorString
		{
			get
			{
				return string.Format("{0},{1},{2}", Color.R, Color.G, Color.B);
			}
			set
			{
				Color = Parse(value);
			}
		}

		public Color ToColor()
		{
			return Color;
		}
	}

	public class GOBConfig
	{
		/// <summary>
		/// Shared settings object read by the rest of the program; ReadConfigFile swaps in a new
		/// instance, so a reference taken before that call keeps pointing at the old one.
		/// </summary>
		public static GOBConfig Defaults = new GOBConfig();
		protected XmlColor _GeometryView_BackgroundColor;
		protected XmlColor _SelectColor;
		protected bool _AntiAlias;
		protected bool _ViewAxis;
		protected float _DocScale;
		protected int _SelectFade;
		protected float _SelectBrightnessThreshold;
        protected string _DefaultFontFamily;
		protected GeometryToGCode _GeometryToGCode;
        protected TextStyle _ScriptTextStyle;

		[XmlArray("layers"), XmlArrayItem("layer", typeof(GOBLayer))]
		public GOBLayerList Layers;

        /// <summary>
        /// Serialized form of GeometryView_BackgroundColor; Browsable(false) keeps it out of
        /// property grids, which show the Color property instead.
        /// </summary>
        [XmlElement("ViewBackColor"), Browsable(false)]
		public XmlColor XmlGeometryView_BackgroundColor
		{
			get
			{
				return _GeometryView_BackgroundColor;
			}
			set
			{
				_GeometryView_BackgroundColor = value;
			}
		}
		/// <summary>
		/// Reads and writes through the XmlColor wrapper, so that wrapper must be non-null; the
		/// constructor creates it.
		/// </summary>
		[XmlIgnore]
		public Color GeometryView_BackgroundColor
		{
			get
			{
				return _GeometryView_BackgroundColor.Color;
			}
			set
			{
				_GeometryView_BackgroundColor.Color = value;
			}
		}


		[XmlElement("SelectColor"), Browsable(false)]
		public XmlColor XmlSelectColor
		{
			get
			{
				return _SelectColor;
			}
			set
			{
				_SelectColor = value;
			}
		}
		[XmlIgnore]
		public Color SelectColor
		{
			get
			{
				return _SelectColor.Color;
			}
			set
			{
				_SelectColor.Color = value;
			}
		}

        RotationModes _RotationMode = RotationModes.ALT_Left;
        /// <summary>
        /// XmlSerializer omits a value equal to its DefaultValue when writing, and the field
        /// initializer supplies the value when the element is absent on reading, so the two must
        /// stay equal.
        /// </summary>
        [DefaultValue(RotationModes.ALT_Left)]
        public RotationModes RotationMode
        {
            get
            {
               return _RotationMode;
            }
            set
            {
                _RotationMode = value;
            }
        }

        protected bool _CheckVersionAtStart = true;
        public bool CheckVersionAtStart
        {
            get
            {
                return _CheckVersionAtStart;
            }
            set
            {
                _CheckVersionAtStart = value;
            }
        }

        int _DiagnosticLevel = 1;
        /// <summary>
        /// Same rule as RotationMode: a level of 1 is not written to the file, so the initializer
        /// must stay equal to DefaultValue(1).
        /// </summary>
        [DefaultValue (1)]
        public int DiagnosticLevel
        {
            get
            {
                return _DiagnosticLevel;
            }
            set
            {
                _DiagnosticLevel = value;
            }
        }
        
        [Browsable(false)]
		public bool AntiAlias
		{
			get
			{
				return _AntiAlias;
			}
			set
			{
				_AntiAlias = value;
			}
		}
        [Browsable(false)]
		public bool ViewAxis
		{
			get
			{
				return _ViewAxis;
			}
			set
			{
				_ViewAxis = value;
			}
		}
		public float DocScale
		{
			get
			{
				return _DocScale;
			}
			set
			{
				_DocScale = value;
			}
		}
		/// <summary>
		/// The getter clamps to 0–100 while the setter stores any value, so a stored 150 reads as
		/// 100 and -5 reads as 0; PaintAxis uses the result as a percentage of full brightness.
		/// </summary>
		public int SelectFade
		{
			get
			{
				if(_SelectFade < 0)
					return 0;
				if(_SelectFade > 100)
					return 100;
				return _SelectFade;
			}
			set
			{
				_SelectFade = value;
			}
		}
		public float SelectBrightnessThreshold
		{
			get
			{
				return _SelectBrightnessThreshold;
			}
			set
			{
				_SelectBrightnessThreshold = value;
			}
		}

        /// <summary>
        /// Lets a property grid offer a drop-down of installed font family names for this string.
        /// </summary>
        [TypeConverter(typeof(System.Drawing.FontConverter.FontNameConverter))]   
        public string DefaultFontFamily
        {
            get
            {
                return _DefaultFontFamily;
            }
            set
            {
                _DefaultFontFamily = value;
            }
        }

        protected bool _SaveSettingsOnExit=true;
        [Browsable(false)]
        public bool SaveSettingsOnExit
        {
            get
            {
                return _SaveSettingsOnExit;
            }
            set
            {
                _SaveSettingsOnExit = value;
            }
        }

        protected bool _UseGCodeUIDefaults=true;
        [Browsable(false)]
        public bool UseGCodeUIDefaults
        {
            get
            {
                return _UseGCodeUIDefaults;
            }
            set
            {
                _UseGCodeUIDefaults= value;
            }
        }

		[Browsable(false)]
        public GeometryToGCode GeometryToGCode
        {
            get
            {
                return _GeometryToGCode;
            }
            set
            {
                _GeometryToGCode = value;
            }
        }

        [Browsable(false)]
        public TextStyle ScriptTextStyle
        {
            get
            {
                return _ScriptTextStyle;
            }
            set
            {
                _ScriptTextStyle = value;
            }
        }
        

		/// <summary>
		/// XmlSerializer runs this constructor before applying the file's elements, so each value
		/// set here is what an element missing from the file ends up as.
		/// </summary>
		public GOBConfig()
		{
			XmlGeometryView_BackgroundColor = new XmlColor(Color.Black);
			XmlSelectColor = new XmlColor(Color.Red);
			Layers = new GOBLayerList( null );
			ViewAxis = true;
			AntiAlias = false;
			SelectFade = 30;
			SelectBrightnessThreshold = 0.16f;
            DefaultFontFamily = "Arial";
			DocScale = 1.0f;
			this.GeometryToGCode = new GeometryToGCode();
            ScriptTextStyle = new TextStyle();
		}
		/// <summary>
		/// The config file in the executing assembly's directory; ReadConfigFile falls back to it
		/// when no per-user file exists.
		/// </summary>
		public static string GlobalConfigFilename
		{
			get
			{
				FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
				return string.Format("{0}\\gob.config", fi.DirectoryName);
			}
		}
        public static string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
		public static string UserConfigFilename
		{
			get
			{
				return Environment.ExpandEnvironmentVariables( "%HOMEDRIVE%%HOMEPATH%\\GOB\\gob.config");
			}
		}

		/// <summary>
		/// Creates the GOB directory if needed and overwrites the per-user file with Defaults. Any
		/// failure is shown in a message box and returns false.
		/// </summary>
		public static bool WriteConfigFile()
		{
			try
			{
				FileInfo fi = new FileInfo( GOBConfig.UserConfigFilename );
				if(!fi.Directory.Exists)
					fi.Directory.Create();
				XmlSerializer xs = new XmlSerializer(typeof(GOBConfig));
				using(TextWriter tw = new StreamWriter(GOBConfig.UserConfigFilename, false))
				{
					xs.Serialize( tw, GOBConfig.Defaults );
					tw.Close();
				}
			}
			catch(Exception x)
			{
				ThisApplication.MsgBox( x.Message );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tries the per-user file, then the global one. When neither exists it rebuilds
		/// Defaults.Layers as four layers and returns false even though nothing failed. On a read
		/// or parse error the message is shown and false is returned, and Defaults keeps its
		/// earlier value because the assignment happens only after Deserialize succeeds.
		/// </summary>
		public static bool ReadConfigFile()
		{
			try
			{
				string filename = GOBConfig.UserConfigFilename;
				if(!File.Exists(filename))
					filename = GOBConfig.GlobalConfigFilename;
				if(!File.Exists(filename))
				{
					// doesn't exist; make some defaults
					GOBConfig.Defaults.Layers.Clear();
					GOBConfig.Defaults.Layers.Add(new GOBLayer("Default",Color.Yellow,0, true));
					GOBConfig.Defaults.Layers.Add(new GOBLayer("Rapids",Color.Red,0, false));
					GOBConfig.Defaults.Layers.Add(new GOBLayer("Linear",Color.Blue,0, true));
					GOBConfig.Defaults.Layers.Add(new GOBLayer("Arcs",Color.Green,0, true));
					return false;
				}
				XmlSerializer xs = new XmlSerializer(typeof(GOBConfig));
				XmlReaderSettings settings = new XmlReaderSettings();
				// With DTD processing prohibited and no resolver, the reader neither expands
				// entities nor fetches external resources while parsing.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using(TextReader tr = new StreamReader(filename))
				using(XmlReader xr = XmlReader.Create(tr, settings))
				{
					GOBConfig.Defaults = (GOBConfig)xs.Deserialize( xr );
					tr.Close();
				}
			}
			catch(Exception x)
			{
				ThisApplication.MsgBox( x.Message );
				return false;
			}
			return true;
		}
	}
}
