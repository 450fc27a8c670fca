using System.Xml.Serialization;

namespace gob
{
	/// <summary>
	/// In order to be serializeable this class and all members have to be public.
	/// </summary>
	[XmlRootAttribute("LayerConfig")]
	public class LayerConfig
	{
		[XmlArray("Layers")]
		[XmlArrayItem("Layer", typeof(GOBLayer))]
		public GOBLayerList Layers;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor. Layers is created here so
		/// deserialisation has a list to fill.
		/// </summary>
		public LayerConfig()
		{
			Layers = new GOBLayerList( null );
		}
	}
}
