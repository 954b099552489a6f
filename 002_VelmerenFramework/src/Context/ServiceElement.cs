using System.Configuration;

namespace Velmeren.Framework.Context
{
	/// <summary>
	/// One entry of the "services" collection: the facade and name a service is invoked by, and
	/// the assembly-qualified name of its type.
	/// </summary>
	public class ServiceElement : ConfigurationElement
	{
		[ConfigurationProperty("facade", IsRequired = true)]
		public string Facade
		{
			get{ return (string)base["facade"]; }
		}

		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get{ return (string)base["name"]; }
		}

		[ConfigurationProperty("type", IsRequired = true)]
		public string Type
		{
			get{ return (string)base["type"]; }
		}
	}
}
