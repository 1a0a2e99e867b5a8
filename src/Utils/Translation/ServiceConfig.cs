/*
 * XML-serialized holder for one shared files location, which AppConfig imports and then deletes.
 */
using System.Xml.Serialization;

namespace Utils.Translation
{
	[XmlRoot("ServiceConfig")]
	public class ServiceConfig
	{
		string _sharedFilesLocation;

		public string SharedFilesLocation
		{
			get
			{
				return _sharedFilesLocation;
			}
			set
			{
				_sharedFilesLocation = value;
			}
		}
	}
}
