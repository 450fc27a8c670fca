/*
 * Describes one named text style (font, text and background colours) that the XML serializer can
 * store and a property grid can edit. The Color and Font properties are marked XmlIgnore and are
 * serialized through string twins instead: colours through gob.XmlColor and the font through a
 * semicolon-separated string. The twins are Browsable(false), so a property grid shows only the
 * real objects. The IDataEdit members report no changes, save by doing nothing and use the style
 * name as the caption.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;
using System.ComponentModel;


namespace gob
{
    public class TextStyle : IDataEdit
    {
        protected string m_name;
        
        protected Color m_font_color;            
        protected Font m_font = null;
        
        protected bool m_background_override = false;
        protected Color m_back_color;
        
        protected Color m_selected_font_color;
        
        protected Color m_selected_back_color;

        public TextStyle()
        {
            m_name = "default";
            // The parameterless constructor sets a full style: green-tinted text in 9.75 pt Lucida
            // Console on black, with yellow-on-blue selection.
            m_font_color = Color.FromArgb(120, 255, 180);

            m_font = new Font("Lucida Console", 9.75f, FontStyle.Regular, GraphicsUnit.Point);
            m_back_color = Color.Black;

            m_selected_font_color = Color.Yellow;
            m_selected_back_color = Color.Blue;
        }

        public TextStyle(string stylename)
        {
            // Only the name is set here, so the font stays null and every colour keeps its default
            // Color value until it is set.
            m_name = stylename;
        }

        public TextStyle(string stylename, Color font_color)
            :this( stylename )
        {
            // The same colour is used for selected text.
            m_font_color = font_color;
            m_selected_font_color = font_color;
        }

        public string Name
        {
            get {
                return m_name;
            }
            set {
                m_name = value;
            }
        }

        [XmlIgnore]
        public Color FontColor
        {
            get
            {
                return m_font_color;
            }
            set
            {
                m_font_color = value;
            }
        }

        [XmlElement("color")]
        [Browsable(false)]
        public string XmlColor
        {
            get
            {
                // Color is marked XmlIgnore, so FontColor is stored under the color element
                // through this string form.
                return (new XmlColor(this.FontColor)).ColorString;
            }
            set
            {
                this.FontColor = gob.XmlColor.Parse(value);
            }
        }
        [XmlIgnore]
        public Color BackgroundColor
        {
            get
            {
                return m_back_color;
            }
            set
            {
                m_back_color = value;
            }
        }

        [XmlElement("backcolor")]
        [Browsable(false)]
        public string XmlBackgroundColor
        {
            get
            {
                return (new XmlColor(this.BackgroundColor)).ColorString;
            }
            set
            {
                this.BackgroundColor = gob.XmlColor.Parse(value);
            }
        }

        public bool BackgroundOverride
        {
            get
            {
                return m_background_override;
            }
            set
            {
                m_background_override = value;
            }
        }

        [XmlIgnore]
        public Font TextFont
        {
            get
            {
                return m_font;
            }
            set
            {
                m_font = value;
            }
        }

        [XmlElement("font")]
        [Browsable(false)]
        public string XmlFont
        {
            get
            {
                // The format is family;size;style-number in the invariant culture, so the default
                // style gives Lucida Console;9.75;0, and a null font gives an empty string.
                if (m_font == null)
                    return string.Empty;
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", m_font.FontFamily.Name, m_font.Size, (int)(m_font.Style));
            }
            set
            {
                string[] xml_font = value.Split(';');
                // Text that does not split into exactly three parts is ignored and the current
                // font is kept; otherwise the old font is disposed before it is replaced.
                if (xml_font.Length == 3) {
                    if (m_font != null)
                        m_font.Dispose();

                    m_font = new Font(xml_font[0],
                                      Single.Parse(xml_font[1], CultureInfo.InvariantCulture),
                                      (FontStyle)int.Parse(xml_font[2]));
                }
            }
        }

        public bool Update()
        {            
            // Style edits apply at once to the object, so there is nothing to write back.
            return true;            
        }

        public bool HasChanges()
        {          
            return false;
        }

        [XmlIgnore][Browsable(false)]
        public string Caption
        {            
            get
            {                
                return m_name;
            }
        }

        bool IDataEdit.AutoSave 
        { 
            get { 
                return false; 
            } 
        }        
    }    
}
