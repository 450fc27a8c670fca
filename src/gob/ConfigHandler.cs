using System;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace gob
{
	/// <summary>
	/// Summary description for ConfigHandler.
	/// </summary>
	public class ConfigHandler : IConfigurationSectionHandler
	{
		public ConfigHandler()
		{
		}
		#region IConfigurationSectionHandler Members

		public object Create(object parent, object configContext, XmlNode section)
		{
			// Load the systemSettings section as XML
			XPathNavigator nav = section.CreateNavigator(); 
			// The section must carry a type attribute with a name that Type.GetType can resolve.
			// It must be assembly-qualified unless the type is in the calling assembly or
			// mscorlib.
			string type = (string) nav.Evaluate("string(@type)"); 
			Type t = System.Type.GetType(type);
			// Create an instance of the XmlSerializer class and deserialize

			XmlSerializer ser = new XmlSerializer(t); 
			// The whole section element is deserialised, so its root name must match what
			// XmlSerializer expects for that type.
			XmlNodeReader reader = new XmlNodeReader(section); 
			return ser.Deserialize(reader); 
		
		}
		#endregion
	}
}
