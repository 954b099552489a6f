using System.Configuration;

namespace Velmeren.Framework.Context
{
	/// <summary>
	/// The services of the "serviceSettings" section, keyed "facade/name".
	/// </summary>
	public class ServiceElementCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// Gives null for a key that is absent.
		/// </summary>
		public new ServiceElement this[string key]
		{
			get{ return (ServiceElement)BaseGet(key); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new ServiceElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			ServiceElement service = (ServiceElement)element;
			return service.Facade + "/" + service.Name;
		}
	}
}
