using System;
using System.Text;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;

namespace gob
{
    [XmlRoot("Layer")]
    public class GOBLayer : GOBPrimitive
    {
        protected string _Name;
        [XmlAttributeAttribute("name")]
        public string Name {
            get { return _Name; }
            set { _Name = value; }
        }

        protected System.Drawing.Color _Color;

        [XmlIgnoreAttribute]
        public System.Drawing.Color Color {
            get { return _Color; }
            set { _Color = value; }
        }

        [XmlAttributeAttribute("color"), BrowsableAttribute(false)]
        public string XmlColor
        {
            // Color carries XmlIgnore, so it is saved and loaded through this string form instead.
            get { return new XmlColor(Color).ColorString; }
            set { Color = gob.XmlColor.Parse(value); }
        }

        protected float _PenWidth;
        [DefaultValueAttribute(0.0f), XmlAttributeAttribute("pen")]
        public float PenWidth {
            get { return _PenWidth; }
            set { _PenWidth = value; }
        }

        protected bool _Visible;
        [XmlAttributeAttribute("visible"), DefaultValueAttribute(true)]
        public bool Visible {
            get { return _Visible; }
            set { _Visible = value; }
        }

        [XmlArrayAttribute("objects"),
		 XmlArrayItemAttribute("primitive", typeof(GOBPrimitive)),
		 XmlArrayItemAttribute("line", typeof(GOBLine)),
		 XmlArrayItemAttribute("circle", typeof(GOBCircle)),
		 XmlArrayItemAttribute("arc", typeof(GOBArc)),
		 XmlArrayItemAttribute("points", typeof(GOBPoints)),
		 XmlArrayItemAttribute("pline", typeof(GOBPolyLine)),
		 XmlArrayItemAttribute("rect", typeof(GOBRectangle)),
		 XmlArrayItemAttribute("text", typeof(GOBText)),
		 XmlArrayItemAttribute("spline", typeof(GOBSpline))
		]
		public GOBPrimitiveList Primitives;

		/* ---------------------------------------------------------------------------- */
		/* FUNCTION : GOBLayer(GOBLayer)
		 This constructor takes a single GOBLayer as a parameter and creates a new
		 copy of it. */
		public GOBLayer (GOBLayer l)
		{
			Name = l.Name;
			Color = l.Color;
			PenWidth = l.PenWidth;
			Visible = l.Visible;
			// Primitives are cloned rather than shared; Parent is not copied and the new layer has
			// no parent until one is set.
			Primitives = l.Primitives.Clone();
		}
		/* FUNCTION : GOBLayer(string)
		 This constructor takes a string as a parameter, the layer name. Other parameters are taken
		 from the configured default layers if one of that name exists. */
		public GOBLayer(string layername)
		{
			Name = layername;
			// A configured default of the same name wins; otherwise yellow, pen 0 and visible are
			// used.
			if (GOBConfig.Defaults.Layers.ContainsKey(layername))
			{
				GOBLayer deflayer = GOBConfig.Defaults.Layers[layername];
				Color = deflayer.Color;
				PenWidth = deflayer.PenWidth;
				Visible = deflayer.Visible;
			}
			else
			{
				Color = Color.Yellow;
				PenWidth = 0.0f;
				Visible = true;
			}
			Primitives = new GOBPrimitiveList();
		}

		public GOBLayer (string layername, System.Drawing.Color layercolor, float pen, bool visible)
		{
			Name = layername;
			Color = layercolor;
			PenWidth = pen;
			Visible = visible;
			Primitives = new GOBPrimitiveList();
		}

		/* FUNCTION : GOBLayer()
		 [Default Constructor] */
		public GOBLayer() : this("Unnamed", Color.Yellow, 0.0f, true)
		{
		}

		/* ------PROPERTIES----------------------------------------------------------- */
		/* Parent */
		[XmlIgnoreAttribute]
		public override Object Parent
		{
			/* READ-WRITE */
			get { return _Parent; }
			set { 
				_Parent = value; 
				/* also need to set my child Primitives' Parent property */
				if (value == null) return;
				foreach (GOBPrimitive p in this.Primitives) {
					p.Parent = this;
					// Only a GOBFile parent, or a subclass of it, registers each child primitive
					// with the file.
					if (_Parent.GetType().Equals (typeof(GOBFile)) || _Parent.GetType().IsSubclassOf(typeof(GOBFile)))
					((GOBFile)_Parent).AddPrimitive (p);
				}
			if (_Parent.GetType().Equals(typeof(GOBFile)) || _Parent.GetType ().IsSubclassOf(typeof(GOBFile)))
					Primitives.Parent = this; // tell it its parent
			}
		}

		protected override bool ParseTokenList(ArrayList tokens, StringBuilder errs, long linenum)
		{
			/* Create GOB Primitive Layers */
			if (tokens.Count < 2) 
			{
				/* We got less than two parameters on the Layer command... */
				errs.AppendFormat("Line={0} : not enough parameters\n", linenum);
				return false;
			}

			Name = (string)tokens[1];
            // Surrounding quotes are removed, but a name containing spaces was already split up by
            // the tokenizer.
            if (Name.Length > 1 && (Name[0] == '"') && (Name[Name.Length - 1] == '"'))
                Name = Name.Substring(1, Name.Length - 2);
			// Defaults are applied before the key=value tokens, so a colour or pen given on the
			// line overrides them.
			if (GOBConfig.Defaults.Layers.ContainsKey (Name))
			{
				/* we've got that default handy! */
				GOBLayer deflayer = GOBConfig.Defaults.Layers[Name];
				this.Color = deflayer.Color;
				this.PenWidth = deflayer.PenWidth;
				this.Visible = deflayer.Visible;
			}

			for (int i=2; i < tokens.Count; i++)
			{	/* Parse remaining tokens */
				string token = (string)tokens[i];
				// Never true for tokens from ParseString, which drops empty matches.
				if (token.Length == 0) continue; /* ignore this */
				int p = token.IndexOf("=");
				// p of 0 means "=" with no tag before it, such as "=5".
				if (p <= 0)
				{ /* error, we had no "=" or no tag before it */
					errs.AppendFormat ("Line={0} : unrecognised parameter {1}\n", linenum, token);
					return false;
				}
				string tokentag = token.Substring(0,p).ToLower(), tokenval = token.Substring(p+1, token.Length - p - 1);
				switch(tokentag){
				case "color":
				case "colour":
					float r = 0f, g = 0f, b = 0f;
					if (GOBPointArray.ParsePoint3(tokenval,ref r,ref g,ref b))
					{
						// Each component is a fraction scaled to 0..255 and capped at 255, so
						// 0.05 gives 13.
						Color = System.Drawing.Color.FromArgb(
							(int)Math.Min(255, r * 255f + 0.5),
							(int)Math.Min(255, g * 255f + 0.5),
							(int)Math.Min(255, b * 255f + 0.5));
					} else {
						errs.AppendFormat("Line={0} : unrecognised parameter {1}\n", linenum, token);
						return false;
					}
					break;
				case "pen":
					// Throws on a value that is not a number instead of adding a parse error.
					this.PenWidth = (float)Double.Parse(tokenval, System.Globalization.CultureInfo.InvariantCulture);
					break;
				default:
					errs.AppendFormat ("Line={0} : unrecognised parameter {1}\n", linenum, token);
					return false;
				}
			}

			return true;
		}

	}
}
